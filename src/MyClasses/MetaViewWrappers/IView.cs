namespace MyClasses.MetaViewWrappers
{
    using System;
    
    /// <summary>
    /// A view whose controls are found by the names they have in the view's XML.
    /// </summary>
    internal interface IView : IDisposable
    {
        IControl this[string id] { get; }
    }
}
