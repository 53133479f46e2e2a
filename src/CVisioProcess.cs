/*
 * Wraps a Visio diagram loaded through Aspose.Diagram behind the IDocAccess interface so callers
 * can open a file, read and write its document properties, and save it back to the same path.
 * OpenDocument loads the diagram and sets the licence once per instance. ReadProperties and
 * WriteProperties then match each requested property by name, case-insensitively, against a fixed
 * set of built-in fields or the diagram's custom property collection. WriteProperties raises the
 * dirty flag only when a stored value changes, and SaveDocument writes the file only while that
 * flag is set. Failures come back as OfficeResCode values, with the exception message kept for
 * GetErrorDesc.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Aspose.Diagram;

namespace EvbeRia
{
	internal class CVisioProcess : IDocAccess, IDisposable
	{
		/// <summary>
		/// Loaded diagram, or null when nothing is open or the last open failed; every property and
		/// save method checks it before touching the document.
		/// </summary>
		private Diagram m_VisioDoc;
		/// <summary>
		/// Created and applied on the first OpenDocument, then kept across CloseDocument so later
		/// opens skip SetLicense; only Dispose drops it.
		/// </summary>
		private License m_VisioLic;
		/// <summary>
		/// Path the diagram was loaded from; SaveDocument writes back to this same path and picks
		/// the save format from its extension.
		/// </summary>
		private string m_szOpenedDocument;
		/// <summary>
		/// Set by WriteProperties when a stored value changes, and cleared by a successful save, by
		/// OpenDocument and by CloseDocument.
		/// </summary>
		private bool m_fIsDirty;
		/// <summary>
		/// Message of the last caught exception in open, save or reference calls; CloseDocument
		/// resets it to null.
		/// </summary>
		private string m_szErrorDesc;

		/// <summary>
		/// Maps a Visio custom property type to the internal enum: Boolean, Date, Number (as
		/// Type_Double) and String; any other value gives Type_Unknown, which the read and write
		/// methods treat as unsupported.
		/// </summary>
		private PropertyTypes VisioTypeToInternal(PropType visioType)
		{
			PropertyTypes propTy = PropertyTypes.Type_Unknown;
			
			switch (visioType)
			{
				case PropType.Boolean:
					propTy = PropertyTypes.Type_Bool;
					break;
				
				case PropType.Date:
					propTy = PropertyTypes.Type_Date;
					break;

				case PropType.Number:
					propTy = PropertyTypes.Type_Double;
					break;
				
				case PropType.String:
					propTy = PropertyTypes.Type_String;
					break;
			}
			
			return propTy;
		}
		
		#region IDocAccess members

		public AsposeEngineType GetEngineType()
		{
			return AsposeEngineType.AsposeVisioDoc;
		}

		/// <summary>
		/// Returns Res_OK once the diagram is loaded, or Res_CannotOpen with the exception message
		/// stored; any previously open diagram is closed first, even if the new open fails.
		/// </summary>
		public OfficeResCode OpenDocument(string szPath)
		{
			OfficeResCode eRes = OfficeResCode.Res_OK;
			
			// Disposes any earlier diagram and clears path, error text and dirty flag, so state
			// from the previous file never leaks into this one.
			CloseDocument();

			m_szOpenedDocument = szPath;
			try
			{
				m_fIsDirty = false;
				if (m_VisioLic == null)
				{
					m_VisioLic = new License();
					m_VisioLic.SetLicense(LorviRiaEngine.m_Lic);
				}
				m_VisioDoc = new Diagram(m_szOpenedDocument);
			}
			catch (Exception exc)
			{
				// CloseDocument must run before the message is stored, because it clears
				// m_szErrorDesc; the reverse order would lose the error text.
				CloseDocument();
				m_szErrorDesc = exc.Message;
				eRes = OfficeResCode.Res_CannotOpen;
			}
			
			return eRes;
		}

		/// <summary>
		/// Returns Res_OK without doing anything when no property changed, even if no document is
		/// open; Res_NotOpened only arises when the flag is set but the diagram is gone.
		/// </summary>
		public OfficeResCode SaveDocument()
		{
			OfficeResCode eRes = OfficeResCode.Res_OK;

			if (m_fIsDirty)
			{
				if (m_VisioDoc == null)
				{
					eRes = OfficeResCode.Res_NotOpened;
				}
				else
				{
					// The save format follows the extension, compared case-insensitively. A
					// ".vsdm", ".vdx" or ".vsd" file keeps its own format, and any other extension
					// is written as VSDX content under the original path.
					SaveFileFormat saveFmt = SaveFileFormat.VSDX;
					string szExt = Path.GetExtension(m_szOpenedDocument);
					if (string.Compare(szExt, ".vsdm", StringComparison.OrdinalIgnoreCase) == 0)
					{
						saveFmt = SaveFileFormat.VSDM;
					}
					else if (string.Compare(szExt, ".vdx", StringComparison.OrdinalIgnoreCase) == 0)
					{
						saveFmt = SaveFileFormat.VDX;
					}
					else if (string.Compare(szExt, ".vsd", StringComparison.OrdinalIgnoreCase) == 0)
					{
						saveFmt = SaveFileFormat.VSD;
					}
					try
					{
						m_VisioDoc.Save(m_szOpenedDocument, saveFmt);
						// The flag is cleared only after Save returns, so a failed save leaves it
						// set and a later SaveDocument tries again.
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
		
		/// <summary>
		/// Fills each requested entry in place and always returns Res_OK once a document is open;
		/// success per property is reported through its IsValid flag instead.
		/// </summary>
		public OfficeResCode ReadProperties(IProperties propList)
		{
			if (m_VisioDoc == null)
			{
				return OfficeResCode.Res_NotOpened;
			}
			
			List<IProperty> lstProps = propList.GetProperties();
			DocumentProperties docProps = m_VisioDoc.DocumentProps;
			CustomPropCollection customProps = docProps.CustomProps;
			
			foreach (IProperty prop in lstProps)
			{
				string propName = prop.Name;
				
				// Starts every entry as invalid so that a name with no match, an unsupported type
				// or a thrown exception all leave it false.
				prop.IsValid = false;
				
				try
				{
					if (prop.IsCustom)
					{
						// The loop does not stop at the first match, so if two custom names differ
						// only in case, the last one in the collection supplies the value and
						// type.
						foreach (CustomProp cp in customProps)
						{
							if ((cp != null) && (string.Compare(propName, cp.Name, StringComparison.OrdinalIgnoreCase) == 0))
							{
								PropertyTypes propTy = VisioTypeToInternal(cp.PropType);
								prop.IsValid = true;
								prop.Type = propTy;
								switch (propTy)
								{
									case PropertyTypes.Type_String:
										prop.PropertyValue = cp.CustomValue.ValueString;
										break;
									
									case PropertyTypes.Type_Date:
										prop.PropertyValue = cp.CustomValue.ValueDate;
										break;
									
									case PropertyTypes.Type_Bool:
										prop.PropertyValue = cp.CustomValue.ValueBool;
										break;
									
									case PropertyTypes.Type_Double:
										prop.PropertyValue = cp.CustomValue.ValueNumber;
										break;
									
									// Reached for Type_Unknown, i.e. a custom type outside the
									// four mapped ones; the entry was briefly marked valid above
									// and is reset here.
									default:
										prop.IsValid = false;
										break;
								}
							}
						}
					}
					else
					{
						// Assumes a built-in name matches; the final else below resets this when
						// the name is not one of the known fields.
						prop.IsValid = true;
						if (string.Compare(propName, "AlternateNames", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.AlternateNames;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "BuildNumberCreated", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.BuildNumberCreated;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "BuildNumberEdited", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.BuildNumberEdited;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Category", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.Category;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Company", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.Company;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Creator", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.Creator;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Description", StringComparison.OrdinalIgnoreCase) == 0)
						{
							// The requested name "Description" is served from the library's Desc
							// field.
							prop.PropertyValue = docProps.Desc;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "HyperlinkBase", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.HyperlinkBase;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Keywords", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.Keywords;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Language", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.Language;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Manager", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.Manager;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Subject", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.Subject;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Template", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.Template;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "Title", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.Title;
							prop.Type = PropertyTypes.Type_String;
						}
						else if (string.Compare(propName, "CreatedTime", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.TimeCreated;
							prop.Type = PropertyTypes.Type_Date;
						}
						else if (string.Compare(propName, "LastEditedTime", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.TimeEdited;
							prop.Type = PropertyTypes.Type_Date;
						}
						else if (string.Compare(propName, "LastSavedTime", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.TimeSaved;
							prop.Type = PropertyTypes.Type_Date;
						}
						else if (string.Compare(propName, "LastPrinted", StringComparison.OrdinalIgnoreCase) == 0)
						{
							prop.PropertyValue = docProps.TimePrinted;
							prop.Type = PropertyTypes.Type_Date;
						}
						else
						{
							prop.IsValid = false;
						}
					}
				}
				catch
				{
					prop.IsValid = false;
				}
			}

			return OfficeResCode.Res_OK;
		}

		/// <summary>
		/// Writes every entry whose IsValid is already true into the diagram, converting the value
		/// to the stored type; returns Res_OK for each open document and reports per-entry failures
		/// by clearing IsValid.
		/// </summary>
		public OfficeResCode WriteProperties(IProperties propList)
		{
			if (m_VisioDoc == null)
			{
				return OfficeResCode.Res_NotOpened;
			}
			
			List<IProperty> lstProps = propList.GetProperties();
			DocumentProperties docProps = m_VisioDoc.DocumentProps;
			CustomPropCollection customProps = docProps.CustomProps;
			
			foreach (IProperty prop in lstProps)
			{
				// Entries already marked invalid are skipped entirely, so they neither change the
				// diagram nor get their flag reset.
				if (prop.IsValid)
				{
					string propName = prop.Name;

					try
					{
						if (prop.IsCustom)
						{
							foreach (CustomProp cp in customProps)
							{
								if ((cp != null) && (string.Compare(propName, cp.Name, StringComparison.OrdinalIgnoreCase) == 0))
								{
									PropertyTypes propTy = VisioTypeToInternal(cp.PropType);
									CustomValue cv = cp.CustomValue;
									switch (propTy)
									{
										case PropertyTypes.Type_String:
										{
											string szVal = Convert.ToString(prop.PropertyValue);
											// Names match case-insensitively but values compare
											// with Ordinal, so changing "abc" to "ABC" counts as a
											// change and sets the dirty flag.
											if (string.Compare(szVal, cv.ValueString, StringComparison.Ordinal) != 0)
											{
												cv.ValueString = szVal;
												m_fIsDirty = true;
											}
											break;
										}
										case PropertyTypes.Type_Date:
										{
											DateTime dt = Convert.ToDateTime(prop.PropertyValue);
											if (!dt.Equals(cv.ValueDate))
											{
												cv.ValueDate = dt;
												m_fIsDirty = true;
											}
											break;
										}
										case PropertyTypes.Type_Bool:
										{
											bool val = Convert.ToBoolean(prop.PropertyValue);
											if (val != cv.ValueBool)
											{
												cv.ValueBool = val;
												m_fIsDirty = true;
											}
											break;
										}
										case PropertyTypes.Type_Double:
										{
											double val = Convert.ToDouble(prop.PropertyValue);
											// Exact double comparison: only a bit-for-bit
											// different value is written and marks the document
											// dirty.
											if (val != cv.ValueNumber)
											{
												cv.ValueNumber = val;
												m_fIsDirty = true;
											}
											break;
										}
										default:
											prop.IsValid = false;
											break;
									}
								}
							}
						}
						else
						{
							// Each built-in field follows the same pattern: convert the incoming
							// value, compare with the stored one, and write plus set the dirty
							// flag only when they differ.
							if (string.Compare(propName, "AlternateNames", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.AlternateNames, StringComparison.Ordinal) != 0)
								{
									docProps.AlternateNames = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "BuildNumberCreated", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.BuildNumberCreated, StringComparison.Ordinal) != 0)
								{
									docProps.BuildNumberCreated = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "BuildNumberEdited", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.BuildNumberEdited, StringComparison.Ordinal) != 0)
								{
									docProps.BuildNumberEdited = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Category", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Category, StringComparison.Ordinal) != 0)
								{
									docProps.Category = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Company", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Company, StringComparison.Ordinal) != 0)
								{
									docProps.Company = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Creator", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Creator, StringComparison.Ordinal) != 0)
								{
									docProps.Creator = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Description", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Desc, StringComparison.Ordinal) != 0)
								{
									docProps.Desc = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "HyperlinkBase", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.HyperlinkBase, StringComparison.Ordinal) != 0)
								{
									docProps.HyperlinkBase = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Keywords", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Keywords, StringComparison.Ordinal) != 0)
								{
									docProps.Keywords = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Language", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Language, StringComparison.Ordinal) != 0)
								{
									docProps.Language = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Manager", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Manager, StringComparison.Ordinal) != 0)
								{
									docProps.Manager = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Subject", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Subject, StringComparison.Ordinal) != 0)
								{
									docProps.Subject = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Template", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Template, StringComparison.Ordinal) != 0)
								{
									docProps.Template = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "Title", StringComparison.OrdinalIgnoreCase) == 0)
							{
								string szVal = Convert.ToString(prop.PropertyValue);
								if (string.Compare(szVal, docProps.Title, StringComparison.Ordinal) != 0)
								{
									docProps.Title = szVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "CreatedTime", StringComparison.OrdinalIgnoreCase) == 0)
							{
								// Convert.ToDateTime also accepts a date string, so a string value
								// is parsed before the comparison; DateTime.Equals compares ticks.
								DateTime dtVal = Convert.ToDateTime(prop.PropertyValue);
								if (!dtVal.Equals(docProps.TimeCreated))
								{
									docProps.TimeCreated = dtVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "LastEditedTime", StringComparison.OrdinalIgnoreCase) == 0)
							{
								DateTime dtVal = Convert.ToDateTime(prop.PropertyValue);
								if (!dtVal.Equals(docProps.TimeEdited))
								{
									docProps.TimeEdited = dtVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "LastSavedTime", StringComparison.OrdinalIgnoreCase) == 0)
							{
								DateTime dtVal = Convert.ToDateTime(prop.PropertyValue);
								if (!dtVal.Equals(docProps.TimeSaved))
								{
									docProps.TimeSaved = dtVal;
									m_fIsDirty = true;
								}
							}
							else if (string.Compare(propName, "LastPrinted", StringComparison.OrdinalIgnoreCase) == 0)
							{
								DateTime dtVal = Convert.ToDateTime(prop.PropertyValue);
								if (!dtVal.Equals(docProps.TimePrinted))
								{
									docProps.TimePrinted = dtVal;
									m_fIsDirty = true;
								}
							}
							else
							{
								prop.IsValid = false;
							}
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
		
		/// <summary>
		/// Stores the incoming value into a Visio custom property and sets its PropType to match
		/// prop.Type; Type_Int is stored as a Number, and types not listed leave the property
		/// unchanged.
		/// </summary>
		private void SetCustomPropValue(CustomProp custProp, IProperty prop)
		{
			switch (prop.Type)
			{
				case PropertyTypes.Type_Bool:
					custProp.CustomValue.ValueBool = Convert.ToBoolean(prop.PropertyValue);
					custProp.PropType = PropType.Boolean;
					break;
				
				case PropertyTypes.Type_Date:
					custProp.CustomValue.ValueDate = Convert.ToDateTime(prop.PropertyValue);
					custProp.PropType = PropType.Date;
					break;
				
				case PropertyTypes.Type_Int:
					custProp.CustomValue.ValueNumber = Convert.ToInt32(prop.PropertyValue);
					custProp.PropType = PropType.Number;
					break;
				
				case PropertyTypes.Type_String:
					custProp.CustomValue.ValueString = Convert.ToString(prop.PropertyValue);
					custProp.PropType = PropType.String;
					break;
			}
		}

		/// <summary>
		/// Visio diagrams are not searched for external references; the result is always an empty
		/// list with Res_OK, whether or not a document is open.
		/// </summary>
		public List<string> GetReferences(out OfficeResCode eRes)
		{
			eRes = OfficeResCode.Res_OK;
			
			return new List<string>();
		}
		
		/// <summary>
		/// Disposes and drops the diagram, then resets path, error text and dirty flag; calling it
		/// with nothing open just resets the fields.
		/// </summary>
		public void CloseDocument()
		{
			if (m_VisioDoc != null)
			{
				m_VisioDoc.Dispose();
				m_VisioDoc = null;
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

		#endregion IDocAccess members
		
		/// <summary>
		/// Besides closing the document, drops the licence object so a later OpenDocument would
		/// create and apply a new one.
		/// </summary>
		public void Dispose()
		{
			CloseDocument();
			m_VisioLic = null;
		}
	}
}
