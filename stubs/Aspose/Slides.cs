// Stand-in for Aspose.Slides: a presentation's properties over NPOI; it lists no shapes of legacy binary files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NPOI.OpenXml4Net.OPC;

namespace Aspose.Slides
{
    public class License : RefusingLicense
    {
    }

    /// <summary>
    /// A .ppt, .pptx or .pptm file, its container told by content.
    /// </summary>
    public class Presentation : IDisposable
    {
        readonly OfficeFile m_File;

        public Presentation(string file)
        {
            m_File = new OfficeFile(file);
            DocumentProperties = new DocumentProperties(m_File);
        }

        public IDocumentProperties DocumentProperties { get; private set; }

        /// <summary>
        /// The slides in presentation order, each with the top-level shapes of its shape tree that
        /// are pictures (p:pic) or OLE object frames (a p:graphicFrame holding a p:oleObj). A
        /// legacy binary presentation lists none.
        /// </summary>
        public List<ISlide> Slides
        {
            get
            {
                XNamespace nsP = "http://schemas.openxmlformats.org/presentationml/2006/main";
                List<ISlide> slides = new List<ISlide>();
                PackagePart presentationPart = m_File.GetMainPart();
                if (presentationPart == null)
                {
                    return slides;
                }
                foreach (XElement slideId in OfficeFile.GetElements(OfficeFile.LoadXml(presentationPart), nsP + "sldId"))
                {
                    Slide slide = new Slide();
                    PackagePart slidePart = OfficeFile.GetRelatedPart(presentationPart, (string)slideId.Attribute(OfficeFile.s_nsR + "id"));
                    XElement shapeTree = OfficeFile.GetElements(OfficeFile.LoadXml(slidePart), nsP + "spTree").FirstOrDefault();
                    foreach (XElement shape in shapeTree != null ? shapeTree.Elements() : Enumerable.Empty<XElement>())
                    {
                        XElement oleObj = OfficeFile.GetElements(shape, nsP + "oleObj").FirstOrDefault();
                        if (shape.Name == nsP + "pic")
                        {
                            slide.Shapes.Add(new PictureFrame { LinkPathLong = OfficeFile.GetPictureLink(slidePart, shape) ?? string.Empty });
                        }
                        else if (shape.Name == nsP + "graphicFrame" && oleObj != null)
                        {
                            string szTarget = OfficeFile.GetExternalTarget(slidePart, (string)oleObj.Attribute(OfficeFile.s_nsR + "id"));
                            slide.Shapes.Add(new OleObjectFrame { IsObjectLink = oleObj.Element(nsP + "link") != null, LinkPathLong = szTarget ?? string.Empty });
                        }
                    }
                    slides.Add(slide);
                }
                return slides;
            }
        }

        /// <summary>
        /// The document is written back in the container it was loaded from; the callers always
        /// name that same format.
        /// </summary>
        public void Save(string fname, Export.SaveFormat format)
        {
            // The format argument is ignored here, unlike Aspose.Slides, which writes the file in
            // the SaveFormat it is given.
            m_File.Save(fname);
        }

        public void Dispose()
        {
            m_File.Dispose();
        }
    }

    public interface IDocumentProperties
    {
        string Author { get; set; }
        string Category { get; set; }
        string Comments { get; set; }
        string Company { get; set; }
        string ContentStatus { get; set; }
        string ContentType { get; set; }
        DateTime CreatedTime { get; set; }
        string HyperlinkBase { get; set; }
        string Keywords { get; set; }
        DateTime LastPrinted { get; set; }
        string LastSavedBy { get; set; }
        DateTime LastSavedTime { get; }
        string Manager { get; set; }
        string NameOfApplication { get; set; }
        int RevisionNumber { get; set; }
        string Subject { get; set; }
        string Title { get; set; }
        string PresentationFormat { get; set; }
        string ApplicationTemplate { get; set; }
        string AppVersion { get; }

        bool ContainsCustomProperty(string name);
        object this[string propertyName] { get; }
        void SetCustomPropertyValue(string name, bool value);
        void SetCustomPropertyValue(string name, DateTime value);
        void SetCustomPropertyValue(string name, double value);
        void SetCustomPropertyValue(string name, int value);
        void SetCustomPropertyValue(string name, string value);
    }

    internal class DocumentProperties : IDocumentProperties
    {
        readonly OfficeFile m_File;

        internal DocumentProperties(OfficeFile file)
        {
            m_File = file;
        }

        #region Built-in properties

