// Stand-in for Aspose.Words: a Word document's properties over NPOI; it lists no shapes of legacy binary files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Aspose.Words.Drawing;
using Aspose.Words.Properties;
using NPOI.OpenXml4Net.OPC;

namespace Aspose.Words
{
    public class License : RefusingLicense
    {
    }

    public enum NodeType
    {
        Shape,
    }

    public class Node
    {
    }

    /// <summary>
    /// A .doc, .docx or .docm file, its container told by content.
    /// </summary>
    public class Document
    {
        readonly OfficeFile m_File;

        public Document(string fileName)
        {
            m_File = new OfficeFile(fileName);
            BuiltInDocumentProperties = new BuiltInDocumentProperties(m_File);
            CustomDocumentProperties = new CustomDocumentProperties(m_File);
        }

        public BuiltInDocumentProperties BuiltInDocumentProperties { get; private set; }

        public CustomDocumentProperties CustomDocumentProperties { get; private set; }

        /// <summary>
        /// One image Shape for each picture of the main document part and its header and footer
        /// parts: each a:blip in a w:drawing and each v:imagedata in a w:pict. Shapes are the only
        /// nodes the stand-in knows, and they are always searched for in the whole document.
        /// </summary>
        public IEnumerable<Node> GetChildNodes(NodeType nodeType, bool isDeep)
        {
            XNamespace nsW = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            XNamespace nsV = "urn:schemas-microsoft-com:vml";
            List<Node> shapes = new List<Node>();
            PackagePart mainPart = m_File.GetMainPart();
            if (mainPart == null)
            {
                return shapes;
            }
            List<PackagePart> parts = new List<PackagePart> { mainPart };
            foreach (string szType in new[] { "/header", "/footer" })
            {
                foreach (PackageRelationship rel in mainPart.GetRelationshipsByType(OfficeFile.s_nsR.NamespaceName + szType))
                {
                    parts.Add(mainPart.GetRelatedPart(rel));
                }
            }
            foreach (PackagePart part in parts)
            {
                XDocument xml = OfficeFile.LoadXml(part);
                IEnumerable<string> relIds = OfficeFile.GetElements(xml, nsW + "drawing").SelectMany(drawing => OfficeFile.GetElements(drawing, OfficeFile.s_nsA + "blip"))
                    .Select(blip => (string)blip.Attribute(OfficeFile.s_nsR + "link"))
                    .Concat(OfficeFile.GetElements(xml, nsW + "pict").SelectMany(pict => OfficeFile.GetElements(pict, nsV + "imagedata"))
                    .Select(imageData => (string)imageData.Attribute(OfficeFile.s_nsR + "id")));
                foreach (string szRelId in relIds)
                {
                    string szTarget = OfficeFile.GetExternalTarget(part, szRelId);
                    shapes.Add(new Shape { IsImage = true, ImageData = new ImageData { IsLink = szTarget != null, SourceFullName = szTarget ?? string.Empty } });
                }
            }
            return shapes;
        }

        /// <summary>
        /// The stand-in keeps no fields, so there is nothing to update.
        /// </summary>
        public void UpdateFields()
        {
        }

        public void Save(string fileName, Saving.SaveOptions saveOptions)
        {
            if (saveOptions.UpdateLastSavedTimeProperty)
            {
                m_File.SetBuiltIn("LastSavedTime", DateTime.UtcNow);
            }
            if (saveOptions.UpdateLastPrintedProperty)
            {
                m_File.SetBuiltIn("LastPrinted", DateTime.UtcNow);
            }
            m_File.Save(fileName);
        }
    }
}

namespace Aspose.Words.Drawing
{
    public class Shape : Node
    {
        public bool IsImage { get; internal set; }

        public ImageData ImageData { get; internal set; }
    }

    public class ImageData
    {
        public bool IsLink { get; internal set; }

        public string SourceFullName { get; internal set; }
    }
}

namespace Aspose.Words.Properties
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
    /// One built-in or custom property; setting Value writes into the document.
    /// </summary>
    public class DocumentProperty : DocumentPropertyBase<PropertyType>
    {
        internal DocumentProperty(OfficeFile file, string szName, bool fCustom)
            : base(file, szName, fCustom)
        {
        }
    }

    public class BuiltInDocumentProperties
    {
        readonly OfficeFile m_File;

        internal BuiltInDocumentProperties(OfficeFile file)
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
    }

    public class CustomDocumentProperties
    {
        readonly OfficeFile m_File;

        internal CustomDocumentProperties(OfficeFile file)
        {
            m_File = file;
        }

        /// <summary>
        /// Null when the document holds no custom property of that name.
        /// </summary>
        public DocumentProperty this[string name]
        {
            get { return m_File.GetCustom(name) != null ? new DocumentProperty(m_File, name, true) : null; }
        }
    }
}

namespace Aspose.Words.Saving
{
    public class SaveOptions
    {
        public static SaveOptions CreateSaveOptions(string fileName)
        {
            return new SaveOptions();
        }

        public bool UpdateFields { get; set; }

        public bool UpdateLastPrintedProperty { get; set; }

        public bool UpdateLastSavedTimeProperty { get; set; }
    }
}
