/*
 * Checks that the engine reads built-in and custom document properties with their types, marks
 * names the file lacks as invalid, and that writes change the dirty flag and survive a save and
 * reopen. Each test opens its own copy through TestFiles, where the first open is refused and the
 * second goes on. It then fills a collection with TestFiles.Add and calls ReadProperties or
 * WriteProperties. The second test reuses one collection across two engines, so its final checks
 * see values reread from the saved file.
 */
using System;
using EvbeRia;
using Xunit;

namespace EvbeRia.Tests
{
    /// <summary>
    /// Reading, writing and saving document properties through each engine.
    /// </summary>
    public class PropertiesTests
    {
        /// <summary>
        /// Expected value of the custom date in the read theory; DateTime equality compares ticks
        /// and ignores Kind.
        /// </summary>
        static readonly DateTime s_Due = new DateTime(2026, 3, 15, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The property name is the failure message, so a failing row shows which entry broke; the
        /// object comparison means a boxed double such as 1250.5 must match exactly, and an int of
        /// equal value would not.
        /// </summary>
        static void AssertValid(IProperty prop, PropertyTypes eType, object expected)
        {
            Assert.True(prop.IsValid, prop.Name);
            Assert.Equal(eType, prop.Type);
            Assert.Equal(expected, prop.PropertyValue);
        }

        /// <summary>
        /// Every row expects the same values; only the author's built-in name differs, with the
        /// diagram row asking for "Creator".
        /// </summary>
        [Theory]
        [InlineData("props.docx", "Author")]
        [InlineData("props.doc", "Author")]
        [InlineData("props.xlsx", "Author")]
        [InlineData("props.xls", "Author")]
        [InlineData("props.pptx", "Author")]
        [InlineData("props.ppt", "Author")]
        [InlineData("diagram.vsdx", "Creator")]
        public void ReadPropertiesGivesTheValuesTheFileHolds(string szFile, string szAuthorName)
        {
            LorviRiaEngine engine = new LorviRiaEngine();
            Assert.Equal(OfficeResCode.Res_OK, TestFiles.OpenBehindLicence(engine, TestFiles.Copy(szFile)));
            IProperties props = engine.CreatePropertiesCollection();
            IProperty title = TestFiles.Add(props, "Title", false);
            IProperty subject = TestFiles.Add(props, "Subject", false);
            IProperty author = TestFiles.Add(props, szAuthorName, false);
            IProperty created = TestFiles.Add(props, "CreatedTime", false);
            // Entries are added with no value, so TestFiles.Add leaves IsValid false until the
            // engine fills them; this built-in name and the custom "Missing" are absent from every
            // file and must stay invalid.
            IProperty unknown = TestFiles.Add(props, "NoSuchProperty", false);
            IProperty project = TestFiles.Add(props, "Project", true);
            IProperty budget = TestFiles.Add(props, "Budget", true);
            IProperty approved = TestFiles.Add(props, "Approved", true);
            IProperty due = TestFiles.Add(props, "Due", true);
            IProperty missing = TestFiles.Add(props, "Missing", true);

            // The call returns OK even though two entries are not found; each missing name is
            // reported only through its own IsValid.
            Assert.Equal(OfficeResCode.Res_OK, engine.ReadProperties(props));

            AssertValid(title, PropertyTypes.Type_String, "Quarterly Report");
            AssertValid(subject, PropertyTypes.Type_String, "Finance");
            AssertValid(author, PropertyTypes.Type_String, "Ann Author");
            AssertValid(created, PropertyTypes.Type_Date, new DateTime(2026, 1, 5, 10, 30, 0, DateTimeKind.Utc));
            AssertValid(project, PropertyTypes.Type_String, "Apollo");
            AssertValid(budget, PropertyTypes.Type_Double, 1250.5);
            AssertValid(approved, PropertyTypes.Type_Bool, true);
            AssertValid(due, PropertyTypes.Type_Date, s_Due);
            Assert.False(unknown.IsValid);
            Assert.False(missing.IsValid);
            engine.CloseAll();
        }

        [Theory]
        [InlineData("props.docx")]
        [InlineData("props.xlsx")]
        [InlineData("props.pptx")]
        [InlineData("diagram.vsdx")]
        [InlineData("props.doc")]
        public void WrittenPropertiesAreSavedIntoTheFile(string szFile)
        {
            // Each row saves into its own temp copy, so the file under Data stays unchanged for
            // other tests.
            string szPath = TestFiles.Copy(szFile);
            LorviRiaEngine engine = new LorviRiaEngine();
            Assert.Equal(OfficeResCode.Res_OK, TestFiles.OpenBehindLicence(engine, szPath));
            IProperties props = engine.CreatePropertiesCollection();
            IProperty title = TestFiles.Add(props, "Title", false);
            IProperty project = TestFiles.Add(props, "Project", true);
            IProperty budget = TestFiles.Add(props, "Budget", true);
            IProperty approved = TestFiles.Add(props, "Approved", true);
            IProperty due = TestFiles.Add(props, "Due", true);
            // Its result is left unchecked here; the read gives each entry its file value and type
            // before the write-back below.
            engine.ReadProperties(props);

            // Writing back the values just read changes nothing.
            Assert.Equal(OfficeResCode.Res_OK, engine.WriteProperties(props));
            Assert.False(engine.GetIsDirty());

            DateTime dtNewDue = new DateTime(2027, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            title.PropertyValue = "Revised Report";
            project.PropertyValue = "Gemini";
            // A string for a property read as a double: the write still returns OK and stores the
            // other entries, but marks this one invalid and leaves the file's old budget, which
            // the reread expects as 1250.5.
            budget.PropertyValue = "not a number";
            approved.PropertyValue = false;
            due.PropertyValue = dtNewDue;
            Assert.Equal(OfficeResCode.Res_OK, engine.WriteProperties(props));
            Assert.True(engine.GetIsDirty());
            Assert.False(budget.IsValid);
            Assert.All(new[] { title, project, approved, due }, prop => Assert.True(prop.IsValid, prop.Name));
            // Saving clears the dirty flag that the changed write set.
            Assert.Equal(OfficeResCode.Res_OK, engine.SaveDocument());
            Assert.False(engine.GetIsDirty());
            engine.CloseAll();

            // A fresh engine reopens the saved path behind the licence step again; reading into
            // the same props overwrites every value and flag set above, so budget becomes valid
            // again.
            LorviRiaEngine reader = new LorviRiaEngine();
            Assert.Equal(OfficeResCode.Res_OK, TestFiles.OpenBehindLicence(reader, szPath));
            reader.ReadProperties(props);
            AssertValid(title, PropertyTypes.Type_String, "Revised Report");
            AssertValid(project, PropertyTypes.Type_String, "Gemini");
            AssertValid(budget, PropertyTypes.Type_Double, 1250.5);
            AssertValid(approved, PropertyTypes.Type_Bool, false);
            AssertValid(due, PropertyTypes.Type_Date, dtNewDue);
            reader.CloseAll();
        }
    }
}
