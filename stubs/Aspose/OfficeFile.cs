// Stand-in core shared by the four Aspose namespaces: one Office file and its document properties, read and written through NPOI.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using POIXMLProperties = NPOI.POIXMLProperties;
using NPOI.HPSF;
using NPOI.OpenXml4Net.OPC;
using NPOI.OpenXml4Net.OPC.Internal;
using NPOI.OpenXmlFormats;
using NPOI.POIFS.FileSystem;

namespace Aspose
{
    /// <summary>
    /// The types a property value is kept in. The order matches the PropertyType enums of the
    /// Words and Cells namespaces, so a kind converts to them by its number.
    /// </summary>
    internal enum ValueKind
    {
        Boolean,
        DateTime,
        Double,
        Number,
        String,
    }

    /// <summary>
    /// One Office file, read whole into memory when it is opened: an OPC package for the XML
    /// formats or an OLE2 compound file for the legacy binary ones. Built-in properties are named
    /// as in the one table of the stand-in; a name the format has no field for is kept among the
    /// custom properties under that same name.
    /// </summary>
    internal sealed class OfficeFile : IDisposable
    {
        #region Built-in property table

        static readonly Dictionary<string, ValueKind> s_BuiltIns = new Dictionary<string, ValueKind>(StringComparer.OrdinalIgnoreCase)
        {
            { "Title", ValueKind.String },
            { "Subject", ValueKind.String },
            { "Author", ValueKind.String },
            { "Keywords", ValueKind.String },
            { "Comments", ValueKind.String },
            { "Category", ValueKind.String },
            { "ContentStatus", ValueKind.String },
            { "ContentType", ValueKind.String },
            { "Language", ValueKind.String },
            { "LastSavedBy", ValueKind.String },
            { "RevisionNumber", ValueKind.Number },
            { "CreatedTime", ValueKind.DateTime },
            { "LastSavedTime", ValueKind.DateTime },
            { "LastPrinted", ValueKind.DateTime },
            { "Template", ValueKind.String },
            { "NameOfApplication", ValueKind.String },
            { "AppVersion", ValueKind.String },
            { "Company", ValueKind.String },
            { "Manager", ValueKind.String },
            { "HyperlinkBase", ValueKind.String },
            { "PresentationFormat", ValueKind.String },
            { "AlternateNames", ValueKind.String },
            { "BuildNumberCreated", ValueKind.String },
            { "BuildNumberEdited", ValueKind.String },
            { "TimeEdited", ValueKind.DateTime },
        };

        // Returned by the field readers for a name the format has no field for.
        static readonly object s_NoField = new object();

        static readonly DateTime s_FileTimeZero = DateTime.FromFileTimeUtc(0);

        const string m_szCustomFormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";

        #endregion

        OPCPackage m_Package;
        POIXMLProperties m_XmlProps;
        HPSFPropertiesOnlyDocument m_OleDoc;

        /// <summary>
        /// The container is told by content: a ZIP is an OPC package, an OLE2 signature a compound
        /// file; anything else throws.
        /// </summary>
        internal OfficeFile(string szPath)
        {
            byte[] data = File.ReadAllBytes(szPath);
            if (data.Length >= 4 && data[0] == 0x50 && data[1] == 0x4B && data[2] == 0x03 && data[3] == 0x04)
            {
                m_Package = OPCPackage.Open(new MemoryStream(data));
                m_XmlProps = new POIXMLProperties(m_Package);
            }
            else if (data.Length >= 8 && BitConverter.ToUInt64(data, 0) == 0xE11AB1A1E011CFD0)
            {
                m_OleDoc = new HPSFPropertiesOnlyDocument(new POIFSFileSystem(new MemoryStream(data)));
                if (m_OleDoc.SummaryInformation == null || m_OleDoc.DocumentSummaryInformation == null)
                {
                    m_OleDoc.CreateInformationProperties();
                }
            }
            else
            {
                throw new InvalidDataException("The file '" + szPath + "' is neither an Office Open XML package nor an OLE2 compound file.");
            }
        }

        #region Parts and links

        internal static readonly XNamespace s_nsA = "http://schemas.openxmlformats.org/drawingml/2006/main";
        internal static readonly XNamespace s_nsR = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        static readonly XNamespace s_nsMc = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        /// <summary>
        /// The part the package's officeDocument relationship names (the main document, workbook
        /// or presentation), or null for a legacy binary file, whose drawing records the stand-in
        /// does not read.
        /// </summary>
        internal PackagePart GetMainPart()
        {
            if (m_Package == null)
            {
                return null;
            }
            PackageRelationshipCollection rels = m_Package.GetRelationshipsByType(s_nsR.NamespaceName + "/officeDocument");
            return rels.Size > 0 ? m_Package.GetPart(rels.GetRelationship(0)) : null;
        }

