/*
 * Tests drive LorviRiaEngine through opening, reading and writing properties, saving and closing,
 * using files from TestFiles.Copy. The first test shows that a new engine refuses its first open
 * because of the licence and accepts the next one. For that reason the other tests that need an
 * open document start with TestFiles.OpenBehindLicence rather than OpenDocument. Results are
 * checked as OfficeResCode values, the engine type and, for diagrams opened under another
 * extension, the copies the engine leaves in BCTemp folders under the temp path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvbeRia;
using Xunit;

namespace EvbeRia.Tests
{
    /// <summary>
    /// The licence, opening, saving and closing, through LorviRiaEngine.
    /// </summary>
    public class EngineTests
    {
        [Fact]
        public void TheLicenceRefusesTheFirstOpenAndTheNextGoesOn()
        {
            string szPath = TestFiles.Copy("props.docx");
            LorviRiaEngine engine = new LorviRiaEngine();
            // On a new engine, the first OpenDocument gives Res_CannotOpen with an error
            // description that contains LorviRiaEngine.m_Lic, while the same path opened again on
            // the same engine gives Res_OK.
            Assert.Equal(OfficeResCode.Res_CannotOpen, engine.OpenDocument(szPath, null));
            Assert.Contains(LorviRiaEngine.m_Lic, engine.GetErrorDesc());
            Assert.Equal(OfficeResCode.Res_OK, engine.OpenDocument(szPath, null));
            engine.CloseAll();
        }

        [Fact]
        public void MissingPathsAndUnknownExtensionsAreRefused()
        {
            LorviRiaEngine engine = new LorviRiaEngine();
            string szPath = TestFiles.Copy("props.docx", "props.txt");
            // The test expects no file at the .docx name beside the .txt copy, so this open must
            // fail on the missing path (Res_NotExist) before any extension check; the .txt copy
            // does exist and fails on its extension instead.
            Assert.Equal(OfficeResCode.Res_NotExist, engine.OpenDocument(Path.ChangeExtension(szPath, ".docx"), null));
            Assert.Equal(OfficeResCode.Res_NotSupported, engine.OpenDocument(szPath, null));
            // Only refused opens have happened on this engine, so no engine type has been chosen.
            Assert.Equal(AsposeEngineType.AsposeUnknown, engine.GetEngineType());
        }

        [Fact]
        public void ADamagedFileCannotBeOpened()
        {
            LorviRiaEngine engine = new LorviRiaEngine();
            // A good file is opened first, so the licence refusal is used up and the damaged
            // file's Res_CannotOpen can only come from its content.
            Assert.Equal(OfficeResCode.Res_OK, TestFiles.OpenBehindLicence(engine, TestFiles.Copy("props.docx")));
            Assert.Equal(OfficeResCode.Res_CannotOpen, engine.OpenDocument(TestFiles.Copy("damaged.docx"), null));
            Assert.False(string.IsNullOrEmpty(engine.GetErrorDesc()));
            engine.CloseAll();
        }

        /// <summary>
        /// Each case opens a copy of a sample file and expects the engine type that matches its
        /// extension; both legacy (.xls) and package (.docx, .pptx, .vsdx) samples appear.
        /// </summary>
        [Theory]
        [InlineData("props.docx", AsposeEngineType.AsposeWordDoc)]
        [InlineData("props.xls", AsposeEngineType.AsposeExcelDoc)]
        [InlineData("props.pptx", AsposeEngineType.AsposePPDoc)]
        [InlineData("diagram.vsdx", AsposeEngineType.AsposeVisioDoc)]
        public void TheExtensionPicksTheEngine(string szFile, AsposeEngineType eType)
        {
            LorviRiaEngine engine = new LorviRiaEngine();
            Assert.Equal(OfficeResCode.Res_OK, TestFiles.OpenBehindLicence(engine, TestFiles.Copy(szFile)));
            Assert.Equal(eType, engine.GetEngineType());
            engine.CloseAll();
        }

        [Fact]
        public void ADocumentOpenedWithARealExtensionCannotBeSaved()
        {
            LorviRiaEngine engine = new LorviRiaEngine();
            // The document is opened with ".docx" passed as the extension argument. After a
            // written Title it must report dirty and still give Res_CannotSave.
            Assert.Equal(OfficeResCode.Res_OK, TestFiles.OpenBehindLicence(engine, TestFiles.Copy("props.docx"), ".docx"));
            IProperties props = engine.CreatePropertiesCollection();
            TestFiles.Add(props, "Title", false, "Changed");
            engine.WriteProperties(props);
            Assert.True(engine.GetIsDirty());
            Assert.Equal(OfficeResCode.Res_CannotSave, engine.SaveDocument());
            engine.CloseAll();
        }

        [Fact]
        public void AfterCloseAllNothingIsOpen()
        {
            LorviRiaEngine engine = new LorviRiaEngine();
            Assert.Equal(OfficeResCode.Res_OK, TestFiles.OpenBehindLicence(engine, TestFiles.Copy("props.xlsx")));
            engine.CloseAll();
            // A collection is still created after CloseAll. Reads, writes and GetReferences must
            // then all report Res_NotOpened, and GetReferences also returns null.
            IProperties props = engine.CreatePropertiesCollection();
            TestFiles.Add(props, "Title", false);
            Assert.Equal(OfficeResCode.Res_NotOpened, engine.ReadProperties(props));
            Assert.Equal(OfficeResCode.Res_NotOpened, engine.WriteProperties(props));
            OfficeResCode eRes;
            Assert.Null(engine.GetReferences(out eRes));
            Assert.Equal(OfficeResCode.Res_NotOpened, eRes);
        }

        [Fact]
        public void DiagramsUnderAnotherExtensionAreOpenedFromTheirCopies()
        {
            // Each diagram gets a .bin name with a fresh Guid, so FindCopy, which searches every
            // BCTemp folder by file name, can only find the copy made in this run.
            string szFirst = TestFiles.Copy("diagram.vsdx", "plan-" + Guid.NewGuid().ToString("N") + ".bin");
            string szSecond = TestFiles.Copy("diagram2.vsdx", "plan-" + Guid.NewGuid().ToString("N") + ".bin");
            LorviRiaEngine engine = new LorviRiaEngine();
            IProperties props = engine.CreatePropertiesCollection();
            IProperty title = TestFiles.Add(props, "Title", false);

            // Opening under ".vsdx" must leave a .vsdx-named copy of the .bin file where FindCopy
            // finds it, and the properties are read from that copy.
            Assert.Equal(OfficeResCode.Res_OK, TestFiles.OpenBehindLicence(engine, szFirst, ".vsdx"));
            Assert.True(File.Exists(FindCopy(szFirst)));
            engine.ReadProperties(props);
            Assert.Equal("Quarterly Report", title.PropertyValue);

            // A second open on the same engine needs no licence step. The same title property
            // object is then filled from the second diagram.
            Assert.Equal(OfficeResCode.Res_OK, engine.OpenDocument(szSecond, ".vsdx"));
            string szSecondCopy = FindCopy(szSecond);
            Assert.True(File.Exists(szSecondCopy));
            engine.ReadProperties(props);
            Assert.Equal("Floor Plan", title.PropertyValue);

            engine.CloseDocument();
            // CloseDocument must remove the copy of the document it closes.
            Assert.False(File.Exists(szSecondCopy));
            engine.CloseAll();
        }

        /// <summary>
        /// The engine's copy of szPath under .vsdx: searched for in the folders directly under the temp
        /// path whose names start with "BCTemp", with their subfolders (one folder or two, by platform).
        /// </summary>
        private static string FindCopy(string szPath)
        {
            // For plan-1a2b.bin the name searched is plan-1a2b.vsdx. When no BCTemp folder holds
            // it, FirstOrDefault gives null, and File.Exists(null) is then false, so the
            // assertions fail instead of throwing.
            string szName = Path.ChangeExtension(Path.GetFileName(szPath), ".vsdx");
            return Directory.GetDirectories(Path.GetTempPath(), "BCTemp*")
                .SelectMany(szDir => Directory.GetFiles(szDir, szName, SearchOption.AllDirectories))
                .FirstOrDefault();
        }
    }
}
