/*
 * Adapts a HudCheckBox to ICheckBox. Initialize, called by View once myControl is set, subscribes
 * CheckBox_Change to the box's Change event. CheckBox_Change re-raises Change_Old with the
 * wrapper, not the HUD box, as sender. Checked reads and writes the HUD box directly, with no
 * state kept here.
 */
namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    using System;
    using VirindiViewService.Controls;
    
    /// <summary>
    /// Wraps a HUD check box and raises Change_Old on each of its changes.
    /// </summary>
    internal class CheckBox : Control, ICheckBox
    {
        public event EventHandler Change_Old;
    
        public override void Initialize()
        {
            base.Initialize();
            ((HudCheckBox) this.myControl).Change += new EventHandler(this.CheckBox_Change);
        }
    
        /// <summary>
        /// A new delegate with the same target and method equals the one added in Initialize, so
        /// this removes it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ((HudCheckBox) this.myControl).Change -= new EventHandler(this.CheckBox_Change);
        }
    
        public bool Checked
        {
            get
            {
                return ((HudCheckBox) this.myControl).Checked;
            }
            set
            {
                ((HudCheckBox) this.myControl).Checked = value;
            }
        }
    
        private void CheckBox_Change(object sender, EventArgs e)
        {
            EventHandler handler = this.Change_Old;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
