namespace MyClasses.MetaViewWrappers
{
    /// <summary>
    /// A row of a list, indexed by column.
    /// </summary>
    internal interface IListRow
    {
        IListCell this[int column] { get; }
    }
}
