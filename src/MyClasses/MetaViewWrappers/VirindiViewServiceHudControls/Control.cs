namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    using System;
    using VirindiViewService.Controls;
    
    /// <summary>
    /// Base of the wrappers: holds the HUD control. A wrapper hooks the control's events in
    /// Initialize and unhooks them in Dispose.
    /// </summary>
    internal class Control : IControl, IDisposable
    {
        internal HudControl myControl;
    
        public int Id
        {
            get
            {
                return this.myControl.Id;
            }
        }
    
        public virtual void Initialize()
        {
        }
    
        public virtual void Dispose()
        {
        }
    }
}
