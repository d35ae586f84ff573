/*
 * Writes two layout files to the temp folder and builds the host window from them: contact fields
 * sit in panels, and a company field sits in a tab page inside a tab control. The tests check that
 * ACTGetControlForField finds the control the layout places a field in, and that FindControl finds
 * a control by its exact name. The constructor calls LoadControls right after building the window,
 * before either lookup is used. Dispose closes the window and removes both files; File.Delete does
 * not throw if a test has already deleted one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.UI;
using Act.UI.LayoutDesigner;
using Xunit;

namespace ACTFMFunctions.Tests
{
    // Find the control that shows a field in the host's window.
    public class ControlTests : IDisposable
    {
        /// <summary>
        /// Type names as a layout stores them. The window builds a panel, tab control or tab page
        /// by matching the start of the type text, and builds any other type, such as a pick-list
        /// field control, as a plain control.
        /// </summary>
        private const string Panel = "Act.UI.Designer.Controls.Panel, Act.UI.Designer.Controls";
        private const string TabControl = "System.Windows.Forms.TabControl, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        private const string TabPage = "System.Windows.Forms.TabPage, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

        private readonly ActFramework framework = new ActFramework("TestDB", "Chris Huffman");
        private readonly ACTFMFunctions functions;
        /// <summary>
        /// Each instance writes uniquely named layout files, so no two tests share a file.
        /// </summary>
        private readonly string contactLayout = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cly");
        private readonly string companyLayout = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cly");
        private readonly ActApplication app;

        public ControlTests()
        {
            functions = new ACTFMFunctions(framework);
            // City sits inside pnlAddress, beside Company, so the lookup has to search inside
            // panels rather than stop at the window's top level.
            File.WriteAllText(contactLayout,
                "<Layout>" +
                Obj(Panel, "pnlTop", Field("NuPickListControl", "ctlContact", Contact("Contact"))) +
                Obj(Panel, "pnlAddress",
                    Field("NuPickListControl", "ctlCompany", Contact("Company")) +
                    Field("NuPickListControl", "ctlCity", Contact("City"))) +
                "</Layout>");
            // The company City control sits two levels deep and shares the display name City with
            // the contact field, so the lookup must tell the entities apart by table.
            File.WriteAllText(companyLayout,
                "<Layout>" +
                Obj(TabControl, "tabCompany", Obj(TabPage, "tpgAddress", Field("CompanyPickListControl", "ctlCompanyCity", Company("City")))) +
                "</Layout>");
            // Only card and company layouts are given, and the window builds controls from every
            // file in this map.
            app = new ActApplication(framework, new Dictionary<LayoutType, string> { [LayoutType.Card] = contactLayout, [LayoutType.Company] = companyLayout });
            functions.LoadControls(app);
        }

        public void Dispose()
        {
            app.Dispose();
            File.Delete(contactLayout);
            File.Delete(companyLayout);
        }

        private DBFieldDescriptor Contact(string name) => framework.Contacts.GetContactFieldDescriptors().First(f => f.DisplayName == name);
        private DBFieldDescriptor Company(string name) => framework.Companies.GetCompanyFieldDescriptors().First(f => f.DisplayName == name);

        // The host's layout data: nested objects; a field control holds its field's key.
        private static string Obj(string type, string name, string inner) => $"<Object type=\"{type}\" name=\"{name}\">{inner}</Object>";
        /// <summary>
        /// A field control's Field property holds the Base64 of the ASCII text table.column, which
        /// is the key the lookup matches. For example, table T and column C are stored as the
        /// Base64 of T.C.
        /// </summary>
        private static string Field(string pickList, string name, DBFieldDescriptor field) =>
            Obj($"Act.UI.PickList.{pickList}, Act.UI.PickList", name,
                "<Property name=\"Field\">" + Convert.ToBase64String(Encoding.ASCII.GetBytes(field.TableName + "." + field.ColumnName)) + "</Property>");

        [Fact]
        public void ACTGetControlForFieldFindsTheControlTheLayoutPlacesTheFieldIn()
        {
            var address = app.Controls["pnlAddress"];
            Assert.Same(address, functions.FindControl("pnlAddress"));
            // The contact City and the company City resolve to different controls in different
            // containers.
            Assert.Same(address.Controls["ctlCity"], functions.ACTGetControlForField(app, Contact("City")));
            Assert.Same(app.Controls["tabCompany"].Controls["tpgAddress"].Controls["ctlCompanyCity"], functions.ACTGetControlForField(app, Company("City")));
        }

        [Fact]
        public void ACTGetControlForFieldGivesNullWhenTheKeyOrTheLayoutFileIsMissing()
        {
            // State has no control in the contact layout, so the result is null. Once the company
            // file is deleted the lookup gives null, even though the control is still in the
            // window.
            Assert.Null(functions.ACTGetControlForField(app, Contact("State")));
            File.Delete(companyLayout);
            Assert.Null(functions.ACTGetControlForField(app, Company("City")));
        }

        [Fact]
        public void FindControlMatchesTheExactNameOnly()
        {
            // An upper-case spelling of an existing control name gives null.
            Assert.Null(functions.FindControl("PNLADDRESS"));
        }
    }
}
