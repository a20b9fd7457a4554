/*
 * Adapts a HudList to IList: Clear empties the HUD list's rows, and AddRow wraps the new HUD row's
 * cells in a ListRow.
 */
namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    using VirindiViewService.Controls;
    
    internal class List : Control, IList
    {
        public void Clear()
        {
            ((HudList) this.myControl).ClearRows();
        }
    
        public IListRow AddRow()
        {
            return new ListRow(((HudList) this.myControl).AddRow());
        }
    }
}
