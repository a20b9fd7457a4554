// Stand-in for the Virindi view service (see README.md): a view built from Decal view XML, whose
// named controls keep their state in memory.
namespace VirindiViewService
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using VirindiViewService.Controls;

    public class HudView : IDisposable
    {
        private Dictionary<string, HudControl> controls = new Dictionary<string, HudControl>();

        /// <summary>
        /// Each named &lt;control&gt; at any depth (notebook pages and layouts included) becomes a
        /// control of its progid's kind; layouts and unknown kinds only hold others.
        /// </summary>
        public HudView(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            foreach (XmlElement element in document.GetElementsByTagName("control"))
            {
                HudControl control = HudView.Create(element);
                if (control != null && element.HasAttribute("name"))
                {
                    control.Name = element.GetAttribute("name");
                    control.Id = this.controls.Count + 1;
                    this.controls.Add(control.Name, control);
                }
            }
            Service.Views.Add(this);
        }

        /// <summary>
        /// A name that is not in the view throws KeyNotFoundException.
        /// </summary>
        public HudControl this[string name]
        {
            get { return this.controls[name]; }
        }

        public IEnumerable<HudControl> Controls
        {
            get { return this.controls.Values; }
        }

        public void Dispose()
        {
            Service.Views.Remove(this);
        }

        private static HudControl Create(XmlElement element)
        {
            switch (element.GetAttribute("progid"))
            {
                case "DecalControls.PushButton":
                    return new HudButton();
                case "DecalControls.Checkbox":
                    return new HudCheckBox();
                case "DecalControls.StaticText":
                    return new HudStaticText { Text = element.GetAttribute("text") };
                case "DecalControls.Notebook":
                    return new HudTabView();
                case "DecalControls.ImageButton":
                    return new HudImageButton();
                case "DecalControls.List":
                    HudList list = new HudList();
                    foreach (XmlElement column in element.GetElementsByTagName("column"))
                    {
                        list.Columns.Add(column.GetAttribute("progid"));
                    }
                    return list;
            }
            return null;
        }
    }
}
