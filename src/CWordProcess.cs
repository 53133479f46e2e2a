/*
 * Gives the same IDocAccess operations for Word documents through Aspose.Words: open a file, list
 * linked image sources, read and write built-in and custom properties, and save back to the opened
 * path. Properties are found through the library's name indexers, except CreatedTime, which is
 * read and written directly. WriteProperties sets the dirty flag and SaveDocument writes only
 * while it is set.
 */
using System;
using System.Collections.Generic;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Properties;

namespace EvbeRia
{
	internal class CWordProcess : IDocAccess, IDisposable
	{
		private Document m_WordDoc;
		private License m_WordLic;
		private string m_szOpenedDocument;
		private bool m_fIsDirty;
		private string m_szErrorDesc;

		/// <summary>
		/// Unlike the Visio mapping, Word keeps integers and doubles apart: Number maps to Type_Int
		/// and Double to Type_Double; other types give Type_Unknown.
		/// </summary>
		private PropertyTypes WordTypeToInternal(PropertyType wordType)
		{
			PropertyTypes propTy = PropertyTypes.Type_Unknown;
			
			switch (wordType)
			{
				case PropertyType.Boolean:
					propTy = PropertyTypes.Type_Bool;
					break;
				
				case PropertyType.DateTime:
					propTy = PropertyTypes.Type_Date;
					break;

				case PropertyType.Double:
					propTy = PropertyTypes.Type_Double;
					break;
				
				case PropertyType.Number:
					propTy = PropertyTypes.Type_Int;
					break;
				
				case PropertyType.String:
					propTy = PropertyTypes.Type_String;
					break;
			}
			
			return propTy;
		}
		
		#region IDocAccess members

		public AsposeEngineType GetEngineType()
		{
			return AsposeEngineType.AsposeWordDoc;
		}

		public OfficeResCode OpenDocument(string szPath)
		{
			OfficeResCode eRes = OfficeResCode.Res_OK;
			
			CloseDocument();

			m_szOpenedDocument = szPath;
			try
			{
				if (m_WordLic == null)
				{
					m_WordLic = new License();
					m_WordLic.SetLicense(LorviRiaEngine.m_Lic);
				}
				m_WordDoc = new Document(m_szOpenedDocument);
			}
			catch (Exception exc)
			{
				CloseDocument();
				m_szErrorDesc = exc.Message;
				eRes = OfficeResCode.Res_CannotOpen;
			}
			
			return eRes;
		}
		
		/// <summary>
		/// Collects the full source names of images that are linked rather than embedded, searching
		/// all shape nodes in the whole document tree.
		/// </summary>
		public List<string> GetReferences(out OfficeResCode eRes)
		{
			eRes = OfficeResCode.Res_OK;
			List<string> retList = new List<string>();

			if (m_WordDoc == null)
			{
				eRes = OfficeResCode.Res_NotOpened;
			}
			else
			{
				try
				{
					foreach (Node nodeShape in m_WordDoc.GetChildNodes(NodeType.Shape, true))
					{
						Shape shape = nodeShape as Shape;
						if (shape != null && shape.IsImage)
						{
							// Gets the ImageData of the shape
							ImageData imageData = shape.ImageData;

							if ((imageData != null) && imageData.IsLink)
							{
								// Gets the full source name of the linked image
								string refName = imageData.SourceFullName;
								if (!string.IsNullOrEmpty(refName))
								{
									retList.Add(refName);
								}
							}
						}
					}
				}
				catch (Exception exc)
				{
					m_szErrorDesc = exc.Message;
				}
			}
			return retList;
		}

		public OfficeResCode SaveDocument()
		{
			OfficeResCode eRes = OfficeResCode.Res_OK;
			
			if (m_fIsDirty)
			{
				if (m_WordDoc == null)
				{
					eRes = OfficeResCode.Res_NotOpened;
				}
				else
				{
					try
					{
						// The save format is derived from the path's extension; fields are
						// refreshed and the last-saved time updated, while the last-printed time
						// is left as it was.
						Aspose.Words.Saving.SaveOptions saveOpts = Aspose.Words.Saving.SaveOptions.CreateSaveOptions(m_szOpenedDocument);
						saveOpts.UpdateFields = true;
						saveOpts.UpdateLastPrintedProperty = false;
						saveOpts.UpdateLastSavedTimeProperty = true;

						m_WordDoc.UpdateFields();
						m_WordDoc.Save(m_szOpenedDocument, saveOpts);
						
						m_fIsDirty = false;
					}
					catch (Exception exc)
					{
						m_szErrorDesc = exc.Message;
						eRes = OfficeResCode.Res_CannotSave;
					}
				}
			}
			
			return eRes;
		}
		
