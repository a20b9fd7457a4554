/*
 * Wraps a VirindiViewService HudImageButton behind the IImageButton interface, turning its mouse
 * hits into Click events and setting its face, pressed, background and matte images. Clicks are
 * reported only after Initialize has attached a listener to the wrapped myControl, and Dispose
 * detaches that listener. Every image setter casts myControl to HudImageButton, so the wrapped
 * control must be of that type or an InvalidCastException follows.
 */
namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    using System;
    using System.Drawing;
    using VirindiViewService;
    using VirindiViewService.Controls;
    
    internal class ImageButton : Control, IImageButton, IControl, IDisposable
    {
        public event EventHandler<MVControlEventArgs> Click;
    
        public override void Initialize()
        {
            base.Initialize();
            // Without this subscription Click never fires; Dispose removes it with a new but equal
            // delegate, since delegates to the same method on the same instance compare equal.
            myControl.MouseEvent += new EventHandler<ControlMouseEventArgs>(this.Button_MouseEvent);
        }
    
        public override void Dispose()
        {
            base.Dispose();
            myControl.MouseEvent -= new EventHandler<ControlMouseEventArgs>(this.Button_MouseEvent);
        }
    
        /// <summary>
        /// Only MouseHit raises Click, and every other mouse event type is ignored. The args carry
        /// the wrapper's Id, so one handler can serve several buttons.
        /// </summary>
        private void Button_MouseEvent(object sender, ControlMouseEventArgs e)
        {
            switch (e.EventType)
            {
                case ControlMouseEventArgs.MouseEventType.MouseHit:
                {
                    EventHandler<MVControlEventArgs> handler;
                    // The handler is copied to a local before the null test, so an unsubscribe
                    // between the test and the call cannot lead to invoking null.
                    if ((handler = this.Click) == null)
                    {
                        return;
                    }
                    handler(this, new MVControlEventArgs(this.Id));
                    return;
                }
            }
        }
    
        /// <summary>
        /// Each id is checked with a fixed mask ORed into it, but the image itself is built from
        /// the plain id. An id whose bitmap does not exist gets an empty ACImage, so a bad id
        /// leaves that face blank instead of failing.
        /// </summary>
        public void SetImages(int unpressed, int pressed)
        {
            ACImage unpressedImage;
            if (!Service.PortalBitmapExists(unpressed | 100663296))
            {
                unpressedImage = new ACImage();
            }
            else
            {
                unpressedImage = new ACImage(unpressed, ACImage.eACImageDrawOptions.Normal);
            }
            ACImage pressedImage;
            if (!Service.PortalBitmapExists(pressed | 100663296))
            {
                pressedImage = new ACImage();
            }
            else
            {
                pressedImage = new ACImage(pressed, ACImage.eACImageDrawOptions.Normal);
            }
            ((HudImageButton) this.myControl).Image_Up = unpressedImage;
            ((HudImageButton) this.myControl).Image_Up_Pressing = pressedImage;
        }
    
        /// <summary>
        /// Loads both faces from the icon library of the given module handle, without the existence
        /// check that the two-argument overload does.
        /// </summary>
        public void SetImages(int hmodule, int unpressed, int pressed)
        {
            ((HudImageButton) this.myControl).Image_Up = ACImage.FromIconLibrary(unpressed, hmodule);
            ((HudImageButton) this.myControl).Image_Up_Pressing = ACImage.FromIconLibrary(pressed, hmodule);
        }
    
        /// <summary>
        /// Write-only; sets the second background layer from an image id.
        /// </summary>
        public int Background
        {
            set
            {
                ((HudImageButton) this.myControl).Image_Background2 = new ACImage(value, ACImage.eACImageDrawOptions.Normal);
            }
        }
    
        /// <summary>
        /// Write-only; fills the first background layer with a solid color.
        /// </summary>
        public Color Matte
        {
            set
            {
                ((HudImageButton) this.myControl).Image_Background = new ACImage(value);
            }
        }
    }
}
