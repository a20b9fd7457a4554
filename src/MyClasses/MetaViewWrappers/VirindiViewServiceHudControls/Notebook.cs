/*
 * Only holds its HUD control, adding nothing to Control.
 */
namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    internal class Notebook : Control, INotebook
    {
    }
}
