/*
 * Checks the image-button wrapper over a HUD view: only a hit on the underlying control raises
 * Click, and its image setters fill the matching HudImageButton images.
 */
namespace ScrollReader3.Tests
{
    using System.Collections.Generic;
    using System.Drawing;
    using MyClasses.MetaViewWrappers;
    using MyClasses.MetaViewWrappers.VirindiViewServiceHudControls;
    using VirindiViewService;
    using VirindiViewService.Controls;
    using Xunit;

    public class ImageButtonTests
    {
        [Fact]
        public void AnImageButtonIsWrappedAndClicksOnAHitOnly()
        {
            // The static text comes first, so HudView gives it Id 1 and the image button Id 2,
            // which means the click list must read [2].
            HudView hudView = new HudView("<view><control progid=\"DecalControls.StaticText\" name=\"txt\"/><control progid=\"DecalControls.ImageButton\" name=\"img\"/></view>");
            View view = new View(hudView);
            IImageButton button = (IImageButton) view["img"];
            List<int> clicks = new List<int>();
            button.Click += (sender, e) => clicks.Add(e.Id);
            // A MouseDown alone must not count as a click.
            hudView["img"].RaiseMouseEvent(ControlMouseEventArgs.MouseEventType.MouseDown);
            hudView["img"].RaiseMouseEvent(ControlMouseEventArgs.MouseEventType.MouseHit);
            Assert.Equal(new[] { hudView["img"].Id }, clicks);
            view.Dispose();
            // Once the wrapper view is disposed, a hit must no longer reach the handler.
            hudView["img"].RaiseMouseEvent(ControlMouseEventArgs.MouseEventType.MouseHit);
            Assert.Single(clicks);
            Assert.Throws<KeyNotFoundException>(() => view["none"]);
        }

        [Fact]
        public void SetImagesTakesPortalImagesAndAnEmptyOneForAMissingId()
        {
            View view = new View(new HudView("<view><control progid=\"DecalControls.ImageButton\" name=\"img\"/></view>"));
            IImageButton button = (IImageButton) view["img"];
            HudImageButton hud = (HudImageButton) ((ImageButton) button).myControl;
            // Registering 0x06001234 is what lets SetImages take 0x1234 as a portal image, while
            // 0x5678 has nothing registered and comes out with PortalImageId 0.
            Service.PortalBitmaps.Add(0x06001234);
            button.SetImages(0x1234, 0x5678);
            Assert.Equal(0x1234, hud.Image_Up.PortalImageId);
            Assert.Equal(0, hud.Image_Up_Pressing.PortalImageId);
            // Background goes to Image_Background2, and Matte sets the colour of Image_Background.
            button.Background = 0x4321;
            button.Matte = Color.Red;
            Assert.Equal(0x4321, hud.Image_Background2.PortalImageId);
            Assert.Equal(Color.Red, hud.Image_Background.Color);
            view.Dispose();
        }
    }
}
