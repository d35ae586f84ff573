// Stand-in for the CRM host (not the host itself): its main window and layouts.
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.UI.LayoutDesigner;

namespace Act.UI.LayoutDesigner
{
    public enum LayoutType { Card = 0, Company = 1, Group = 2, Opportunity = 3 }
}

namespace Act.UI
{
    // The host's main window with its controls.
    public class ActApplication : System.Windows.Forms.Form
    {
        // The layout file the host was started with, for each layout type.
        public ActApplication(IDictionary<LayoutType, string> layoutFiles)
        {
            UILayoutDesignerManager = new UILayoutDesignerManagerInfo(layoutFiles);
        }

        public UILayoutDesignerManagerInfo UILayoutDesignerManager { get; }
    }

    public class UILayoutDesignerManagerInfo
    {
        internal readonly Dictionary<LayoutType, string> LayoutFiles;

        internal UILayoutDesignerManagerInfo(IDictionary<LayoutType, string> layoutFiles)
        {
            LayoutFiles = new Dictionary<LayoutType, string>(layoutFiles ?? new Dictionary<LayoutType, string>());
        }

        public LayoutInfo GetCurrentLayout(LayoutType layoutType) => throw new NotImplementedException();
    }

    public class LayoutInfo
    {
        internal LayoutInfo(string fileName) { this.fileName = fileName; }

        public readonly string fileName;
    }
}
