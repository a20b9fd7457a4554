namespace MyClasses.MetaViewWrappers
{
    /// <summary>
    /// A control of a view, as the view's indexer returns it.
    /// </summary>
    internal interface IControl
    {
    }
}
