namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    using VirindiViewService;
    using VirindiViewService.Controls;
    
    /// <summary>
    /// Subvalue 0 sets a text cell's text, and subvalue 1 an icon cell's image from the portal
    /// icon id. Any other pairing is ignored.
    /// </summary>
    internal class ListCell : IListCell
    {
        private HudControl cell;
        
        internal ListCell(HudControl cell)
        {
            this.cell = cell;
        }
    
        public object this[int subval]
        {
            set
            {
                if (subval == 0 && this.cell is HudStaticText)
                {
                    ((HudStaticText) this.cell).Text = value.ToString();
                }
                else if (subval == 1 && this.cell is HudPictureBox)
                {
                    ((HudPictureBox) this.cell).Image = new ACImage((int) value, ACImage.eACImageDrawOptions.Normal);
                }
            }
        }
    }
}
