/*
 * A list control that can be cleared and can add rows, returning each new row.
 */
namespace MyClasses.MetaViewWrappers
{
    internal interface IList : IControl
    {
        void Clear();
    
        IListRow AddRow();
    }
}
