namespace MyClasses.MetaViewWrappers
{
    /// <summary>
    /// One cell of a list row. Subvalue 0 is a text column's text and subvalue 1 an icon column's
    /// icon id.
    /// </summary>
    internal interface IListCell
    {
        object this[int subval] { set; }
    }
}
