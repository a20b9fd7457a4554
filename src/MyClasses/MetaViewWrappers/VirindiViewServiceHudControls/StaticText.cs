/*
 * Adapts a HudStaticText to IStaticText. Text reads and writes the HUD control's text directly,
 * and since no events are hooked, Initialize and Dispose stay empty.
 */
namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    using VirindiViewService.Controls;
    
    internal class StaticText : Control, IStaticText
    {
        public string Text
        {
            get
            {
                return ((HudStaticText) this.myControl).Text;
            }
            set
            {
                ((HudStaticText) this.myControl).Text = value;
            }
        }
    }
}
