using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Act.Framework;
using Act.UI;
using Act.UI.LayoutDesigner;
using ACTFMFunctions;

namespace ContactExample
{
    // Creates a contact through the library, as a plug-in would, prints its fields back, then finds
    // the control of the host's window that shows one of them.
    public static class Program
    {
        public static void Main()
        {
            // The host's part: the stand-in framework, logged on to a database.
            var framework = new ActFramework("ExampleDB", "Chris Huffman");

            // The plug-in's part.
            var functions = new ACTFMFunctions.ACTFMFunctions(framework);
            var contact = new ACTContact(framework) { FullName = "Mary Smith", Company = "Smith & Co" };
            contact.SetField("City", "Scottsdale");
            contact.SetField("Phone", "(480) 555-0100");
            contact.SetField("E-mail", "mary@example.com");
            var record = functions.ACTCreateContact(contact);
            functions.SetData(record, "State", "AZ");

            foreach (var field in new[] { "Contact", "Company", "City", "State", "Phone", "E-mail" })
                Console.WriteLine(field + ": " + functions.GetData(record, field));

            // The host's window shows a contact layout: a panel holding the City field's control,
            // keyed by the Base64 of the field's "TABLE.COLUMN".
            var city = framework.Contacts.GetContactFieldDescriptors().First(f => f.DisplayName == "City");
            string key = Convert.ToBase64String(Encoding.ASCII.GetBytes(city.TableName + "." + city.ColumnName));
            string layout = Path.Combine(Path.GetTempPath(), "ContactExample.cly");
            File.WriteAllText(layout, "<Layout><Object type=\"Act.UI.Designer.Controls.Panel, Act.UI.Designer.Controls\" name=\"pnlAddress\">"
                + "<Object type=\"Act.UI.PickList.NuPickListControl, Act.UI.PickList\" name=\"ctlCity\"><Property name=\"Field\">" + key + "</Property></Object>"
                + "</Object></Layout>");
            using (var app = new ActApplication(framework, new Dictionary<LayoutType, string> { [LayoutType.Card] = layout }))
            {
                functions.LoadControls(app);
                Console.WriteLine("City is shown by: " + functions.ACTGetControlForField(app, city)?.Name);
            }
            File.Delete(layout);
        }
    }
}
