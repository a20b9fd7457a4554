/*
 * A view control that reports presses through its Hit event.
 */
namespace MyClasses.MetaViewWrappers
{
    using System;
    
    internal interface IButton : IControl
    {
        event EventHandler Hit;
    }
}
