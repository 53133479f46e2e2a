// Stand-in for Aspose.Cells: a workbook's properties over NPOI; it lists no pictures or OLE objects of legacy binary files.
using System;
using System.Collections.Generic;
using Aspose.Cells.Properties;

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
            Worksheets = new List<Worksheet>();
        }

        public BuiltInDocumentPropertyCollection BuiltInDocumentProperties { get; private set; }

        public CustomDocumentPropertyCollection CustomDocumentProperties { get; private set; }

        public List<Worksheet> Worksheets { get; private set; }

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
