/*
 * Checks that GetReferences returns each linked picture or object path once and in order, and an
 * empty list for files without links. The result code comes back through an out parameter and must
 * be OK even when nothing is linked.
 */
using System.Collections.Generic;
using EvbeRia;
using Xunit;

namespace EvbeRia.Tests
{
    /// <summary>
    /// External references: linked pictures and linked OLE objects, through each engine.
    /// </summary>
    public class ReferencesTests
    {
        const string m_szLinkedPicture = "file:///srv/pictures/linked.png";
        const string m_szLinkedObject = "file:///srv/data/budget.xlsx";

        [Theory]
        [InlineData("links.docx", new[] { m_szLinkedPicture })]
        [InlineData("links.xlsx", new[] { m_szLinkedPicture, m_szLinkedObject })]
        [InlineData("links.pptx", new[] { m_szLinkedPicture, m_szLinkedObject })]
        [InlineData("diagram.vsdx", new string[0])]
        [InlineData("props.xls", new string[0])]
        public void GetReferencesListsEachLinkedPathOnce(string szFile, string[] expected)
        {
            LorviRiaEngine engine = new LorviRiaEngine();
            Assert.Equal(OfficeResCode.Res_OK, TestFiles.OpenBehindLicence(engine, TestFiles.Copy(szFile)));
            OfficeResCode eRes;
            List<string> refs = engine.GetReferences(out eRes);
            Assert.Equal(OfficeResCode.Res_OK, eRes);
            // A string array against a List compares element by element, so order and count must
            // match and a repeated path fails.
            Assert.Equal(expected, refs);
            engine.CloseAll();
        }
    }
}
