/*
 * Wraps one HUD list row's array of cell controls. Each index makes a fresh ListCell over that
 * column's control, so a column out of range throws IndexOutOfRangeException.
 */
namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    using VirindiViewService.Controls;
    
    internal class ListRow : IListRow
    {
        private HudControl[] row;
        
        internal ListRow(HudControl[] row)
        {
            this.row = row;
        }
    
        public IListCell this[int column]
        {
            get
            {
                return new ListCell(this.row[column]);
            }
        }
    }
}
