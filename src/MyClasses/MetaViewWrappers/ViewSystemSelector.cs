namespace MyClasses.MetaViewWrappers
{
    using System.IO;
    using System.Reflection;
    using Decal.Adapter.Wrappers;
    using VirindiViewService;
    
    /// <summary>
    /// Creates views on the Virindi view service.
    /// </summary>
    internal static class ViewSystemSelector
    {
        /// <summary>
        /// Builds the view from the Decal view XML embedded in this assembly under pXMLResource.
        /// </summary>
        public static IView CreateViewResource(PluginHost pHost, string pXMLResource)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(pXMLResource))
            using (StreamReader reader = new StreamReader(stream))
            {
                return new VirindiViewServiceHudControls.View(new HudView(reader.ReadToEnd()));
            }
        }
    }
}
