using System;
using Act.Framework;
using ACTFMFunctions;

namespace ContactExample
{
    // Creates a contact through the library, as a plug-in would, and prints its fields back.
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
        }
    }
}
