// Stand-in for Aspose.Cells: a workbook's properties over NPOI; it lists no pictures or OLE objects of legacy binary files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Aspose.Cells.Properties;
using NPOI.OpenXml4Net.OPC;

namespace Aspose.Cells
{
    public class License : RefusingLicense
    {
    }

    /// <summary>
    /// A .xls, .xlsx or .xlsm file, its container told by content.
    /// </summary>
    public class Workbook : IDisposable
    {
        readonly OfficeFile m_File;

        public Workbook(string file)
        {
            m_File = new OfficeFile(file);
            BuiltInDocumentProperties = new BuiltInDocumentPropertyCollection(m_File);
            CustomDocumentProperties = new CustomDocumentPropertyCollection(m_File);
        }

        public BuiltInDocumentPropertyCollection BuiltInDocumentProperties { get; private set; }

        public CustomDocumentPropertyCollection CustomDocumentProperties { get; private set; }

        /// <summary>
        /// The worksheets in workbook order, each with the pictures of its drawing part and the
        /// OLE objects of its sheet part. A legacy binary workbook lists none.
        /// </summary>
        public List<Worksheet> Worksheets
        {
            get
            {
                XNamespace nsS = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                XNamespace nsXdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
                List<Worksheet> sheets = new List<Worksheet>();
                PackagePart workbookPart = m_File.GetMainPart();
                if (workbookPart == null)
                {
                    return sheets;
                }
                XDocument workbookXml = OfficeFile.LoadXml(workbookPart);
                List<string> externalRefIds = OfficeFile.GetElements(workbookXml, nsS + "externalReference").Select(extRef => (string)extRef.Attribute(OfficeFile.s_nsR + "id")).ToList();
                foreach (XElement sheet in OfficeFile.GetElements(workbookXml, nsS + "sheet"))
                {
                    Worksheet worksheet = new Worksheet();
                    PackagePart sheetPart = OfficeFile.GetRelatedPart(workbookPart, (string)sheet.Attribute(OfficeFile.s_nsR + "id"));
                    XDocument sheetXml = OfficeFile.LoadXml(sheetPart);
                    foreach (XElement drawing in OfficeFile.GetElements(sheetXml, nsS + "drawing"))
                    {
                        PackagePart drawingPart = OfficeFile.GetRelatedPart(sheetPart, (string)drawing.Attribute(OfficeFile.s_nsR + "id"));
                        foreach (XElement pic in OfficeFile.GetElements(OfficeFile.LoadXml(drawingPart), nsXdr + "pic"))
                        {
                            string szTarget = OfficeFile.GetPictureLink(drawingPart, pic);
                            worksheet.Pictures.Add(new Picture { IsLink = szTarget != null, SourceFullName = szTarget ?? string.Empty });
                        }
                    }
                    foreach (XElement oleObject in OfficeFile.GetElements(sheetXml, nsS + "oleObject"))
                    {
                        // A link such as [1]!'' names the workbook's first external reference, whose
                        // externalLink part holds the oleLink to the linked file.
                        Match linkMatch = Regex.Match((string)oleObject.Attribute("link") ?? string.Empty, @"^\[(\d+)\]");
                        string szTarget = null;
                        if (linkMatch.Success)
                        {
                            PackagePart linkPart = OfficeFile.GetRelatedPart(workbookPart, externalRefIds[int.Parse(linkMatch.Groups[1].Value) - 1]);
                            XElement oleLink = OfficeFile.GetElements(OfficeFile.LoadXml(linkPart), nsS + "oleLink").FirstOrDefault();
                            szTarget = oleLink != null ? OfficeFile.GetExternalTarget(linkPart, (string)oleLink.Attribute(OfficeFile.s_nsR + "id")) : null;
                        }
                        worksheet.OleObjects.Add(new OleObject { IsLink = oleObject.Attribute("link") != null, ObjectSourceFullName = szTarget ?? string.Empty });
                    }
                    sheets.Add(worksheet);
                }
                return sheets;
            }
        }

        public void Save(string fileName)
        {
            m_File.Save(fileName);
        }

        public void Dispose()
        {
            m_File.Dispose();
        }
    }

    public class Worksheet
    {
        internal Worksheet()
        {
            Pictures = new List<Picture>();
            OleObjects = new List<OleObject>();
        }

        public List<Picture> Pictures { get; private set; }

        public List<OleObject> OleObjects { get; private set; }
    }

    public class Picture
    {
        public bool IsLink { get; internal set; }

        public string SourceFullName { get; internal set; }
    }

    public class OleObject
    {
        public bool IsLink { get; internal set; }

        public string ObjectSourceFullName { get; internal set; }
    }
}

namespace Aspose.Cells.Properties
{
    public enum PropertyType
    {
        Boolean,
        DateTime,
        Double,
        Number,
        String,
    }

    /// <summary>
    /// One built-in or custom property; setting Value writes into the workbook.
    /// </summary>
    public class DocumentProperty : DocumentPropertyBase<PropertyType>
    {
        internal DocumentProperty(OfficeFile file, string szName, bool fCustom)
            : base(file, szName, fCustom)
        {
        }
    }

    public class BuiltInDocumentPropertyCollection
    {
        readonly OfficeFile m_File;

        internal BuiltInDocumentPropertyCollection(OfficeFile file)
        {
            m_File = file;
        }

        /// <summary>
        /// Null for a name that is not a built-in property.
        /// </summary>
        public DocumentProperty this[string name]
        {
            get
            {
                string szName = OfficeFile.FindBuiltIn(name);
                return szName != null ? new DocumentProperty(m_File, szName, false) : null;
            }
        }

        public DateTime CreatedTime
        {
            get { return (DateTime)m_File.GetBuiltIn("CreatedTime"); }
            set { m_File.SetBuiltIn("CreatedTime", value); }
        }

        public string DocumentVersion
        {
            get { return (string)m_File.GetBuiltIn("AppVersion"); }
            set { m_File.SetBuiltIn("AppVersion", value); }
        }
    }

    public class CustomDocumentPropertyCollection
    {
        readonly OfficeFile m_File;

        internal CustomDocumentPropertyCollection(OfficeFile file)
        {
            m_File = file;
        }

        /// <summary>
        /// Null when the workbook holds no custom property of that name.
        /// </summary>
        public DocumentProperty this[string name]
        {
            get { return m_File.GetCustom(name) != null ? new DocumentProperty(m_File, name, true) : null; }
        }

        /// <summary>
        /// The stand-in keeps no links from properties to cells, so there is nothing to refresh.
        /// </summary>
        public void UpdateLinkedRange()
        {
        }
    }
}
