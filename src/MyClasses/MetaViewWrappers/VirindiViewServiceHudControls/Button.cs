/*
 * Adapts a HudButton to IButton. View sets myControl first, then calls Initialize, which
 * subscribes Button_Hit to the HUD button's Hit. Button_Hit copies the delegate before testing it
 * and re-raises Hit with the wrapper as sender. Dispose removes the handler by an equal delegate.
 */
namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    using System;
    using VirindiViewService.Controls;
    
    /// <summary>
    /// Wraps a HUD button and raises Hit on each of its hits.
    /// </summary>
    internal class Button : Control, IButton
    {
        public event EventHandler Hit;
    
        public override void Initialize()
        {
            base.Initialize();
            ((HudButton) this.myControl).Hit += new EventHandler(this.Button_Hit);
        }
    
        public override void Dispose()
        {
            base.Dispose();
            ((HudButton) this.myControl).Hit -= new EventHandler(this.Button_Hit);
        }
    
        private void Button_Hit(object sender, EventArgs e)
        {
            EventHandler handler = this.Hit;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
