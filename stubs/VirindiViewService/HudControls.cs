// Stand-in for the Virindi view service (see README.md): the HUD control kinds, with their state
// in memory. RaiseMouseEvent is the host's side: the user's mouse on the control.
namespace VirindiViewService.Controls
{
    using System;
    using System.Collections.Generic;
    using VirindiViewService;

    public class ControlMouseEventArgs : EventArgs
    {
        public ControlMouseEventArgs(MouseEventType eventType)
        {
            this.EventType = eventType;
        }

        public enum MouseEventType
        {
            MouseDown,
            MouseUp,
            MouseHit
        }

        public MouseEventType EventType { get; private set; }
    }

    public class HudControl
    {
        public event EventHandler<ControlMouseEventArgs> MouseEvent;

        public string Name { get; set; }

        public int Id { get; set; }

        public virtual void RaiseMouseEvent(ControlMouseEventArgs.MouseEventType eventType)
        {
            this.MouseEvent?.Invoke(this, new ControlMouseEventArgs(eventType));
        }
    }

    public class HudButton : HudControl
    {
        public event EventHandler Hit;

        public override void RaiseMouseEvent(ControlMouseEventArgs.MouseEventType eventType)
        {
            base.RaiseMouseEvent(eventType);
            if (eventType == ControlMouseEventArgs.MouseEventType.MouseHit)
            {
                this.Hit?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// A hit toggles the box and raises Change; setting Checked from code raises nothing.
    /// </summary>
    public class HudCheckBox : HudControl
    {
        public event EventHandler Change;

        public bool Checked { get; set; }

        public override void RaiseMouseEvent(ControlMouseEventArgs.MouseEventType eventType)
        {
            base.RaiseMouseEvent(eventType);
            if (eventType == ControlMouseEventArgs.MouseEventType.MouseHit)
            {
                this.Checked = !this.Checked;
                this.Change?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class HudStaticText : HudControl
    {
        public string Text { get; set; }
    }

    public class HudPictureBox : HudControl
    {
        public ACImage Image { get; set; }
    }

    public class HudTabView : HudControl
    {
    }

    /// <summary>
    /// Each row holds one control a column: a picture box in an icon column, else a static text.
    /// </summary>
    public class HudList : HudControl
    {
        private List<HudControl[]> rows = new List<HudControl[]>();

        public HudList()
        {
            this.Columns = new List<string>();
        }

        /// <summary>
        /// The columns' progids.
        /// </summary>
        public List<string> Columns { get; private set; }

        public int RowCount
        {
            get { return this.rows.Count; }
        }

        public HudControl[] this[int row]
        {
            get { return this.rows[row]; }
        }

        public void ClearRows()
        {
            this.rows.Clear();
        }

        public HudControl[] AddRow()
        {
            HudControl[] row = new HudControl[this.Columns.Count];
            for (int i = 0; i < row.Length; i++)
            {
                row[i] = this.Columns[i] == "DecalControls.IconColumn" ? (HudControl) new HudPictureBox() : new HudStaticText();
            }
            this.rows.Add(row);
            return row;
        }
    }

    public class HudImageButton : HudControl
    {
        public ACImage Image_Up { get; set; }

        public ACImage Image_Up_Pressing { get; set; }

        public ACImage Image_Background { get; set; }

        public ACImage Image_Background2 { get; set; }
    }
}
