/*
 * Wraps one Excel workbook, opened through Aspose.Cells, behind the IDocAccess contract. It opens
 * a file, reads or writes a caller-supplied list of document properties, collects the paths of
 * external links, and saves back to the same path. OpenDocument must come first; the property and
 * reference methods return Res_NotOpened while m_ExcelDoc is null. WriteProperties sets m_fIsDirty
 * only when a value actually changes, and SaveDocument writes the file only while that flag is
 * set. Failures to open, save or scan references leave their exception message in m_szErrorDesc,
 * which CloseDocument clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aspose.Cells;
using Aspose.Cells.Properties;

namespace EvbeRia
{
    /// <summary>
    /// Holds at most one open workbook at a time. Opening another closes the current one first, and
    /// only Dispose drops the licence object.
    /// </summary>
    class CExcelProcess : IDocAccess, IDisposable
    {
        private Aspose.Cells.Workbook m_ExcelDoc; // Opened Excel document
        /// <summary>
        /// Created on the first OpenDocument call and reused for every later document on this
        /// instance.
        /// </summary>
        private Aspose.Cells.License m_ExcelLic; // Excel document access licence
        /// <summary>
        /// The path SaveDocument writes to. It is null whenever nothing is open, including after a
        /// failed open.
        /// </summary>
        private string m_szOpenedDocument; // The document full name
        /// <summary>
        /// Cleared by a successful save or by CloseDocument, but not by WriteProperties. A change
        /// from an earlier write therefore stays pending until saved.
        /// </summary>
        private bool m_fIsDirty; // Internal flag of dirty uplate
        /// <summary>
        /// Only failed open, save and reference scans set this. Per-property failures are reported
        /// through IProperty.IsValid instead.
        /// </summary>
        private string m_szErrorDesc; // Last faile description

        /// <summary>
        /// Any property kind not listed below gives Type_Unknown, which ReadProperties treats as
        /// unreadable. Number maps to Type_Int, not Type_Double.
        /// </summary>
        private PropertyTypes ExcelTypeToInternal(PropertyType excelType)
        {
            PropertyTypes retVal = PropertyTypes.Type_Unknown;
            switch(excelType)
            {
                case PropertyType.Boolean:
                    retVal = PropertyTypes.Type_Bool;
                    break;
                case PropertyType.DateTime:
                    retVal = PropertyTypes.Type_Date;
                    break;
                case PropertyType.Double:
                    retVal = PropertyTypes.Type_Double;
                    break;
                case PropertyType.Number:
                    retVal = PropertyTypes.Type_Int;
                    break;
                case PropertyType.String:
                    retVal = PropertyTypes.Type_String;
                    break;
            }
            return retVal;
        }

        public AsposeEngineType GetEngineType()
        {
            return AsposeEngineType.AsposeExcelDoc;
        }

        /// <summary>
        /// Closing first discards the previous workbook and any unsaved changes to it.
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
                m_fIsDirty = false; // Reset dirty mark
                if (m_ExcelLic == null)
                {
                    m_ExcelLic = new License();
                    m_ExcelLic.SetLicense(LorviRiaEngine.m_Lic);
                }
                // Load Excel document from file
                m_ExcelDoc = new Workbook(m_szOpenedDocument);
            }
            catch (Exception ex)
            {
                // cannot open file - failed
                CloseDocument();
                // This is set after CloseDocument because CloseDocument clears m_szErrorDesc. The
                // stored path is also reset, so the instance ends up as if nothing were open.
                m_szErrorDesc = ex.Message;
                retVal = OfficeResCode.Res_CannotOpen;
            }
            return retVal;
        }
        /// <summary>
        /// With no pending change this returns Res_OK without touching any file, even when no
        /// workbook is open. Res_NotOpened is only reported while the dirty flag is set.
        /// </summary>
        public OfficeResCode SaveDocument()
        {
            OfficeResCode retVal = OfficeResCode.Res_OK;
            if (m_fIsDirty)
            {
                if (m_ExcelDoc == null)
                {
                    retVal = OfficeResCode.Res_NotOpened;
                }
                else
                {
                    try
                    {
                        m_ExcelDoc.Save(m_szOpenedDocument);
                        // The flag is cleared only after a successful save, so a failed save
                        // leaves the changes pending for another attempt.
                        m_fIsDirty = false; // Reset the flag
                    }
                    catch(Exception ex)
                    {
                        m_szErrorDesc = ex.Message;
                        retVal = OfficeResCode.Res_CannotSave;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fills each requested property in place. IsValid starts false and is set only once a
        /// value of a supported kind is read. Once a workbook is open the method returns Res_OK,
        /// and the outcome for each property lives in its IsValid.
        /// </summary>
        public OfficeResCode ReadProperties(IProperties propList)
        {
            if (m_ExcelDoc == null)
                return OfficeResCode.Res_NotOpened;

            // Access to custom and builtin properties
            List<IProperty> propsList = propList.GetProperties();
            BuiltInDocumentPropertyCollection pList = m_ExcelDoc.BuiltInDocumentProperties;
            CustomDocumentPropertyCollection pcCustom = m_ExcelDoc.CustomDocumentProperties;

            // Read properties
            foreach(var iProp in propsList)
            {
                string szName = iProp.Name;
                DocumentProperty excProp = null;

                iProp.IsValid = false;
                try
                {
                    if (iProp.IsCustom)
                    {
                        excProp = pcCustom[szName];
                    }
                    else
                    {
                        // CreatedTime and DocumentVersion are read from dedicated members rather
                        // than by name lookup. Names are matched ignoring case.
                        if (string.Compare(szName, @"CreatedTime", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.CreatedTime;
                            iProp.Type = PropertyTypes.Type_Date;
                            iProp.IsValid = true;
                        }
                        else if (string.Compare(szName, @"DocumentVersion", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            iProp.PropertyValue = pList.DocumentVersion;
                            iProp.Type = PropertyTypes.Type_String;
                            iProp.IsValid = true;
                        }
                        else
                        {
                            excProp = pList[szName];
                        }
                    }
                    // A lookup that yields null or throws leaves the property invalid. For an
                    // unmapped kind, Type becomes Type_Unknown while IsValid stays false.
                    if(excProp != null)
                    {
                        iProp.Type = ExcelTypeToInternal(excProp.Type);
                        if( iProp.Type != PropertyTypes.Type_Unknown)
                        {
                            iProp.PropertyValue = excProp.Value;
                            iProp.IsValid = true;
                        }
                    }
                }
                catch
                {

                }
            }
            return OfficeResCode.Res_OK;
        }

        /// <summary>
        /// Only entries with IsValid set are considered, and each is written only if its value
        /// differs from the document's. IsValid is cleared for names that are not found, for
        /// unsupported kinds, and whenever a lookup or conversion throws. Once a workbook is open
        /// the method returns Res_OK.
        /// </summary>
        public OfficeResCode WriteProperties(IProperties propList)
        {
            if (m_ExcelDoc == null)
                return OfficeResCode.Res_NotOpened;

            // Access to custom and builtin properties
            List<IProperty> propsList = propList.GetProperties();
            BuiltInDocumentPropertyCollection pList = m_ExcelDoc.BuiltInDocumentProperties;
            CustomDocumentPropertyCollection pcCustom = m_ExcelDoc.CustomDocumentProperties;

            // Write properties
            foreach (var iProp in propsList)
            {
                if( iProp.IsValid )
                {
                    // If value was modified - write it
                    string szName = iProp.Name;
                    bool fFound = false;
                    DocumentProperty excProp = null;

                    try
                    {
                        {
                            if (iProp.IsCustom)
                            {
                                excProp = pcCustom[szName];
                            }
                            else
                            {
                                if (string.Compare(szName, @"CreatedTime", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    // DateTime.Equals(object) is true only for a boxed DateTime
                                    // with the same ticks. Any other incoming type is converted
                                    // and marks the document dirty.
                                    if (!pList.CreatedTime.Equals(iProp.PropertyValue))
                                    {
                                        pList.CreatedTime = Convert.ToDateTime(iProp.PropertyValue);
                                        m_fIsDirty = true;
                                    }
                                    // Marks the name as handled so that the null excProp below
                                    // does not invalidate it.
                                    fFound = true;
                                }
                                else if (string.Compare(szName, @"DocumentVersion", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    if (!pList.DocumentVersion.Equals(iProp.PropertyValue))
                                    {
                                        pList.DocumentVersion = Convert.ToString(iProp.PropertyValue);
                                        m_fIsDirty = true;
                                    }
                                    fFound = true;
                                }
                                else
                                {
                                    excProp = pList[szName];
                                }
                            }
                            if (excProp != null)
                            {
                                // Boxed Equals needs matching types. For example, a Number
                                // property holding 5 and an incoming double 5.0 are unequal, so
                                // 5.0 goes through Convert.ToInt32, is stored as 5, and marks the
                                // document dirty.
                                if (excProp.Value.Equals(iProp.PropertyValue))
                                    continue;
                                // The conversion follows the kind stored in the document, not
                                // iProp.Type. Convert.ToInt32 rounds half to even, so 2.5 is
                                // stored as 2, and a value that cannot be converted throws into
                                // the catch below.
                                switch (excProp.Type)
                                {
                                    case PropertyType.Boolean:
                                        {
                                            bool fVal = Convert.ToBoolean(iProp.PropertyValue);
                                            excProp.Value = fVal;
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    case PropertyType.DateTime:
                                        {
                                            DateTime dt = Convert.ToDateTime(iProp.PropertyValue);
                                            excProp.Value = dt;
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    case PropertyType.Double:
                                        {
                                            double d = Convert.ToDouble(iProp.PropertyValue);
                                            excProp.Value = d;
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    case PropertyType.Number:
                                        {
                                            int iVal = Convert.ToInt32(iProp.PropertyValue);
                                            excProp.Value = iVal;
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    case PropertyType.String:
                                        {
                                            string szNew = Convert.ToString(iProp.PropertyValue);
                                            excProp.Value = szNew;
                                            m_fIsDirty = true;
                                        }
                                        break;
                                    default:
                                        iProp.IsValid = false;
                                        break;
                                }
                            }
                            else
                            {
                                // A name with no matching entry is invalid unless it was one of
                                // the two dedicated members handled above.
                                iProp.IsValid = fFound;
                            }
                        }
                    }
                    catch
                    {
                        iProp.IsValid = false;
                    }
                }
            }
            // The flag may also be left over from an earlier WriteProperties call, since only
            // saving or closing clears it.
            if(m_fIsDirty)
            {
                // Updating linked cells
                pcCustom.UpdateLinkedRange();
            }
            return OfficeResCode.Res_OK;
        }

        /// <summary>
        /// Collects the source paths of linked pictures, then linked OLE objects, on every
        /// worksheet in sheet order, keeping duplicates. If enumeration throws, the paths gathered
        /// so far are returned with eRes still Res_OK and the message stored in m_szErrorDesc.
        /// </summary>
        public List<string> GetReferences(out OfficeResCode eRes)
        {
            eRes = OfficeResCode.Res_OK;
            List<string> pRefsList = new List<string>();
            if (m_ExcelDoc == null)
            {
                eRes = OfficeResCode.Res_NotOpened;
            }
            else
            {
                try
                {
                    // Check all worksheets
                    foreach (var pSheet in m_ExcelDoc.Worksheets)
                    {
                        // Check all pictures
                        foreach (var pPicture in pSheet.Pictures)
                        {
                            if(pPicture.IsLink)
                            {
                                string szReference = pPicture.SourceFullName;
                                if( ! string.IsNullOrEmpty(szReference))
                                {
                                    pRefsList.Add(szReference);
                                }
                            }
                        }
                        // Check all OLE objects
                        foreach (var pOleObject in pSheet.OleObjects)
                        {
                            if(pOleObject.IsLink)
                            {
                                string szReference = pOleObject.ObjectSourceFullName;
                                if (!string.IsNullOrEmpty(szReference))
                                {
                                    pRefsList.Add(szReference);
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    m_szErrorDesc = ex.Message;
                }
            }
            return pRefsList;
        }

        /// <summary>
        /// This also works with nothing open, in which case it only resets the path, error text and
        /// dirty flag. Pending changes are discarded, not saved.
        /// </summary>
        public void CloseDocument()
        {
            // Free created objects

            if (m_ExcelDoc != null)
            {
                m_ExcelDoc.Dispose();
                m_ExcelDoc = null;
            }

            m_szOpenedDocument = null;
            m_szErrorDesc = null;
            m_fIsDirty = false;
        }

        public string GetErrorDesc()
        {
            return m_szErrorDesc;
        }

        public bool GetIsDirty()
        {
            return m_fIsDirty;
        }

        public void Dispose()
        {
            CloseDocument();
            // Dropping the licence means a later OpenDocument on this instance builds a new one.
            m_ExcelLic = null;
        }
    }
}
