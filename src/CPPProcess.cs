/*
 * Wraps one PowerPoint presentation, opened through Aspose.Slides, behind the IDocAccess contract.
 * It opens a file, reads or writes a caller-supplied list of built-in and custom document
 * properties, collects linked OLE and picture paths, and saves back to the opened path.
 * OpenDocument must come first; the property and reference methods return Res_NotOpened while
 * m_PPDoc is null. Built-in properties are chosen from a fixed list of names matched ignoring
 * case, and custom ones are typed by their stored runtime type through PropTypeToInternal.
 * WriteProperties raises m_fIsDirty only on real changes, and SaveDocument writes only while it is
 * set, choosing the output format from the file extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Aspose.Slides;
using Aspose.Slides.Export;

namespace EvbeRia
{
    /// <summary>
    /// Holds at most one open presentation. OpenDocument closes the current one first, and the
    /// licence object lives until Dispose.
    /// </summary>
    class CPPProcess : IDocAccess, IDisposable
    {
        /// <summary>
        /// Null when nothing is open; every property and reference method checks it first.
        /// </summary>
        private Aspose.Slides.Presentation m_PPDoc; // Opened PP document
        /// <summary>
        /// Created on the first OpenDocument call and reused for later documents on this instance.
        /// </summary>
        private Aspose.Slides.License m_PPLic; // PP document access licence
        /// <summary>
        /// Serves both as the save target and as the source of the extension that selects the save
        /// format.
        /// </summary>
        private string m_szOpenedDocument; // The document full name
        /// <summary>
        /// Raised by WriteProperties on a real change and cleared by a successful save or by
        /// CloseDocument.
        /// </summary>
        private bool m_fIsDirty; // Internal flag of dirty uplate
        /// <summary>
        /// Only a failed open or save sets this. Property failures go to IProperty.IsValid instead.
        /// </summary>
        private string m_szErrorDesc; // Last faile description

        /// <summary>
        /// Classifies a custom property value by its runtime type code, and only bool, DateTime,
        /// double, int and string are supported. A value stored as long (Int64) or float (Single),
        /// for example, gives Type_Unknown, so it can be neither read nor written through this
        /// class.
        /// </summary>
        private PropertyTypes PropTypeToInternal(Type propType )
        {
            PropertyTypes retVal = PropertyTypes.Type_Unknown;
            switch (Type.GetTypeCode(propType))
            {
                case TypeCode.Boolean:
                    retVal = PropertyTypes.Type_Bool;
                    break;
                case TypeCode.DateTime:
                    retVal = PropertyTypes.Type_Date;
                    break;
                case TypeCode.Double:
                    retVal = PropertyTypes.Type_Double;
                    break;
                case TypeCode.Int32:
                    retVal = PropertyTypes.Type_Int;
                    break;
                case TypeCode.String:
                    retVal = PropertyTypes.Type_String;
                    break;
            }
            return retVal;
        }

        public AsposeEngineType GetEngineType()
        {
            return AsposeEngineType.AsposePPDoc;
        }

        /// <summary>
        /// Closing first discards any previous presentation with its unsaved changes and clears the
        /// dirty flag.
        /// </summary>
        public OfficeResCode OpenDocument(string szPath)
        {
            OfficeResCode retVal = OfficeResCode.Res_OK;
            // Reset all params
            CloseDocument();

            // Remember the opened document
            m_szOpenedDocument = szPath;

            try
            {
                if (m_PPLic == null)
                {
                    m_PPLic = new Aspose.Slides.License();
                    m_PPLic.SetLicense(LorviRiaEngine.m_Lic);
                }

                // Load PP document from file
                m_PPDoc = new Aspose.Slides.Presentation(m_szOpenedDocument);
            }
            catch (Exception ex)
            {
                // cannot open file - failed
                CloseDocument();
                // This is written after CloseDocument, which would otherwise clear it. The stored
                // path is reset too, so the instance ends up as if nothing were opened.
                m_szErrorDesc = ex.Message;
                retVal = OfficeResCode.Res_CannotOpen;
            }
            return retVal;
        }
        /// <summary>
        /// With no pending change this returns Res_OK and writes nothing, even if no presentation
        /// is open.
        /// </summary>
        public OfficeResCode SaveDocument()
        {
            OfficeResCode retVal = OfficeResCode.Res_OK;
            if (m_fIsDirty)
            {
                if (m_PPDoc == null)
                {
                    retVal = OfficeResCode.Res_NotOpened;
                }
                else
                {
                    try
                    {
                        // The format follows the opened path's extension, compared ignoring case.
                        // ".ppt" gives Ppt, ".pptm" gives Pptm, and anything else, including
                        // ".pptx" or no extension, gives Pptx; for example, Deck.PPT is saved as
                        // Ppt.
                        SaveFormat eFileType = SaveFormat.Pptx;
                        string szExt = Path.GetExtension(m_szOpenedDocument);
                        if(string.Compare(szExt, @".ppt", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            eFileType = SaveFormat.Ppt;
                        }
                        else if(string.Compare(szExt, @".pptm", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            eFileType = SaveFormat.Pptm;
                        }
                        m_PPDoc.Save(m_szOpenedDocument, eFileType);
                        // The flag is cleared only after a successful save, so a failed save
                        // leaves the changes pending for another attempt.
                        m_fIsDirty = false; // Reset the flag
                    }
                    catch (Exception ex)
                    {
                        m_szErrorDesc = ex.Message;
                        retVal = OfficeResCode.Res_CannotSave;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fills each requested property in place, with IsValid starting false for every entry.
        /// Once a presentation is open the method returns Res_OK, and the outcome for each property
        /// lives in its IsValid.
        /// </summary>
        public OfficeResCode ReadProperties(IProperties propList)
        {
            if (m_PPDoc == null)
                return OfficeResCode.Res_NotOpened;

            // Access to custom and builtin properties
            List<IProperty> propsList = propList.GetProperties();
            Aspose.Slides.IDocumentProperties pList = m_PPDoc.DocumentProperties;

            foreach(IProperty iProp in propsList)
            {
                string szName = iProp.Name;

                iProp.IsValid = false;
                try
                {
                    if( iProp.IsCustom )
                    {
                        // Only existing custom properties are read. An absent name, a null value
                        // or an unsupported type leaves IsValid false and PropertyValue untouched.
                        if( pList.ContainsCustomProperty(szName))
                        {
                            object pObj = pList[szName];
                            if( pObj != null)
                            {
                                Type propType = pObj.GetType();
                                // Type comes from the stored value's runtime type, so a custom
                                // property holding an int reads as Type_Int whatever the caller
                                // expected.
                                PropertyTypes ourType = PropTypeToInternal(propType);
                                if( ourType != PropertyTypes.Type_Unknown) // Here we got supported data types
                                {
                                    iProp.PropertyValue = pObj;
                                    iProp.Type = ourType;
                                    iProp.IsValid = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Validity is assumed up front and cleared in the final else, so each
                        // matched branch below only sets the value and type.
                        iProp.IsValid = true;
                        // Names are matched ignoring case, so "author" and "AUTHOR" both select
                        // Author.
                        if( string.Compare(szName, @"Author", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.Author;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"Category", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.Category;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"Comments", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.Comments;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"Company", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.Company;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"ContentStatus", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.ContentStatus;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"ContentType", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.ContentType;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"CreatedTime", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.CreatedTime;
                            iProp.Type = PropertyTypes.Type_Date;
                        }
                        else if (string.Compare(szName, @"HyperlinkBase", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.HyperlinkBase;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"Keywords", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.Keywords;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"LastPrinted", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.LastPrinted;
                            iProp.Type = PropertyTypes.Type_Date;
                        }
                        else if (string.Compare(szName, @"LastSavedBy", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.LastSavedBy;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"LastSavedTime", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.LastSavedTime;
                            iProp.Type = PropertyTypes.Type_Date;
                        }
                        else if (string.Compare(szName, @"Manager", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.Manager;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"NameOfApplication", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.NameOfApplication;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"RevisionNumber", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // RevisionNumber is the only built-in reported as Type_Int.
                            iProp.PropertyValue = pList.RevisionNumber;
                            iProp.Type = PropertyTypes.Type_Int;
                        }
                        else if (string.Compare(szName, @"Subject", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.Subject;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"Title", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.Title;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"PresentationFormat", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.PresentationFormat;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"Template", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The requested name Template maps to the ApplicationTemplate member.
                            iProp.PropertyValue = pList.ApplicationTemplate;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else if (string.Compare(szName, @"AppVersion", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // AppVersion and LastSavedTime are readable here but have no branch in
                            // WriteProperties.
                            iProp.PropertyValue = pList.AppVersion;
                            iProp.Type = PropertyTypes.Type_String;
                        }
                        else
                        {
                            iProp.IsValid = false;
                        }
                    }
                }
                catch
                {
                    // Any exception from the property model clears IsValid, even for a built-in
                    // already marked valid above.
                    iProp.IsValid = false;
                }
            }
            return OfficeResCode.Res_OK;
        }

        /// <summary>
        /// Considers only entries with IsValid set and writes each value only when it differs from
        /// the document's, raising m_fIsDirty on any change. IsValid is cleared for unknown or
        /// missing names, unsupported custom types, and any exception from lookup or conversion.
        /// Once a presentation is open the method returns Res_OK.
        /// </summary>
        public OfficeResCode WriteProperties(IProperties propList)
        {
            if (m_PPDoc == null)
                return OfficeResCode.Res_NotOpened;

            // Access to custom and builtin properties
            List<IProperty> propsList = propList.GetProperties();
            Aspose.Slides.IDocumentProperties pList = m_PPDoc.DocumentProperties;

            foreach (IProperty iProp in propsList)
            {
                // If value was modified - write it
                if( iProp.IsValid )
                {
                    string szName = iProp.Name;

                    try
                    {
                        if (iProp.IsCustom)
                        {
                            // Custom properties are only updated, never created; a name the
                            // presentation lacks is marked invalid.
                            if (pList.ContainsCustomProperty(szName))
                            {
                                object pObj = pList[szName];
                                // Boxed Equals needs the same type: a stored int 3 and an incoming
                                // double 3.0 are unequal, so 3.0 is converted by Convert.ToInt32
                                // and rewritten as 3. A null stored value makes this call throw,
                                // and the catch turns that into IsValid false.
                                if (pObj.Equals(iProp.PropertyValue))
                                    continue;
                                // The new value is converted to the type already stored, not to
                                // iProp.Type, so a property keeps its type across writes. A value
                                // that cannot be converted throws into the catch.
                                Type propType = pObj.GetType();
                                PropertyTypes ourType = PropTypeToInternal(propType);
                                switch( ourType )
                                {
                                    case PropertyTypes.Type_Bool:
                                        {
                                            bool fRes = Convert.ToBoolean(iProp.PropertyValue);
                                            pList.SetCustomPropertyValue(szName, fRes);
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    case PropertyTypes.Type_Date:
                                        {
                                            DateTime dtRes = Convert.ToDateTime(iProp.PropertyValue);
                                            pList.SetCustomPropertyValue(szName, dtRes);
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    case PropertyTypes.Type_Double:
                                        {
                                            double dRes = Convert.ToDouble(iProp.PropertyValue);
                                            pList.SetCustomPropertyValue(szName, dRes);
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    case PropertyTypes.Type_Int:
                                        {
                                            int iRes = Convert.ToInt32(iProp.PropertyValue);
                                            pList.SetCustomPropertyValue(szName, iRes);
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    case PropertyTypes.Type_String:
                                        {
                                            string szRes = Convert.ToString(iProp.PropertyValue);
                                            pList.SetCustomPropertyValue(szName, szRes);
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    // Stored types outside the supported five cannot be written.
                                    default:
                                        iProp.IsValid = false;
                                        break;
                                }
                            }
                            else
                            {
                                iProp.IsValid = false;
                            }
                        }
                        else
                        {
                            // String built-ins are compared ordinally, so a change of letter case
                            // alone, such as "report" to "Report", counts as a change and is
                            // written.
                            if( string.Compare(szName, @"Author", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // Convert.ToString turns a non-string value into its text before
                                // the comparison; an int 7, for example, becomes "7".
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.Author, StringComparison.Ordinal) != 0)
                                {
                                    pList.Author = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"Category", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.Category, StringComparison.Ordinal) != 0)
                                {
                                    pList.Category = szVal;
                                    m_fIsDirty = true;
                                }

                            }
                            else if (string.Compare(szName, @"Comments", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.Comments, StringComparison.Ordinal) != 0)
                                {
                                    pList.Comments = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"Company", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.Company, StringComparison.Ordinal) != 0)
                                {
                                    pList.Company = szVal;
                                    m_fIsDirty = true;
                                }

                            }
                            else if (string.Compare(szName, @"ContentStatus", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.ContentStatus, StringComparison.Ordinal) != 0)
                                {
                                    pList.ContentStatus = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"ContentType", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.ContentType, StringComparison.Ordinal) != 0)
                                {
                                    pList.ContentType = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"CreatedTime", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // DateTime.Equals compares ticks only, so values that differ just
                                // in Kind count as equal and are not rewritten. A value
                                // Convert.ToDateTime cannot handle throws and invalidates the
                                // property.
                                DateTime dtVal = Convert.ToDateTime(iProp.PropertyValue);
                                if (!dtVal.Equals(pList.CreatedTime))
                                {
                                    pList.CreatedTime = dtVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"HyperlinkBase", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.HyperlinkBase, StringComparison.Ordinal) != 0)
                                {
                                    pList.HyperlinkBase = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"Keywords", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.Keywords, StringComparison.Ordinal) != 0)
                                {
                                    pList.Keywords = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"LastPrinted", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                DateTime dtVal = Convert.ToDateTime(iProp.PropertyValue);
                                if (!dtVal.Equals(pList.LastPrinted))
                                {
                                    pList.LastPrinted = dtVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"LastSavedBy", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.LastSavedBy, StringComparison.Ordinal) != 0)
                                {
                                    pList.LastSavedBy = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"Manager", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.Manager, StringComparison.Ordinal) != 0)
                                {
                                    pList.Manager = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"NameOfApplication", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.NameOfApplication, StringComparison.Ordinal) != 0)
                                {
                                    pList.NameOfApplication = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"RevisionNumber", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // Convert.ToInt32 rounds a fractional value half to even, so 4.5
                                // becomes 4 before the comparison with the stored revision.
                                int iVal = Convert.ToInt32(iProp.PropertyValue);
                                if( iVal != pList.RevisionNumber)
                                {
                                    pList.RevisionNumber = iVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"Subject", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.Subject, StringComparison.Ordinal) != 0)
                                {
                                    pList.Subject = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"Title", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.Title, StringComparison.Ordinal) != 0)
                                {
                                    pList.Title = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"PresentationFormat", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.PresentationFormat, StringComparison.Ordinal) != 0)
                                {
                                    pList.PresentationFormat = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else if (string.Compare(szName, @"Template", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // As in ReadProperties, Template maps to the ApplicationTemplate
                                // member.
                                string szVal = Convert.ToString(iProp.PropertyValue);
                                if (string.Compare(szVal, pList.ApplicationTemplate, StringComparison.Ordinal) != 0)
                                {
                                    pList.ApplicationTemplate = szVal;
                                    m_fIsDirty = true;
                                }
                            }
                            else
                            {
                                // Any other built-in name is reported invalid, including ones
                                // ReadProperties accepts, such as LastSavedTime and AppVersion.
                                iProp.IsValid = false;
                            }
                        }
                    }
                    catch
                    {
                        // A failed conversion or library call invalidates just this property, and
                        // the loop goes on with the next one.
                        iProp.IsValid = false;
                    }
                }
            }
            return OfficeResCode.Res_OK;
        }

        public string GetErrorDesc()
        {
            return m_szErrorDesc;
        }

        /// <summary>
        /// Walks the shapes of every slide in m_PPDoc.Slides and collects the link paths of linked
        /// OLE frames and pictures, in slide and shape order, keeping duplicates. There is no catch
        /// here, so an exception from the slide model reaches the caller and m_szErrorDesc is not
        /// updated.
        /// </summary>
        public List<string> GetReferences(out OfficeResCode eRes)
        {
            // Here we are seeking for external references in the document
            eRes = OfficeResCode.Res_OK;
            List<string> pRefsList = new List<string>(); // List of references
            if(m_PPDoc != null)
            {
                foreach (Aspose.Slides.ISlide pSlide in m_PPDoc.Slides)
                {
                    foreach (Aspose.Slides.IShape pShape in pSlide.Shapes)
                    {
                        // A shape is tried as an OLE frame first, and only shapes that are not OLE
                        // frames are tried as picture frames.
                        Aspose.Slides.IOleObjectFrame pFrame = pShape as Aspose.Slides.IOleObjectFrame;
                        if(pFrame != null)
                        {
                            // Checking OLE links
                            if (pFrame.IsObjectLink)
                            {
                                // Has link
                                string szRef = pFrame.LinkPathLong;
                                // Only non-empty paths are kept.
                                if (!string.IsNullOrEmpty(szRef))
                                {
                                    pRefsList.Add(szRef);
                                }
                            }
                        }
                        else
                        {
                            // Checking linked pictures
                            Aspose.Slides.IPictureFrame pPicFrame = pShape as Aspose.Slides.IPictureFrame;
                            if (pPicFrame != null )
                            {
                                // The frame, its fill format and its picture are each checked for
                                // null, and a null at any step ends the check for this shape.
                                Aspose.Slides.IPictureFillFormat fFill = pPicFrame.PictureFormat;
                                if(fFill != null)
                                {
                                    Aspose.Slides.ISlidesPicture pPic = fFill.Picture;
                                    if(pPic != null)
                                    {
                                        // Finally here the linked picture
                                        string szRef = pPic.LinkPathLong;
                                        // Pictures have no link flag checked; a non-empty
                                        // LinkPathLong alone is enough to collect one.
                                        if (!string.IsNullOrEmpty(szRef))
                                        {
                                            pRefsList.Add(szRef);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                eRes = OfficeResCode.Res_NotOpened;
            }
            return pRefsList;
        }

        /// <summary>
        /// This also works with nothing open, then only resetting the path, error text and dirty
        /// flag. Pending changes are discarded rather than saved.
        /// </summary>
        public void CloseDocument()
        {
            // Free created objects

            if (m_PPDoc != null)
            {
                m_PPDoc.Dispose();
                m_PPDoc = null;
            }
            m_szOpenedDocument = null;
            m_szErrorDesc = null;
            m_fIsDirty = false;
        }

        public bool GetIsDirty()
        {
            return m_fIsDirty;
        }

        public void Dispose()
        {
            CloseDocument();
            // Dropping the licence means a later OpenDocument on this instance builds a new one.
            m_PPLic = null;
        }
    }
}
