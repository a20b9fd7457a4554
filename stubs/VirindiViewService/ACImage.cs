// Stand-in for the Virindi view service (see README.md): an image is only what it was made from.
namespace VirindiViewService
{
    using System.Drawing;

    public class ACImage
    {
        public ACImage()
        {
        }

        public ACImage(int portalImageId, eACImageDrawOptions options)
        {
            this.PortalImageId = portalImageId;
            this.DrawOptions = options;
        }

        public ACImage(Color color)
        {
            this.Color = color;
        }

        public enum eACImageDrawOptions
        {
            Normal
        }

        /// <summary>
        /// 0 for an image not taken from the portal file.
        /// </summary>
        public int PortalImageId { get; private set; }

        public eACImageDrawOptions DrawOptions { get; private set; }

        public Color Color { get; private set; }

        public int IconLibraryModule { get; private set; }

        public static ACImage FromIconLibrary(int icon, int module)
        {
            return new ACImage(icon, eACImageDrawOptions.Normal) { IconLibraryModule = module };
        }
    }
}
