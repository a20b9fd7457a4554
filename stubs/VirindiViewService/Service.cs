// Stand-in for the Virindi view service (see README.md): nothing is drawn. It keeps the views that
// are open and the portal bitmap ids that the host side registers.
namespace VirindiViewService
{
    using System.Collections.Generic;

    public static class Service
    {
        public static readonly HashSet<int> PortalBitmaps = new HashSet<int>();

        public static readonly List<HudView> Views = new List<HudView>();

        public static bool PortalBitmapExists(int id)
        {
            return PortalBitmaps.Contains(id);
        }
    }
}