		public OfficeResCode ReadProperties(IProperties propList)
		{
			if (m_WordDoc == null)
			{
				return OfficeResCode.Res_NotOpened;
			}
			
			List<IProperty> lstProps = propList.GetProperties();
			BuiltInDocumentProperties docProps = m_WordDoc.BuiltInDocumentProperties;
			CustomDocumentProperties custProps = m_WordDoc.CustomDocumentProperties;
			
			foreach (IProperty prop in lstProps)
			{
				string propName = prop.Name;
				DocumentProperty aProp = null;

				prop.IsValid = false;
				
				try
				{
					if (prop.IsCustom)
					{
						aProp = custProps[propName];
					}
					else
					{
						// CreatedTime is read straight from the built-in collection's property;
						// every other name goes through the indexer, whose result is only used
						// when it is non-null and of a mapped type.
						if (string.Compare(propName, "CreatedTime", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.CreatedTime;
							prop.Type = PropertyTypes.Type_Date;
							prop.IsValid = true;
						}
						else
						{
							aProp = docProps[propName];
						}
					}
					
					if (aProp != null)
					{
						prop.Type = WordTypeToInternal(aProp.Type);
						if (prop.Type  != PropertyTypes.Type_Unknown)
						{
							prop.PropertyValue = aProp.Value;	// This is automatically returned as correct internal type
							prop.IsValid = true;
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
		/// Entries with IsValid true are written with the property's existing stored type; a name
		/// found in neither collection clears IsValid, except CreatedTime, which stays valid.
		/// </summary>
		public OfficeResCode WriteProperties(IProperties propList)
		{
			if (m_WordDoc == null)
			{
				return OfficeResCode.Res_NotOpened;
			}
			
			List<IProperty> lstProps = propList.GetProperties();
			BuiltInDocumentProperties docProps = m_WordDoc.BuiltInDocumentProperties;
			CustomDocumentProperties custProps = m_WordDoc.CustomDocumentProperties;
			
			foreach (IProperty prop in lstProps)
			{
				if (prop.IsValid)
				{
					string propName = prop.Name;
					bool builtInProc = false;
					DocumentProperty aProp = null;

					try
					{
						if (prop.IsCustom)
						{
							aProp = custProps[propName];
						}
						else
						{
							if (string.Compare(propName, "CreatedTime", StringComparison.OrdinalIgnoreCase) == 0)
							{
								// Equals compares the boxed DateTime with the incoming object, so
								// a value of another type, such as a string, never counts as equal
								// and is converted and written.
								if (!docProps.CreatedTime.Equals(prop.PropertyValue))
								{
									docProps.CreatedTime = Convert.ToDateTime(prop.PropertyValue);
									m_fIsDirty = true;
								}
								builtInProc = true;
							}
							else
							{
								aProp = docProps[propName];
							}
						}
						
						if (aProp != null)
						{
							// Equality is type-sensitive: a Number property holding 5 compared
							// with a double 5.0 is unequal, so it is rewritten through
							// Convert.ToInt32 and marks the document dirty.
							if (aProp.Value.Equals(prop.PropertyValue))
								continue;
								
							switch (aProp.Type)
							{
								case PropertyType.Boolean:
									bool bVal = Convert.ToBoolean(prop.PropertyValue);
									aProp.Value = bVal;
									m_fIsDirty = true;
									break;
								
								case PropertyType.DateTime:
									DateTime dt = Convert.ToDateTime(prop.PropertyValue);
									aProp.Value = dt;
									m_fIsDirty = true;
									break;

								case PropertyType.Double:
									double d = Convert.ToDouble(prop.PropertyValue);
									aProp.Value = d;
									m_fIsDirty = true;
									break;
									
								case PropertyType.Number:
									int iVal = Convert.ToInt32(prop.PropertyValue);
									aProp.Value = iVal;
									m_fIsDirty = true;
									break;
								
								case PropertyType.String:
									string sz = Convert.ToString(prop.PropertyValue);
									aProp.Value = sz;
									m_fIsDirty = true;
									break;
								
								default:
									prop.IsValid = false;
									break;
							}
						}
						else
						{
							prop.IsValid = builtInProc;
						}
					}
					catch
					{
						prop.IsValid = false;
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
		/// Drops the document reference and resets path, error text and dirty flag; the licence
		/// object is kept for the next OpenDocument.
		/// </summary>
		public void CloseDocument()
		{
			m_WordDoc = null;
			m_szOpenedDocument = null;
			m_szErrorDesc = null;
			m_fIsDirty = false;
		}
		
		public bool GetIsDirty()
		{
			return m_fIsDirty;
		}

		#endregion IDocAccess members
		
		public void Dispose()
		{
			CloseDocument();
			m_WordLic = null;
		}
	}
}