        internal static XDocument LoadXml(PackagePart part)
        {
            using (Stream stream = part.GetInputStream())
            {
                return XDocument.Load(stream);
            }
        }

        internal static PackagePart GetRelatedPart(PackagePart source, string szRelId)
        {
            return source.GetRelatedPart(source.GetRelationship(szRelId));
        }

        /// <summary>
        /// The target, as written, of a relationship with TargetMode="External"; null when there is
        /// no such relationship.
        /// </summary>
        internal static string GetExternalTarget(PackagePart source, string szRelId)
        {
            PackageRelationship rel = szRelId != null ? source.GetRelationship(szRelId) : null;
            return rel != null && rel.TargetMode == TargetMode.External ? rel.TargetUri.OriginalString : null;
        }

        /// <summary>
        /// The external target of a picture's a:blip r:link, null for an embedded picture.
        /// </summary>
        internal static string GetPictureLink(PackagePart part, XElement picture)
        {
            XElement blip = GetElements(picture, s_nsA + "blip").FirstOrDefault();
            return blip != null ? GetExternalTarget(part, (string)blip.Attribute(s_nsR + "link")) : null;
        }

        /// <summary>
        /// The elements of that name in the part, leaving out the copies that a consumer reads only
        /// in place of the markup it does not know (mc:Fallback).
        /// </summary>
        internal static IEnumerable<XElement> GetElements(XContainer container, XName name)
        {
            return container.Descendants(name).Where(element => !element.Ancestors(s_nsMc + "Fallback").Any());
        }

        #endregion

        #region Built-in properties

        /// <summary>
        /// The table's own spelling of a built-in name, or null for a name not in the table.
        /// </summary>
        internal static string FindBuiltIn(string szName)
        {
            return s_BuiltIns.Keys.FirstOrDefault(szKey => string.Equals(szKey, szName, StringComparison.OrdinalIgnoreCase));
        }

        internal static ValueKind BuiltInKind(string szName)
        {
            return s_BuiltIns[szName];
        }

        /// <summary>
        /// An unset string reads as "", an unset date as DateTime.MinValue, an unset revision as 0.
        /// A legacy file's zero FILETIME (1 January 1601) is an unset date too.
        /// </summary>
        internal object GetBuiltIn(string szName)
        {
            object value = m_Package != null ? ReadXmlField(szName) : ReadOleField(szName);
            if (value == s_NoField)
            {
                value = GetCustom(szName);
            }
            switch (s_BuiltIns[szName])
            {
                case ValueKind.Number:
                    int iVal;
                    int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out iVal);
                    return iVal;
                case ValueKind.DateTime:
                    return value is DateTime && ToUtc((DateTime)value) != s_FileTimeZero ? ToUtc((DateTime)value) : DateTime.MinValue;
                default:
                    return Convert.ToString(value);
            }
        }

        internal void SetBuiltIn(string szName, object value)
        {
            object typed = ConvertTo(value, s_BuiltIns[szName]);
            bool fWritten = m_Package != null ? WriteXmlField(szName, typed) : WriteOleField(szName, typed);
            if (!fWritten)
            {
                SetCustom(szName, typed);
            }
        }

        object ReadXmlField(string szName)
        {
            PackagePropertiesPart core = m_XmlProps.CoreProperties.GetUnderlyingProperties();
            CT_ExtendedProperties app = m_XmlProps.ExtendedProperties.GetUnderlyingProperties();
            switch (szName)
            {
                case "Title": return core.GetTitleProperty();
                case "Subject": return core.GetSubjectProperty();
                case "Author": return core.GetCreatorProperty();
                case "Keywords": return core.GetKeywordsProperty();
                case "Comments": return core.GetDescriptionProperty();
                case "Category": return core.GetCategoryProperty();
                case "ContentStatus": return core.GetContentStatusProperty();
                case "ContentType": return core.GetContentTypeProperty();
                case "Language": return core.GetLanguageProperty();
                case "LastSavedBy": return core.GetLastModifiedByProperty();
                case "RevisionNumber": return core.GetRevisionProperty();
                case "CreatedTime": return core.GetCreatedProperty();
                case "LastSavedTime": return core.GetModifiedProperty();
                case "LastPrinted": return core.GetLastPrintedProperty();
                case "Template": return app.Template;
                case "NameOfApplication": return app.Application;
                case "AppVersion": return app.AppVersion;
                case "Company": return app.Company;
                case "Manager": return app.Manager;
                case "HyperlinkBase": return app.HyperlinkBase;
                case "PresentationFormat": return app.PresentationFormat;
                default: return s_NoField;
            }
        }

