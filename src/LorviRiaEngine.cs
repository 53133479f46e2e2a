/*
 * Routes Office document operations to an engine chosen by file extension. LorviRiaEngine maps
 * extensions to an AsposeEngineType, creates at most one engine per type on demand, and forwards
 * open, save, property and reference calls to whichever engine is current. Properties travel in
 * IProperties collections made by CreatePropertiesCollection and handed to the current engine to
 * read or write. When a real extension is given for a Visio file, a copy under that extension is
 * placed in a temp folder and opened instead, and the next CloseDocument deletes it. Every open
 * first closes the previous document, and CloseAll also disposes every engine.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EvbeRia
{
    /// <summary>
    /// AsposeUnknown is -1 and the rest count up from the explicit 1, so Word is 1, Excel 2,
    /// PowerPoint 3 and Visio 4.
    /// </summary>
    public enum AsposeEngineType
    {
        AsposeUnknown = -1,
        AsposeWordDoc = 1,
        AsposeExcelDoc,
        AsposePPDoc,
        AsposeVisioDoc,
    }
    public interface IProperty
    {
        PropertyTypes Type
        {
            get;
            set;
        }
        object PropertyValue
        {
            get;
            set;
        }
        string Name
        {
            get;
            set;
        }
        bool IsValid
        {
            get;
            set;
        }
        bool IsCustom
        {
            get;
            set;
        }
    }
    public interface IProperties
    {
        IProperty AddNewProperty();
        List<IProperty> GetProperties();
    }
    /// <summary>
    /// Type_String takes 0 by following -1, and Type_Int is set to 2, so no member has the value 1;
    /// Date, Bool and Double follow as 3, 4 and 5.
    /// </summary>
    public enum PropertyTypes
    {
        Type_Unknown = -1,
        Type_String,
        Type_Int = 2,
        Type_Date,
        Type_Bool,
        Type_Double,
    }
    /// <summary>
    /// Zero means success and every failure code is negative.
    /// </summary>
    public enum OfficeResCode
    {
        Res_OK=0,
        Res_NotSupported = -1,
        Res_NotExist = -2,
        Res_NotOpened = -3,
        Res_CannotOpen = -4,
        Res_CannotSave = -5,
        Res_NotImpl = -6,
    }
    #region Internal classes

    /// <summary>
    /// A new property starts with an unknown type, an empty name, a null value and IsValid false,
    /// and keeps them until a caller sets each one.
    /// </summary>
    internal class CProperty : IProperty
    {
        internal CProperty()
        {
            Type = PropertyTypes.Type_Unknown;
            IsValid = false;
            Name = string.Empty;
            IsCustom = false;
            PropertyValue = null;
        }
        #region IProperty Members
        public PropertyTypes Type { get; set; }
        public object PropertyValue { get; set; }
        public string Name { get; set; }
        public bool IsValid { get; set; }
        public bool IsCustom { get; set; }
        #endregion
    }
    /// <summary>
    /// AddNewProperty appends the new item before returning it, so a caller fills it in place.
    /// GetProperties returns the stored list itself, so changes made through it show up in the
    /// collection. RemoveAllProperties is reachable only through the concrete type.
    /// </summary>
    internal class CProperties : IProperties
    {
        List<IProperty> m_Properties;
        internal CProperties()
        {
            m_Properties = new List<IProperty>();
        }
        #region IProperties Members
        public IProperty AddNewProperty()
        {
            CProperty pProp = new CProperty();
            m_Properties.Add(pProp);
            return pProp;
        }
        public List<IProperty> GetProperties()
        {
            return m_Properties;
        }
        public void RemoveAllProperties()
        {
            m_Properties.Clear();
        }
        #endregion
    }
    #endregion
    public class LorviRiaEngine
    {
        public static readonly string m_Lic = "Aspose.Total.NET.lic";
        /// <summary>
        /// Keys are lower-case extensions with a leading dot, filled by InitEngineTypes from the
        /// constructor.
        /// </summary>
        internal Dictionary<string, AsposeEngineType> m_EngineTypes;
        string m_szCopyName = string.Empty;
        /// <summary>
        /// True when the extension came from szPath itself. It decides whether the current engine
        /// can be reused directly and whether SaveDocument is allowed.
        /// </summary>
        bool m_fOwnExt;
        /// <summary>
        /// Set only by CreateFileCopy and cleared by CloseDocument, so a temp copy is deleted at
        /// most once.
        /// </summary>
        bool m_fDeleteCopy;

        /// <summary>
        /// Points to one of the four engine fields below. It is null before the first successful
        /// extension match and after CloseAll.
        /// </summary>
        IDocAccess m_CurrentEngine;
        CWordProcess m_WordEngine;
        CExcelProcess m_ExcelEngine;
        CPPProcess m_PPEngine;
        CVisioProcess m_VisioEngine;

        public LorviRiaEngine()
        {
            InitEngineTypes();    
        }
        #region Public methods
        public IProperties CreatePropertiesCollection()
        {
            return new CProperties();
        }
        public bool GetIsDirty()
        {
            // Reports false when no engine has been selected.
            return m_CurrentEngine != null && m_CurrentEngine.GetIsDirty();
        }
        /// <summary>
        /// szRealExt goes through Path.GetExtension, so either ".vsdx" or a name such as
        /// "plan.vsdx" yields ".vsdx". Lower-casing lets "A.DOCX" match the ".docx" key.
        /// </summary>
        public OfficeResCode OpenDocument(string szPath, string szRealExt)
        {
            // This runs before any check, so even a failed open leaves the previous document
            // closed and its temp copy deleted.
            CloseDocument();

            if (string.IsNullOrEmpty(szPath) || !File.Exists(szPath))
            {
                return OfficeResCode.Res_NotExist;
            }
            string szExt = null;
            if (string.IsNullOrEmpty(szRealExt))
            {
                szExt = Path.GetExtension(szPath).ToLower();
                m_fOwnExt = true;
            }
            else
            {
                szExt = Path.GetExtension(szRealExt).ToLower();
                m_fOwnExt = false;
            }
            // An extension missing from the map skips every engine and falls through to
            // Res_NotSupported.
            AsposeEngineType eType = AsposeEngineType.AsposeUnknown;
            if(m_EngineTypes.TryGetValue(szExt, out eType))
            {
                // Engines are created once per type and reused across documents. Only the current
                // engine is switched, and the instances are released in CloseAll. A real extension
                // given always takes the switch, where a diagram is opened from its copy.
                if (m_fOwnExt && m_CurrentEngine != null && m_CurrentEngine.GetEngineType() == eType)
                {
                    return m_CurrentEngine.OpenDocument(szPath);
                }
                else
                {
                    // Each case creates its engine only the first time its type is needed, then
                    // makes it current.
                    switch (eType)
                    {
                        case AsposeEngineType.AsposeWordDoc:
                            if (m_WordEngine == null)
                            {
                                m_WordEngine = new CWordProcess();
                            }
                            m_CurrentEngine = m_WordEngine;
                            break;
                        case AsposeEngineType.AsposeExcelDoc:
                            if (m_ExcelEngine == null)
                            {
                                m_ExcelEngine = new CExcelProcess();
                            }
                            m_CurrentEngine = m_ExcelEngine;
                            break;
                        case AsposeEngineType.AsposePPDoc:
                            if (m_PPEngine == null)
                            {
                                m_PPEngine = new CPPProcess();
                            }
                            m_CurrentEngine = m_PPEngine;
                            break;
                        case AsposeEngineType.AsposeVisioDoc:
                            if (m_VisioEngine == null)
                            {
                                m_VisioEngine = new CVisioProcess();
                            }
                            m_CurrentEngine = m_VisioEngine;
                            // Only Visio documents opened with a real extension are copied. For
                            // example, szPath "C:\in\a.tmp" with ".vsdx" opens
                            // "%TMP%\BCTemp\Meridian\a.vsdx". The other types open szPath directly
                            // even when a real extension is given.
                            if (!m_fOwnExt)
                            {
                                CreateFileCopy(szPath, szRealExt);
                                return m_CurrentEngine.OpenDocument(m_szCopyName);
                            }
                            break;
                        default:
                            return OfficeResCode.Res_NotSupported;
                    }
                    return m_CurrentEngine.OpenDocument(szPath);
                }
            }
            return OfficeResCode.Res_NotSupported;
        }
        public OfficeResCode SaveDocument()
        {
            // m_fOwnExt is false whenever a real extension was given, for any document type, so
            // such documents are never saved, not even the ones opened from their own path.
            if (!m_fOwnExt)
            {
                return OfficeResCode.Res_CannotSave;
            }
            if (m_CurrentEngine != null)
            {
                return m_CurrentEngine.SaveDocument();
            }
            return OfficeResCode.Res_NotOpened;
        }
        public OfficeResCode ReadProperties(IProperties propList)
        {
            // Res_NotOpened comes back only before any engine is chosen or after CloseAll, because
            // CloseDocument leaves m_CurrentEngine set. Otherwise the result is whatever the
            // engine reports.
            if (m_CurrentEngine != null)
            {
                return m_CurrentEngine.ReadProperties(propList);
            }
            return OfficeResCode.Res_NotOpened;
        }
        public OfficeResCode WriteProperties(IProperties propList)
        {
            if (m_CurrentEngine != null)
            {
                return m_CurrentEngine.WriteProperties(propList);
            }
            return OfficeResCode.Res_NotOpened;
        }
        public List<string> GetReferences(out OfficeResCode eRes)
        {
            // The out parameter must be assigned on every path. It is then overwritten by the
            // engine or by Res_NotOpened.
            eRes = OfficeResCode.Res_OK;
            if (m_CurrentEngine != null)
            {
                return m_CurrentEngine.GetReferences(out eRes);
            }
            eRes = OfficeResCode.Res_NotOpened;
            // With no engine, the caller gets null, not an empty list.
            return null;
        }
        public AsposeEngineType GetEngineType()
        {
            // This still names the last engine after CloseDocument, since only CloseAll clears
            // m_CurrentEngine.
            AsposeEngineType eType = AsposeEngineType.AsposeUnknown;
            if (m_CurrentEngine != null)
            {
                eType = m_CurrentEngine.GetEngineType();
            }
            return eType;
        }
        public string GetErrorDesc()
        {
            if (m_CurrentEngine != null)
            {
                return m_CurrentEngine.GetErrorDesc();
            }
            return String.Empty;
        }
        #endregion
        #region Internal methods
        void InitEngineTypes()
        {
            // Clearing an existing map lets the method run again without Add throwing on duplicate
            // keys.
            if (m_EngineTypes == null)
            {
                m_EngineTypes = new Dictionary<string, AsposeEngineType>();
            }
            else
            {
                m_EngineTypes.Clear();
            }
            // The keys are lower case to match the ToLower done in OpenDocument.
            m_EngineTypes.Add(".doc", AsposeEngineType.AsposeWordDoc);
            m_EngineTypes.Add(".docx", AsposeEngineType.AsposeWordDoc);
            m_EngineTypes.Add(".docm", AsposeEngineType.AsposeWordDoc);
            m_EngineTypes.Add(".xls", AsposeEngineType.AsposeExcelDoc);
            m_EngineTypes.Add(".xlsx", AsposeEngineType.AsposeExcelDoc);
            m_EngineTypes.Add(".xlsm", AsposeEngineType.AsposeExcelDoc);
            m_EngineTypes.Add(".ppt", AsposeEngineType.AsposePPDoc);
            m_EngineTypes.Add(".pptx", AsposeEngineType.AsposePPDoc);
            m_EngineTypes.Add(".pptm", AsposeEngineType.AsposePPDoc);
            m_EngineTypes.Add(".vsdx", AsposeEngineType.AsposeVisioDoc);
            m_EngineTypes.Add(".vsdm", AsposeEngineType.AsposeVisioDoc);
        }
        void CreateFileCopy(string szOrgFile, string szFileExt)
        {
            // Keeps the source file name and swaps in the real extension, so "a.tmp" with ".vsdx"
            // becomes "a.vsdx".
            string szCopyName = Path.ChangeExtension(Path.GetFileName(szOrgFile), szFileExt);
            m_szCopyName = Path.Combine(GetTempDirectory(), szCopyName);
            // File.Copy without overwrite throws when the target exists, so a leftover copy of the
            // same name is removed first.
            if (File.Exists(m_szCopyName))
            {
                File.Delete(m_szCopyName);
            }
            File.Copy(szOrgFile, m_szCopyName);
            var attr = File.GetAttributes(m_szCopyName);
            // A read-only attribute travels with the copy. Clearing it keeps the later File.Delete
            // in CloseDocument from failing.
            if ((attr & FileAttributes.ReadOnly) != 0)
            {
                attr &= ~FileAttributes.ReadOnly;
                File.SetAttributes(m_szCopyName, attr);
            }
            // The flag is set last, so if the copy throws, CloseDocument will not try to delete a
            // file that was never made.
            m_fDeleteCopy = true;
        }
        static string GetTempDirectory()
        {
            //Folder to copy files: %TMP%\BCTemp\Meridian
            string szRes = Path.Combine(Path.GetTempPath(), "BCTemp\\Meridian");
            // The folder is created on demand so File.Copy has a target. Every copy shares it, so
            // two sources with the same file name map to one copy path.
            if (!Directory.Exists(szRes))
            {
                Directory.CreateDirectory(szRes);
            }
            return szRes;
        }
        /// <summary>
        /// Closes only the document. The engine instance and m_CurrentEngine stay in place for
        /// reuse by the next OpenDocument.
        /// </summary>
        public void CloseDocument()
        {
            if (m_CurrentEngine != null)
            {
                m_CurrentEngine.CloseDocument();
            }
            // Deletes only a copy made by CreateFileCopy, never a caller's file. Resetting the
            // flag makes a second call harmless.
            if (m_fDeleteCopy && File.Exists(m_szCopyName))
            {
                File.Delete(m_szCopyName);
            }
            m_fDeleteCopy = false;
        }
        public void CloseAll()
        {
            // The document is closed and its copy removed while the engines still exist. Nulling
            // each field after Dispose makes the next OpenDocument build fresh engines.
            CloseDocument();
            m_CurrentEngine = null;
            if (m_WordEngine != null)
            {
                m_WordEngine.Dispose();
                m_WordEngine = null;
            }
            if (m_ExcelEngine != null)
            {
                m_ExcelEngine.Dispose();
                m_ExcelEngine = null;
            }
            if (m_PPEngine != null)
            {
                m_PPEngine.Dispose();
                m_PPEngine = null;
            }
            if (m_VisioEngine != null)
            {
                m_VisioEngine.Dispose();
                m_VisioEngine = null;
            }
        }
        #endregion
    }

    /// <summary>
    /// A single document is open per engine at a time. OpenDocument is called on an engine that may
    /// already hold a previous document, after LorviRiaEngine.CloseDocument has run.
    /// </summary>
    internal interface IDocAccess : IDisposable
    {
        OfficeResCode OpenDocument(string szPath);
        OfficeResCode ReadProperties(IProperties propList);
        OfficeResCode WriteProperties(IProperties propList);
        OfficeResCode SaveDocument();
        void CloseDocument();
        AsposeEngineType GetEngineType();
        string GetErrorDesc();
        bool GetIsDirty();
        /// <summary>
        /// The status comes back through eRes, alongside the returned list.
        /// </summary>
        List<string> GetReferences(out OfficeResCode eRes);
    }
}