        public string Author { get { return GetString("Author"); } set { m_File.SetBuiltIn("Author", value); } }
        public string Category { get { return GetString("Category"); } set { m_File.SetBuiltIn("Category", value); } }
        public string Comments { get { return GetString("Comments"); } set { m_File.SetBuiltIn("Comments", value); } }
        public string Company { get { return GetString("Company"); } set { m_File.SetBuiltIn("Company", value); } }
        public string ContentStatus { get { return GetString("ContentStatus"); } set { m_File.SetBuiltIn("ContentStatus", value); } }
        public string ContentType { get { return GetString("ContentType"); } set { m_File.SetBuiltIn("ContentType", value); } }
        public DateTime CreatedTime { get { return (DateTime)m_File.GetBuiltIn("CreatedTime"); } set { m_File.SetBuiltIn("CreatedTime", value); } }
        public string HyperlinkBase { get { return GetString("HyperlinkBase"); } set { m_File.SetBuiltIn("HyperlinkBase", value); } }
        public string Keywords { get { return GetString("Keywords"); } set { m_File.SetBuiltIn("Keywords", value); } }
        public DateTime LastPrinted { get { return (DateTime)m_File.GetBuiltIn("LastPrinted"); } set { m_File.SetBuiltIn("LastPrinted", value); } }
        public string LastSavedBy { get { return GetString("LastSavedBy"); } set { m_File.SetBuiltIn("LastSavedBy", value); } }
        public DateTime LastSavedTime { get { return (DateTime)m_File.GetBuiltIn("LastSavedTime"); } }
        public string Manager { get { return GetString("Manager"); } set { m_File.SetBuiltIn("Manager", value); } }
        public string NameOfApplication { get { return GetString("NameOfApplication"); } set { m_File.SetBuiltIn("NameOfApplication", value); } }
        public int RevisionNumber { get { return (int)m_File.GetBuiltIn("RevisionNumber"); } set { m_File.SetBuiltIn("RevisionNumber", value); } }
        public string Subject { get { return GetString("Subject"); } set { m_File.SetBuiltIn("Subject", value); } }
        public string Title { get { return GetString("Title"); } set { m_File.SetBuiltIn("Title", value); } }
        public string PresentationFormat { get { return GetString("PresentationFormat"); } set { m_File.SetBuiltIn("PresentationFormat", value); } }
        public string ApplicationTemplate { get { return GetString("Template"); } set { m_File.SetBuiltIn("Template", value); } }
        public string AppVersion { get { return GetString("AppVersion"); } }

        string GetString(string szName)
        {
            return (string)m_File.GetBuiltIn(szName);
        }

        #endregion

        #region Custom properties

        public bool ContainsCustomProperty(string name)
        {
            return m_File.GetCustom(name) != null;
        }

        public object this[string propertyName]
        {
            get { return m_File.GetCustom(propertyName); }
        }

        public void SetCustomPropertyValue(string name, bool value) { m_File.SetCustom(name, value); }
        public void SetCustomPropertyValue(string name, DateTime value) { m_File.SetCustom(name, value); }
        public void SetCustomPropertyValue(string name, double value) { m_File.SetCustom(name, value); }
        public void SetCustomPropertyValue(string name, int value) { m_File.SetCustom(name, value); }
        public void SetCustomPropertyValue(string name, string value) { m_File.SetCustom(name, value); }

        #endregion
    }

    public interface ISlide
    {
        IEnumerable<IShape> Shapes { get; }
    }

    internal class Slide : ISlide
    {
        internal readonly List<IShape> Shapes = new List<IShape>();

        IEnumerable<IShape> ISlide.Shapes
        {
            get { return Shapes; }
        }
    }

    internal class OleObjectFrame : IOleObjectFrame
    {
        public bool IsObjectLink { get; internal set; }

        public string LinkPathLong { get; internal set; }
    }

    /// <summary>
    /// A picture frame, its fill format and its picture in one: the stand-in keeps only the
    /// picture's link path, "" for an embedded picture.
    /// </summary>
    internal class PictureFrame : IPictureFrame, IPictureFillFormat, ISlidesPicture
    {
        public IPictureFillFormat PictureFormat
        {
            get { return this; }
        }

        public ISlidesPicture Picture
        {
            get { return this; }
        }

        public string LinkPathLong { get; internal set; }
    }

    public interface IShape
    {
    }

    public interface IOleObjectFrame : IShape
    {
        bool IsObjectLink { get; }
        string LinkPathLong { get; }
    }

    public interface IPictureFrame : IShape
    {
        IPictureFillFormat PictureFormat { get; }
    }

    public interface IPictureFillFormat
    {
        ISlidesPicture Picture { get; }
    }

    public interface ISlidesPicture
    {
        string LinkPathLong { get; }
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Ppt,
        Pptx,
        Pptm,
    }
}
