// Stand-in for Aspose.Diagram: a .vsdx or .vsdm diagram's properties over NPOI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aspose.Diagram
{
    public class License : RefusingLicense
    {
    }

    public enum PropType
    {
        Boolean,
        Date,
        Number,
        String,
    }

    public enum SaveFileFormat
    {
        VSDX,
        VSDM,
        VDX,
        VSD,
    }

    /// <summary>
    /// A diagram is told by the file's extension: .vsdx and .vsdm open, any other throws.
    /// </summary>
    public class Diagram : IDisposable
    {
        readonly OfficeFile m_File;

        public Diagram(string fileName)
        {
            string szExt = Path.GetExtension(fileName);
            if (!string.Equals(szExt, ".vsdx", StringComparison.OrdinalIgnoreCase) && !string.Equals(szExt, ".vsdm", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("The diagram '" + fileName + "' has an extension that names no diagram format.");
            }
            m_File = new OfficeFile(fileName);
            DocumentProps = new DocumentProperties(m_File);
        }

        public DocumentProperties DocumentProps { get; private set; }

        /// <summary>
        /// The diagram is written back as the OPC package it was loaded from. The XML (VDX) and
        /// binary (VSD) formats are not written here, and asking for one throws.
        /// </summary>
        public void Save(string fileName, SaveFileFormat format)
        {
            if (format != SaveFileFormat.VSDX && format != SaveFileFormat.VSDM)
            {
                throw new NotSupportedException("The diagram '" + fileName + "' cannot be written as " + format + ".");
            }
            m_File.Save(fileName);
        }

        public void Dispose()
        {
            m_File.Dispose();
        }
    }

    public class DocumentProperties
    {
        readonly OfficeFile m_File;

        internal DocumentProperties(OfficeFile file)
        {
            m_File = file;
            CustomProps = new CustomPropCollection(file);
        }

        #region Built-in properties

        public string AlternateNames { get { return GetString("AlternateNames"); } set { m_File.SetBuiltIn("AlternateNames", value); } }
        public string BuildNumberCreated { get { return GetString("BuildNumberCreated"); } set { m_File.SetBuiltIn("BuildNumberCreated", value); } }
        public string BuildNumberEdited { get { return GetString("BuildNumberEdited"); } set { m_File.SetBuiltIn("BuildNumberEdited", value); } }
        public string Category { get { return GetString("Category"); } set { m_File.SetBuiltIn("Category", value); } }
        public string Company { get { return GetString("Company"); } set { m_File.SetBuiltIn("Company", value); } }
        public string Creator { get { return GetString("Author"); } set { m_File.SetBuiltIn("Author", value); } }
        public string Desc { get { return GetString("Comments"); } set { m_File.SetBuiltIn("Comments", value); } }
        public string HyperlinkBase { get { return GetString("HyperlinkBase"); } set { m_File.SetBuiltIn("HyperlinkBase", value); } }
        public string Keywords { get { return GetString("Keywords"); } set { m_File.SetBuiltIn("Keywords", value); } }
        public string Language { get { return GetString("Language"); } set { m_File.SetBuiltIn("Language", value); } }
        public string Manager { get { return GetString("Manager"); } set { m_File.SetBuiltIn("Manager", value); } }
        public string Subject { get { return GetString("Subject"); } set { m_File.SetBuiltIn("Subject", value); } }
        public string Template { get { return GetString("Template"); } set { m_File.SetBuiltIn("Template", value); } }
        public string Title { get { return GetString("Title"); } set { m_File.SetBuiltIn("Title", value); } }
        public DateTime TimeCreated { get { return GetDate("CreatedTime"); } set { m_File.SetBuiltIn("CreatedTime", value); } }
        public DateTime TimeEdited { get { return GetDate("TimeEdited"); } set { m_File.SetBuiltIn("TimeEdited", value); } }
        public DateTime TimeSaved { get { return GetDate("LastSavedTime"); } set { m_File.SetBuiltIn("LastSavedTime", value); } }
        public DateTime TimePrinted { get { return GetDate("LastPrinted"); } set { m_File.SetBuiltIn("LastPrinted", value); } }

        string GetString(string szName)
        {
            return (string)m_File.GetBuiltIn(szName);
        }

        DateTime GetDate(string szName)
        {
            return (DateTime)m_File.GetBuiltIn(szName);
        }

        #endregion

        public CustomPropCollection CustomProps { get; private set; }
    }

    /// <summary>
    /// The diagram's custom properties, read afresh each time it is enumerated.
    /// </summary>
    public class CustomPropCollection : IEnumerable<CustomProp>
    {
        readonly OfficeFile m_File;

        internal CustomPropCollection(OfficeFile file)
        {
            m_File = file;
        }

        public IEnumerator<CustomProp> GetEnumerator()
        {
            return m_File.GetCustomNames().Select(szName => new CustomProp(m_File, szName)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class CustomProp
    {
        readonly OfficeFile m_File;

        internal CustomProp(OfficeFile file, string szName)
        {
            m_File = file;
            Name = szName;
            CustomValue = new CustomValue(file, szName);
        }

        public string Name { get; private set; }

        public CustomValue CustomValue { get; private set; }

        /// <summary>
        /// Int and double values are both numbers. Setting the type converts the stored value to it.
        /// </summary>
        public PropType PropType
        {
            get
            {
                switch (OfficeFile.KindOf(m_File.GetCustom(Name)))
                {
                    case ValueKind.Boolean: return PropType.Boolean;
                    case ValueKind.DateTime: return PropType.Date;
                    case ValueKind.Double:
                    case ValueKind.Number: return PropType.Number;
                    default: return PropType.String;
                }
            }
            set
            {
                if (value != PropType)
                {
                    ValueKind eKind = value == PropType.Boolean ? ValueKind.Boolean : value == PropType.Date ? ValueKind.DateTime : value == PropType.Number ? ValueKind.Double : ValueKind.String;
                    m_File.SetCustom(Name, OfficeFile.ConvertTo(m_File.GetCustom(Name), eKind));
                }
            }
        }
    }

    /// <summary>
    /// Setting one of the values writes it into the diagram in that value's type.
    /// </summary>
    public class CustomValue
    {
        readonly OfficeFile m_File;
        readonly string m_szName;

        internal CustomValue(OfficeFile file, string szName)
        {
            m_File = file;
            m_szName = szName;
        }

        public string ValueString
        {
            get { return Convert.ToString(m_File.GetCustom(m_szName)); }
            set { m_File.SetCustom(m_szName, value); }
        }

        public DateTime ValueDate
        {
            get { object value = m_File.GetCustom(m_szName); return value is DateTime ? (DateTime)value : DateTime.MinValue; }
            set { m_File.SetCustom(m_szName, value); }
        }

        public bool ValueBool
        {
            get { return m_File.GetCustom(m_szName) is bool fVal && fVal; }
            set { m_File.SetCustom(m_szName, value); }
        }

        public double ValueNumber
        {
            get { object value = m_File.GetCustom(m_szName); return value is int || value is double ? Convert.ToDouble(value) : 0; }
            set { m_File.SetCustom(m_szName, value); }
        }
    }
}
