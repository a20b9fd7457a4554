/*
 * Adapts a HudView to IView. The indexer looks the name up in the HudView, picks a wrapper class
 * in Wrap, and caches the wrapper in controls under that exact string. Dispose unhooks every
 * cached wrapper, then disposes the HudView.
 */
namespace MyClasses.MetaViewWrappers.VirindiViewServiceHudControls
{
    using System.Collections.Generic;
    using VirindiViewService;
    using VirindiViewService.Controls;
    
    /// <summary>
    /// Wraps a HUD view. Each control is wrapped by its own kind the first time it is asked for,
    /// and the same wrapper is returned after that. A name not in the view throws.
    /// </summary>
    internal class View : IView
    {
        private HudView myView;
        private Dictionary<string, Control> controls = new Dictionary<string, Control>();
        
        public View(HudView view)
        {
            this.myView = view;
        }
    
        public IControl this[string id]
        {
            get
            {
                if (!this.controls.ContainsKey(id))
                {
                    // Wrap sets myControl before Initialize runs, which matters because Initialize
                    // casts myControl to hook its events.
                    Control control = View.Wrap(this.myView[id]);
                    control.Initialize();
                    this.controls.Add(id, control);
                }
                return this.controls[id];
            }
        }
    
        public void Dispose()
        {
            foreach (Control control in this.controls.Values)
            {
                control.Dispose();
            }
            this.controls.Clear();
            // The wrappers unhook first, so no handler still points into the view as it is
            // disposed.
            this.myView.Dispose();
        }
    
        private static Control Wrap(HudControl hudControl)
        {
            Control control;
            // The first test that matches decides, so a HUD type derived from one tested earlier
            // would get the earlier wrapper.
            if (hudControl is HudButton)
            {
                control = new Button();
            }
            else if (hudControl is HudCheckBox)
            {
                control = new CheckBox();
            }
            else if (hudControl is HudStaticText)
            {
                control = new StaticText();
            }
            else if (hudControl is HudList)
            {
                control = new List();
            }
            else if (hudControl is HudTabView)
            {
                control = new Notebook();
            }
            else if (hudControl is HudImageButton)
            {
                control = new ImageButton();
            }
            else
            {
                // Any other kind gets a plain Control, which hooks no events.
                control = new Control();
            }
            control.myControl = hudControl;
            return control;
        }
    }
}
