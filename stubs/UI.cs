// Stand-in for the CRM host (not the host itself): its main window and layouts.
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using Act.Framework;
using Act.UI.LayoutDesigner;

namespace Act.UI.LayoutDesigner
{
    public enum LayoutType { Card = 0, Company = 1, Group = 2, Opportunity = 3 }
}

namespace Act.UI
{
    // The host's main window with its controls.
    public class ActApplication : Form
    {
        // The host's window over the logged-on framework, showing the layout file of each layout
        // type; it builds the controls each layout file describes.
        public ActApplication(ActFramework framework, IDictionary<LayoutType, string> layoutFiles)
        {
            UILayoutDesignerManager = new UILayoutDesignerManagerInfo(layoutFiles);
            foreach (string file in UILayoutDesignerManager.LayoutFiles.Values)
            {
                AddObjects(XElement.Load(file), this);
            }
        }

        public UILayoutDesignerManagerInfo UILayoutDesignerManager { get; }

        // Each <Object type="..." name="..."> of the layout becomes a control of that name, nested
        // as in the file: panels and tab pages (in their tab control) hold the field controls.
        private static void AddObjects(XElement parent, Control into)
        {
            foreach (XElement o in parent.Elements("Object"))
            {
                string type = (string)o.Attribute("type");
                Control control = type.StartsWith("Act.UI.Designer.Controls.Panel,") ? new Panel()
                    : type.StartsWith("System.Windows.Forms.TabPage,") ? new TabPage()
                    : type.StartsWith("System.Windows.Forms.TabControl,") ? new TabControl()
                    : new Control();
                control.Name = (string)o.Attribute("name");
                into.Controls.Add(control);
                AddObjects(o, control);
            }
        }
    }

    public class UILayoutDesignerManagerInfo
    {
        internal readonly Dictionary<LayoutType, string> LayoutFiles;

        internal UILayoutDesignerManagerInfo(IDictionary<LayoutType, string> layoutFiles)
        {
            LayoutFiles = new Dictionary<LayoutType, string>(layoutFiles);
        }

        public LayoutInfo GetCurrentLayout(LayoutType layoutType) => new LayoutInfo(LayoutFiles[layoutType]);
    }

    public class LayoutInfo
    {
        internal LayoutInfo(string fileName) { this.fileName = fileName; }

        public readonly string fileName;
    }
}