        bool WriteXmlField(string szName, object value)
        {
            PackagePropertiesPart core = m_XmlProps.CoreProperties.GetUnderlyingProperties();
            CT_ExtendedProperties app = m_XmlProps.ExtendedProperties.GetUnderlyingProperties();
            string szVal = value as string;
            switch (szName)
            {
                case "Title": core.SetTitleProperty(szVal); break;
                case "Subject": core.SetSubjectProperty(szVal); break;
                case "Author": core.SetCreatorProperty(szVal); break;
                case "Keywords": core.SetKeywordsProperty(szVal); break;
                case "Comments": core.SetDescriptionProperty(szVal); break;
                case "Category": core.SetCategoryProperty(szVal); break;
                case "ContentStatus": core.SetContentStatusProperty(szVal); break;
                case "ContentType": core.SetContentTypeProperty(szVal); break;
                case "Language": core.SetLanguageProperty(szVal); break;
                case "LastSavedBy": core.SetLastModifiedByProperty(szVal); break;
                case "RevisionNumber": core.SetRevisionProperty(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
                case "CreatedTime": core.SetCreatedProperty((DateTime?)value); break;
                case "LastSavedTime": core.SetModifiedProperty((DateTime?)value); break;
                case "LastPrinted": core.SetLastPrintedProperty((DateTime?)value); break;
                case "Template": app.Template = szVal; break;
                case "NameOfApplication": app.Application = szVal; break;
                case "AppVersion": app.AppVersion = szVal; break;
                case "Company": app.Company = szVal; break;
                case "Manager": app.Manager = szVal; break;
                case "HyperlinkBase": app.HyperlinkBase = szVal; break;
                case "PresentationFormat": app.PresentationFormat = szVal; break;
                default: return false;
            }
            return true;
        }

        object ReadOleField(string szName)
        {
            SummaryInformation si = m_OleDoc.SummaryInformation;
            DocumentSummaryInformation dsi = m_OleDoc.DocumentSummaryInformation;
            switch (szName)
            {
                case "Title": return si.Title;
                case "Subject": return si.Subject;
                case "Author": return si.Author;
                case "Keywords": return si.Keywords;
                case "Comments": return si.Comments;
                case "Category": return dsi.Category;
                case "ContentStatus": return dsi.ContentStatus;
                case "ContentType": return dsi.ContentType;
                case "Language": return dsi.Language;
                case "LastSavedBy": return si.LastAuthor;
                case "RevisionNumber": return si.RevNumber;
                case "CreatedTime": return si.CreateDateTime;
                case "LastSavedTime": return si.LastSaveDateTime;
                case "LastPrinted": return si.LastPrinted;
                case "Template": return si.Template;
                case "NameOfApplication": return si.ApplicationName;
                case "AppVersion": return dsi.DocumentVersion;
                case "Company": return dsi.Company;
                case "Manager": return dsi.Manager;
                case "PresentationFormat": return dsi.PresentationFormat;
                default: return s_NoField;
            }
        }

        bool WriteOleField(string szName, object value)
        {
            SummaryInformation si = m_OleDoc.SummaryInformation;
            DocumentSummaryInformation dsi = m_OleDoc.DocumentSummaryInformation;
            string szVal = value as string;
            switch (szName)
            {
                case "Title": si.Title = szVal; break;
                case "Subject": si.Subject = szVal; break;
                case "Author": si.Author = szVal; break;
                case "Keywords": si.Keywords = szVal; break;
                case "Comments": si.Comments = szVal; break;
                case "Category": dsi.Category = szVal; break;
                case "ContentStatus": dsi.ContentStatus = szVal; break;
                case "ContentType": dsi.ContentType = szVal; break;
                case "Language": dsi.Language = szVal; break;
                case "LastSavedBy": si.LastAuthor = szVal; break;
                case "RevisionNumber": si.RevNumber = Convert.ToString(value, CultureInfo.InvariantCulture); break;
                case "CreatedTime": si.CreateDateTime = (DateTime?)value; break;
                case "LastSavedTime": si.LastSaveDateTime = (DateTime?)value; break;
                case "LastPrinted": si.LastPrinted = (DateTime?)value; break;
                case "Template": si.Template = szVal; break;
                case "NameOfApplication": si.ApplicationName = szVal; break;
                case "AppVersion": dsi.DocumentVersion = szVal; break;
                case "Company": dsi.Company = szVal; break;
                case "Manager": dsi.Manager = szVal; break;
                case "PresentationFormat": dsi.PresentationFormat = szVal; break;
                default: return false;
            }
            return true;
        }

        #endregion

        #region Custom properties

        /// <summary>
        /// The value in its stored type (string, int, double, bool or DateTime), or null when the
        /// file holds no such custom property. Names are matched ignoring case.
        /// </summary>
        internal object GetCustom(string szName)
        {
            if (m_Package != null)
            {
                CT_Property prop = FindXmlCustom(szName);
                if (prop == null)
                {
                    return null;
                }
                switch (prop.ItemElementName)
                {
                    case ItemChoiceType.lpwstr:
                    case ItemChoiceType.lpstr:
                        return Convert.ToString(prop.Item, CultureInfo.InvariantCulture);
                    case ItemChoiceType.i4:
                        return Convert.ToInt32(prop.Item, CultureInfo.InvariantCulture);
                    case ItemChoiceType.r8:
                        return Convert.ToDouble(prop.Item, CultureInfo.InvariantCulture);
                    case ItemChoiceType.@bool:
                        return Convert.ToBoolean(prop.Item, CultureInfo.InvariantCulture);
                    case ItemChoiceType.filetime:
                        return ToUtc(Convert.ToDateTime(prop.Item, CultureInfo.InvariantCulture));
                    default:
                        return null;
                }
            }
            CustomProperties custProps = m_OleDoc.DocumentSummaryInformation.CustomProperties;
            string szKey = FindOleCustom(custProps, szName);
            object value = szKey != null ? custProps[szKey] : null;
            if (value is DateTime)
            {
                return ToUtc((DateTime)value);
            }
            return (value is string || value is int || value is double || value is bool) ? value : null;
        }

        /// <summary>
        /// Stores the value in its own type, adding the property when the file has none of that
        /// name.
        /// </summary>
        internal void SetCustom(string szName, object value)
        {
            ValueKind eKind = KindOf(value);
            if (eKind == ValueKind.DateTime)
            {
                value = ToUtc((DateTime)value);
            }
            if (m_Package != null)
            {
                CT_Property prop = FindXmlCustom(szName) ?? AddXmlCustom(szName);
                switch (eKind)
                {
                    case ValueKind.Boolean: prop.ItemElementName = ItemChoiceType.@bool; break;
                    case ValueKind.DateTime: prop.ItemElementName = ItemChoiceType.filetime; break;
                    case ValueKind.Double: prop.ItemElementName = ItemChoiceType.r8; break;
                    case ValueKind.Number: prop.ItemElementName = ItemChoiceType.i4; break;
                    default: prop.ItemElementName = ItemChoiceType.lpwstr; break;
                }
                prop.Item = value;
                return;
            }
            DocumentSummaryInformation dsi = m_OleDoc.DocumentSummaryInformation;
            CustomProperties custProps = dsi.CustomProperties ?? new CustomProperties();
            string szKey = FindOleCustom(custProps, szName) ?? szName;
            switch (eKind)
            {
                case ValueKind.Boolean: custProps.Put(szKey, (bool)value); break;
                case ValueKind.DateTime: custProps.Put(szKey, (DateTime)value); break;
                case ValueKind.Double: custProps.Put(szKey, (double)value); break;
                case ValueKind.Number: custProps.Put(szKey, (int)value); break;
                default: custProps.Put(szKey, (string)value); break;
            }
            dsi.CustomProperties = custProps;
        }

        /// <summary>
        /// The names of all custom properties that hold a value of one of the five types.
        /// </summary>
        internal List<string> GetCustomNames()
        {
            IEnumerable<string> names;
            if (m_Package != null)
            {
                names = m_XmlProps.CustomProperties.GetUnderlyingProperties().GetPropertyList().Select(prop => prop.name);
            }
            else
            {
                CustomProperties custProps = m_OleDoc.DocumentSummaryInformation.CustomProperties;
                names = custProps != null ? custProps.NameSet().Cast<string>() : Enumerable.Empty<string>();
            }
            return names.Where(szName => GetCustom(szName) != null).ToList();
        }

        CT_Property FindXmlCustom(string szName)
        {
            return m_XmlProps.CustomProperties.GetUnderlyingProperties().GetPropertyList()
                .FirstOrDefault(prop => string.Equals(prop.name, szName, StringComparison.OrdinalIgnoreCase));
        }

        CT_Property AddXmlCustom(string szName)
        {
            CT_CustomProperties custProps = m_XmlProps.CustomProperties.GetUnderlyingProperties();
            // Property ids start at 2; 0 and 1 are reserved.
            int iPid = custProps.GetPropertyList().Select(prop => prop.pid).DefaultIfEmpty(1).Max() + 1;
            CT_Property newProp = custProps.AddNewProperty();
            newProp.fmtid = m_szCustomFormatId;
            newProp.pid = iPid;
            newProp.name = szName;
            return newProp;
        }

        static string FindOleCustom(CustomProperties custProps, string szName)
        {
            if (custProps == null)
            {
                return null;
            }
            return custProps.NameSet().Cast<string>().FirstOrDefault(szKey => string.Equals(szKey, szName, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Value types

        internal static ValueKind KindOf(object value)
        {
            if (value is bool) return ValueKind.Boolean;
            if (value is DateTime) return ValueKind.DateTime;
            if (value is double) return ValueKind.Double;
            if (value is int) return ValueKind.Number;
            return ValueKind.String;
        }

        internal static object ConvertTo(object value, ValueKind eKind)
        {
            switch (eKind)
            {
                case ValueKind.Boolean: return Convert.ToBoolean(value);
                case ValueKind.DateTime: return ToUtc(Convert.ToDateTime(value));
                case ValueKind.Double: return Convert.ToDouble(value);
                case ValueKind.Number: return Convert.ToInt32(value);
                default: return Convert.ToString(value);
            }
        }

        /// <summary>
        /// Dates are kept in UTC. A date of unspecified kind is taken as UTC already.
        /// </summary>
        static DateTime ToUtc(DateTime dt)
        {
            return dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : DateTime.SpecifyKind(dt, DateTimeKind.Utc);
        }

        #endregion

        /// <summary>
        /// Writes the document back in the container it was loaded from.
        /// </summary>
        internal void Save(string szPath)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                if (m_Package != null)
                {
                    m_XmlProps.Commit();
                    m_Package.Save(stream);
                }
                else
                {
                    m_OleDoc.Write(stream);
                }
                File.WriteAllBytes(szPath, stream.ToArray());
            }
        }

        public void Dispose()
        {
            if (m_Package != null)
            {
                m_Package.Revert();
                m_Package = null;
            }
            if (m_OleDoc != null)
            {
                m_OleDoc.Close();
                m_OleDoc = null;
            }
        }
    }
}

namespace Aspose
{
    /// <summary>
    /// The License of each of the four namespaces. It always refuses: no file, setting or call
    /// makes it accept.
    /// </summary>
    public class RefusingLicense
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("The licence '" + licenseName + "' was not accepted: this stand-in accepts no licence.");
        }
    }

    /// <summary>
    /// The DocumentProperty of the Words and Cells namespaces: one built-in or custom property of
    /// an open file, typed by that namespace's PropertyType. Setting Value writes into the file.
    /// </summary>
    public abstract class DocumentPropertyBase<TPropertyType> where TPropertyType : struct, Enum
    {
        readonly OfficeFile m_File;
        readonly string m_szName;
        readonly bool m_fCustom;

        internal DocumentPropertyBase(OfficeFile file, string szName, bool fCustom)
        {
            m_File = file;
            m_szName = szName;
            m_fCustom = fCustom;
        }

        public TPropertyType Type
        {
            get
            {
                ValueKind eKind = m_fCustom ? OfficeFile.KindOf(Value) : OfficeFile.BuiltInKind(m_szName);
                return (TPropertyType)Enum.ToObject(typeof(TPropertyType), (int)eKind);
            }
        }

        public object Value
        {
            get { return m_fCustom ? m_File.GetCustom(m_szName) : m_File.GetBuiltIn(m_szName); }
            set
            {
                if (m_fCustom)
                {
                    m_File.SetCustom(m_szName, value);
                }
                else
                {
                    m_File.SetBuiltIn(m_szName, value);
                }
            }
        }
    }
}
