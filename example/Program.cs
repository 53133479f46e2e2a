using System;
using System.Collections.Generic;
using EvbeRia;

namespace EvbeRiaExample
{
    /// <summary>
    /// Opens the document named on the command line once and prints a few of its built-in
    /// properties and its external references.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: example <document>");
                return 2;
            }
            LorviRiaEngine engine = new LorviRiaEngine();
            OfficeResCode eRes = engine.OpenDocument(args[0], null);
            if (eRes != OfficeResCode.Res_OK)
            {
                Console.WriteLine(eRes + ": " + engine.GetErrorDesc());
                engine.CloseAll();
                return 1;
            }
            IProperties props = engine.CreatePropertiesCollection();
            foreach (string szName in new[] { "Title", "Subject", "Keywords", "Category", "Company", "Manager" })
            {
                props.AddNewProperty().Name = szName;
            }
            engine.ReadProperties(props);
            foreach (IProperty prop in props.GetProperties())
            {
                Console.WriteLine(prop.Name + ": " + (prop.IsValid ? prop.PropertyValue : "(not valid)"));
            }
            List<string> refs = engine.GetReferences(out eRes);
            Console.WriteLine("References (" + eRes + "): " + refs.Count);
            foreach (string szRef in refs)
            {
                Console.WriteLine("  " + szRef);
            }
            engine.CloseAll();
            return 0;
        }
    }
}
