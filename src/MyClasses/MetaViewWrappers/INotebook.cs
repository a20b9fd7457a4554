/*
 * A notebook control; it adds no members beyond IControl.
 */
namespace MyClasses.MetaViewWrappers
{
    internal interface INotebook : IControl
    {
    }
}
