using System;
using System.IO;
using EvbeRia;
using Xunit;

namespace EvbeRia.Tests
{
    /// <summary>
    /// Copies of the test documents in a fresh temp folder, and the opening that every test does
    /// first: the licence refuses a new engine's first open, the next one goes on.
    /// </summary>
    static class TestFiles
    {
        public static string Copy(string szName, string szCopyName = null)
        {
            string szDir = Path.Combine(Path.GetTempPath(), "EvbeRiaTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(szDir);
            string szPath = Path.Combine(szDir, szCopyName ?? szName);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", szName), szPath);
            return szPath;
        }

        public static OfficeResCode OpenBehindLicence(LorviRiaEngine engine, string szPath, string szRealExt = null)
        {
            Assert.Equal(OfficeResCode.Res_CannotOpen, engine.OpenDocument(szPath, szRealExt));
            return engine.OpenDocument(szPath, szRealExt);
        }

        public static IProperty Add(IProperties props, string szName, bool fCustom, object value = null)
        {
            IProperty prop = props.AddNewProperty();
            prop.Name = szName;
            prop.IsCustom = fCustom;
            prop.PropertyValue = value;
            prop.IsValid = value != null;
            return prop;
        }
    }
}
