/*
 * A control whose shown text can be read and replaced.
 */
namespace MyClasses.MetaViewWrappers
{
    internal interface IStaticText : IControl
    {
        string Text { get; set; }
    }
}
