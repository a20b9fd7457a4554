/*
 * An image button: a Click event, image setters taking unpressed and pressed images (optionally
 * with hmodule), and write-only Background and Matte.
 */
namespace MyClasses.MetaViewWrappers
{
    using System;
    using System.Drawing;
    
    internal interface IImageButton : IControl
    {
        event EventHandler<MVControlEventArgs> Click;
    
        void SetImages(int unpressed, int pressed);
    
        void SetImages(int hmodule, int unpressed, int pressed);
    
        int Background { set; }
    
        Color Matte { set; }
    }
}
