/*
 * Finds Act! contacts by building lookup criteria from field names, values, operators, joining
 * operators and parenthesis counts, then running them through Lookups.LookupContactsReplace and
 * returning the ContactList. The array overload of ACTGetContacts does the main work: it resolves
 * each name to a CriteriaColumn, converts each value by field type, and fills a Criteria array
 * whose last entry is forced to LogicalOperator.End. ACTGetContactsXML and ACTGetContactsByEmail
 * only build the parallel arrays and hand them to that overload, while ACTGetContactsCriteria
 * repeats the building step but returns the array without searching. Names containing "Secondary "
 * or starting with "Any " are matched against the columns from ACTGetSecondaryLookupFields instead
 * of the contact field descriptors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Lookups;
using Act.Framework.MetaData;
using Act.Shared.Collections;
using Keystroke.SQLFunctions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ACTFMFunctions
{
	public partial class ACTFMFunctions
	{
		/// <summary>
		/// Searches on a single contact field and returns the matches sorted by SortCriteria. The
		/// field name is turned into a database field and table name with "Contact" as the entity,
		/// and the column is then taken from those names.
		/// </summary>
		public Act.Framework.Contacts.ContactList ACTGetContacts(string FieldName, object FieldValue, SortCriteria[] SortCriteria)
		{
			CriteriaColumn CriteriaField;
			Criteria[] cCriteria;
			string MyFieldName, MyTableName;
			// The operator is fixed at EqualTo, so every search made through this overload is an
			// equality match.
			var MyOperator = Act.Framework.Lookups.OperatorEnum.EqualTo;
			MyFieldName = ACTGetDBFieldName(FieldName, "Contact", false, false, false);
			MyTableName = ACTGetDBTableName(FieldName, "Contact", false, false, false);
			CriteriaField = ACTFM.Lookups.GetCriteriaColumn(MyTableName, MyFieldName, true);
			object CriteriaValue;
			if (MyOperator == Act.Framework.Lookups.OperatorEnum.ContainsData | MyOperator == Act.Framework.Lookups.OperatorEnum.DoesNotContainData)
			{
				CriteriaValue = Act.Framework.Lookups.ValueEnum.ContainsData;
			}
			else if (((ContactFieldDescriptor)ACTGetDBFieldObject(FieldName, "Contact", false, false)).ACTFieldType == Act.Framework.Database.FieldDataType.Boolean)
			{
				if (Parser.GetBool(FieldValue))
				{
					CriteriaValue = Act.Framework.Lookups.ValueEnum.BooleanTrue;
				}
				else
				{
					CriteriaValue = Act.Framework.Lookups.ValueEnum.BooleanFalse;
				}
				FieldValue = CriteriaValue;
			}
			else if (FieldValue is DateTime)
			{
				// Dates become text with the year first and no zero padding on the month or day.
				CriteriaValue = Conversions.ToDate(FieldValue).ToString("yyyy-M-d");
			}
			else if (FieldValue is DateTime)
			{
				CriteriaValue = Conversions.ToDate(FieldValue).ToString("yyyy-M-d h:mm:ss");
			}
			else if (FieldValue is string)
			{
				CriteriaValue = FieldValue;
			}
			else
			{
				CriteriaValue = Conversions.ToString(FieldValue);
			}
			// The only criterion has zero parentheses and ends the expression with
			// LogicalOperator.End.
			cCriteria = new Criteria[] { new Criteria(Act.Framework.Lookups.LogicalOperator.End, 0, 0, CriteriaField, MyOperator, CriteriaValue) };
			return ACTFM.Lookups.LookupContactsReplace(cCriteria, true, true).GetContacts(SortCriteria);
		}

		/// <summary>
		/// Gets the contacts that meet the criteria in the passed variables
		/// </summary>
		/// <param name="FieldName">An array of ACTfIELDnAMES or dBfIELDnAMES to search for</param>
		/// <param name="FieldValue">An array of their assocated ACT!/FW compatible Values</param>
		/// <param name="JoiningOperator">An array of LogicalOperators to connect the field values</param>
		/// <param name="SearchType">An array of OperatorEnums to do the searching</param>
		/// <param name="LeftParens">An array counting the left parens in the searches</param>
		/// <param name="RightParens">An array counting the right parens in the searches</param>
		/// <returns>The ContactList returned by Lookup.LookupContactsReplace()</returns>
		public Act.Framework.Contacts.ContactList ACTGetContacts(string[] FieldName, object[] FieldValue, LogicalOperator[] JoiningOperator, OperatorEnum[] SearchType, byte[] LeftParens, byte[] RightParens, SortCriteria[] SortCriteria = null)
		{
			// sMessage records the current step so the error dialog can report where a failure
			// happened.
			string sMessage = "Dimming Everything";
			Act.Framework.Contacts.ContactList ReturnList = null;
			Act.Framework.Lookups.ContactLookup ContactCriteriaLookup;
			Act.Framework.Lookups.CriteriaColumn CriteriaField = null;
			// One slot per field name, so every parallel array must be at least as long as
			// FieldName. Slots for skipped entries stay null.
			Act.Framework.Lookups.Criteria[] Criteria = new Act.Framework.Lookups.Criteria[FieldName.Length];
			string MyFieldName, MyTableName;
			int i;
			string sErrorString = "";

			try
			{
				object CriteriaValue;
				// A lone "Contact ID" field, compared without case or spaces (for example "Contact
				// Id" becomes "CONTACTID"), bypasses the lookup and fetches the contact directly
				// by its GUID.
				if (FieldName.Length == 1 && FieldName[0].ToUpper().Replace(" ", "") == "CONTACTID")
				{
					Guid MyGuid;
					MyGuid = default;
					bool bGuidGood = false;
					try
					{
						MyGuid = new Guid(Parser.GetString(FieldValue[0]));
						bGuidGood = true;
					}
					catch (Exception)
					{

					}
					// If the value cannot be parsed as a GUID, ReturnList stays null and the
					// method returns null.
					if (bGuidGood)
					{
						ReturnList = ACTFM.Contacts.GetContactsByID(null, new Guid[] { MyGuid });
					}
				}
				else
				{
					sMessage = "Doing the for i = 0 stuff";
					int loopTo, loopTo1;
					for (loopTo = FieldName.Length - 1, i = 0; i <= loopTo; i++)
					{
						sMessage = "Getting MyFieldName and MyTableName for passed value:  " + Parser.GetString(FieldName[i]);
						CriteriaField = null;
						// One blank field name ends the whole search with null rather than
						// skipping that entry.
						if (string.IsNullOrEmpty(Strings.Trim(Parser.GetString(FieldName[i]))))
						{
							return null;
						}
						// GUID values are turned into strings here because the code below trims
						// and measures values as strings.
						if (FieldValue[i].GetType() == typeof(Guid))
						{
							FieldValue[i] = Parser.GetString(FieldValue[i]);
						}
						// The & operator evaluates both tests. A name that contains "Secondary "
						// anywhere, or starts with "Any ", is matched against the secondary lookup
						// columns further down.
						if (!Parser.IsInStr(Parser.GetString(FieldName[i]), "Secondary ") & !(Strings.Mid(Parser.GetString(FieldName[i]), 1, 4) == "Any "))
						{
							// Get the criteria column for the field
							var TestField = (ContactFieldDescriptor)ACTGetDBFieldObject(Parser.GetString(FieldName[i]), "Contact", false, true);
							if ((TestField != null))
							{
								// A column built from the field descriptor is tried first. The
								// table and field name route below is used only when no descriptor
								// is found or it yields no column.
								CriteriaField = ACTFM.Lookups.GetCriteriaColumn(TestField);
							}
							if ((CriteriaField == null))
							{
								MyFieldName = Parser.GetString(ACTGetDBFieldName(FieldName[i], "Contact", true, false, false));
								MyTableName = Parser.GetString(ACTGetDBTableName(FieldName[i], "Contact", true, false, false));
								sMessage = "Getting cColumn for " + MyTableName + "." + MyFieldName;
								CriteriaField = ACTFM.Lookups.GetCriteriaColumn(MyTableName, MyFieldName, true);
							}
							sMessage = "Setting lCriteria(" + Conversions.ToString(i) + ")";
							// Contains Data and Does Not Contain Data ignore the caller's value;
							// the framework takes ValueEnum.ContainsData as their value.
							if (SearchType[i] == Act.Framework.Lookups.OperatorEnum.ContainsData | SearchType[i] == Act.Framework.Lookups.OperatorEnum.DoesNotContainData)
							{
								CriteriaValue = Act.Framework.Lookups.ValueEnum.ContainsData;
							}
							else if (Parser.GetString(FieldValue[i]).Trim().Length == 0)
							{
								CriteriaValue = Act.Framework.Lookups.ValueEnum.ContainsData;
								if (SearchType[i] != Act.Framework.Lookups.OperatorEnum.ContainsData)
								{
									SearchType[i] = Act.Framework.Lookups.OperatorEnum.DoesNotContainData;
								}
							}
							else
							{
								var l_ContactFieldDescriptor = TestField;
								if (l_ContactFieldDescriptor is object)
								{
									if (l_ContactFieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Boolean)
									{
										if (Parser.GetBool(FieldValue[i]))
										{
											CriteriaValue = Act.Framework.Lookups.ValueEnum.BooleanTrue;
										}
										else
										{
											CriteriaValue = Act.Framework.Lookups.ValueEnum.BooleanFalse;
										}
										try
										{
											// The caller's array is overwritten with the token. If
											// the runtime array is narrower than object[], such as
											// a string[] passed as object[], the store throws
											// ArrayTypeMismatchException and is ignored.
											FieldValue[i] = CriteriaValue;
										}
										catch (Exception)
										{
										}
									}
									else if (l_ContactFieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Date | l_ContactFieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.DateTime)
									{
										if (FieldValue[i] is DateTime | FieldValue[i] is DateTime)
										{
											CriteriaValue = Conversions.ToDate(FieldValue[i]).ToString();
										}
										else if (FieldValue[i] is string)
										{
											if (CriteriaField.Column.Length > 0)
											{
												CriteriaValue = Strings.Mid(Conversions.ToString(FieldValue[i]), 1, CriteriaField.Column.Length);
											}
											else
											{
												CriteriaValue = Conversions.ToString(FieldValue[i]);
											}
										}
										else if (CriteriaField.Column.Length > 0)
										{
											CriteriaValue = Strings.Mid(Conversions.ToString(FieldValue[i]), 1, CriteriaField.Column.Length);
										}
										else
										{
											CriteriaValue = Parser.GetString(FieldValue[i]);
										}
									}
									else
									{
										CriteriaValue = Parser.GetString(FieldValue[i]);
									}
								}
								else
								{
									// Without a field descriptor the value is marked "[SKIPME]",
									// and no criterion is built for this slot.
									CriteriaValue = "[SKIPME]";
								}
							}
						}
						else
						{
							// The first secondary column whose display name or column name equals
							// the field name, ignoring case, is used. If none matches,
							// CriteriaField stays null and the slot is left empty below.
							foreach (Act.Framework.Lookups.CriteriaColumn SecondaryColumn in ACTGetSecondaryLookupFields())
							{
								if (SecondaryColumn.DisplayName.ToUpper() == FieldName[i].ToUpper() | SecondaryColumn.Column.Name.ToUpper() == FieldName[i].ToUpper())
								{
									CriteriaField = SecondaryColumn;
									break;
								}
							}

							CriteriaValue = Parser.GetString(FieldValue[i]);
						}

						// A criterion is created only when a column was found and the value was
						// not marked for skipping.
						if ((CriteriaField is object) && Parser.GetString(CriteriaValue) != "[SKIPME]")
						{
							Criteria[i] = new Act.Framework.Lookups.Criteria(JoiningOperator[i], LeftParens[i], RightParens[i], CriteriaField, SearchType[i], CriteriaValue);
						}
					}
					try
					{
						// The caller's last joining operator is replaced with End, so the
						// expression always terminates. If the last slot is null, the resulting
						// exception is absorbed by the catch.
						Criteria[Criteria.Length - 1].LogicalOperator = LogicalOperator.End;
					}
					catch (Exception)
					{
						// Just in case it's readonly, I don't really care
					}
					sMessage = "Creating cLookup";
					// The same two true flags as in the single-field overload are passed here.
					ContactCriteriaLookup = ACTFM.Lookups.LookupContactsReplace(Criteria, true, true);
					sMessage = "Getting cList";
					if (SortCriteria is object)
					{
						ReturnList = ContactCriteriaLookup.GetContacts(SortCriteria);
					}
					else
					{
						ReturnList = ContactCriteriaLookup.GetContacts(null);
					}
					for (loopTo1 = Criteria.Length - 1, i = 0; i <= loopTo1; i++)
						sErrorString = Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject(Operators.ConcatenateObject(sErrorString + "Criteria(" + Conversions.ToString(i) + ") = New Criteria(" + JoiningOperator[i].ToString() + ", (" + LeftParens[i].ToString() + "), (" + RightParens[i].ToString() + "), " + FieldName[i] + ", " + SearchType[i].ToString() + ", ", FieldValue[i]), ")"), Constants.vbCrLf));
				}

				return ReturnList;
			}
			catch (Exception e)
			{
				// I know, this is ugly;  but it must be done in case there's a value in this
				// environment that doesnt' work according to the ACT! standards
				int loopTo2 = Criteria.Length - 1;
				// Builds a readable listing of every criterion, one per line, in the form
				// "Criteria(i) = New Criteria(...)", using the caller's arrays so the dialog shows
				// what was requested.
				for (i = 0; i <= loopTo2; i++)
					sErrorString = Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject(Operators.ConcatenateObject(sErrorString + "Criteria(" + Conversions.ToString(i) + ") = New Criteria(" + JoiningOperator[i].ToString() + ", (" + LeftParens[i].ToString() + "), (" + RightParens[i].ToString() + "), " + FieldName[i] + ", " + SearchType[i].ToString() + ", ", FieldValue[i]), ")"), Constants.vbCrLf));
				try
				{
					// The message box shows the error, the step from sMessage, the criteria
					// listing and the stack trace. If the box itself cannot be shown, the original
					// exception is thrown instead.
					Interaction.MsgBox("ACTGetContacts:  " + e.Message + Constants.vbCrLf + "Error occurred while " + sMessage + Constants.vbCrLf + sErrorString + Constants.vbCrLf + "There are " + Criteria.Length.ToString() + " criteria total." + Constants.vbCrLf + e.StackTrace);
				}
				catch (Exception)
				{
					throw e;
				}
			}

			// Reached only after an error has been reported in the dialog.
			return null;
		}


		/// <summary>
		/// Builds the lookup criteria for the passed variables
		/// </summary>
		/// <param name="FieldName">An array of ACTfIELDnAMES or dBfIELDnAMES to search for</param>
		/// <param name="FieldValue">An array of their assocated ACT!/FW compatible Values</param>
		/// <param name="JoiningOperator">An array of LogicalOperators to connect the field values</param>
		/// <param name="SearchType">An array of OperatorEnums to do the searching</param>
		/// <param name="LeftParens">An array counting the left parens in the searches</param>
		/// <param name="RightParens">An array counting the right parens in the searches</param>
		/// <returns>The Criteria array that can be passed to Lookup.LookupContactsReplace()</returns>
		public Act.Framework.Lookups.Criteria[] ACTGetContactsCriteria(string[] FieldName, object[] FieldValue, LogicalOperator[] JoiningOperator, OperatorEnum[] SearchType, byte[] LeftParens, byte[] RightParens, SortCriteria[] SortCriteria = null)
		{
			// Builds criteria the same way as the array overload of ACTGetContacts, with these
			// differences: there is no Contact ID shortcut, no GUID-to-string step, and the date
			// handling below applies to any non-Boolean field that has a descriptor.
			string sMessage = "Dimming Everything";
			Act.Framework.Lookups.CriteriaColumn CriteriaField = null;
			Act.Framework.Lookups.Criteria[] Criteria = new Act.Framework.Lookups.Criteria[FieldName.Length];
			string MyFieldName, MyTableName;
			int i;
			string sErrorString = "";

			try
			{
				sMessage = "Doing the for i = 0 stuff";
				{
					object CriteriaValue; 
					int loopTo = FieldName.Length - 1;
					for (i = 0; i <= loopTo; i++)
					{
						sMessage = "Getting MyFieldName and MyTableName for passed value:  " + Parser.GetString(FieldName[i]);
						CriteriaField = null;
						if (string.IsNullOrEmpty(Strings.Trim(Parser.GetString(FieldName[i]))))
						{
							return null;
						}
						if (!Parser.IsInStr(Parser.GetString(FieldName[i]), "Secondary ") & !(Strings.Mid(Parser.GetString(FieldName[i]), 1, 4) == "Any "))
						{
							// Get the criteria column for the field
							var TestField = (ContactFieldDescriptor)ACTGetDBFieldObject(Parser.GetString(FieldName[i]), "Contact", false, true);
							if ((TestField is object))
							{
								CriteriaField = ACTFM.Lookups.GetCriteriaColumn(TestField);
							}
							if ((CriteriaField is null))
							{
								MyFieldName = Parser.GetString(ACTGetDBFieldName(FieldName[i], "Contact", true, false, false));
								MyTableName = Parser.GetString(ACTGetDBTableName(FieldName[i], "Contact", true, false, false));
								sMessage = "Getting cColumn for " + MyTableName + "." + MyFieldName;
								CriteriaField = ACTFM.Lookups.GetCriteriaColumn(MyTableName, MyFieldName, true);
							}
							sMessage = "Setting lCriteria(" + Conversions.ToString(i) + ")";
							if (SearchType[i] == Act.Framework.Lookups.OperatorEnum.ContainsData | SearchType[i] == Act.Framework.Lookups.OperatorEnum.DoesNotContainData)
							{
								CriteriaValue = Act.Framework.Lookups.ValueEnum.ContainsData;
							}
							else if (Parser.GetString(FieldValue[i]).Trim().Length == 0)
							{
								CriteriaValue = Act.Framework.Lookups.ValueEnum.ContainsData;
								if (SearchType[i] != Act.Framework.Lookups.OperatorEnum.ContainsData)
								{
									SearchType[i] = Act.Framework.Lookups.OperatorEnum.DoesNotContainData;
								}
							}
							else
							{
								var l_ContactFieldDescriptor = TestField;
								if (l_ContactFieldDescriptor is object)
								{
									if (l_ContactFieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Boolean)
									{
										if (Parser.GetBool(FieldValue[i]))
										{
											CriteriaValue = Act.Framework.Lookups.ValueEnum.BooleanTrue;
										}
										else
										{
											CriteriaValue = Act.Framework.Lookups.ValueEnum.BooleanFalse;
										}
										try
										{
											FieldValue[i] = CriteriaValue;
										}
										catch (Exception)
										{
										}
									}
									else if (FieldValue[i] is DateTime | FieldValue[i] is DateTime)
									{
										CriteriaValue = Conversions.ToDate(FieldValue[i]).ToString();
									}
									else if (FieldValue[i] is string)
									{
										if (CriteriaField.Column.Length > 0)
										{
											CriteriaValue = Strings.Mid(Conversions.ToString(FieldValue[i]), 1, CriteriaField.Column.Length);
										}
										else
										{
											CriteriaValue = Conversions.ToString(FieldValue[i]);
										}
									}
									else if (CriteriaField.Column.Length > 0)
									{
										CriteriaValue = Strings.Mid(Conversions.ToString(FieldValue[i]), 1, CriteriaField.Column.Length);
									}
									else
									{
										CriteriaValue = Parser.GetString(FieldValue[i]);
									}
								}
								else
								{
									CriteriaValue = "[SKIPME]";
								}
							}
						}
						else
						{
							foreach (Act.Framework.Lookups.CriteriaColumn SecondaryColumn in ACTGetSecondaryLookupFields())
							{
								if (SecondaryColumn.DisplayName.ToUpper() == FieldName[i].ToUpper() | SecondaryColumn.Column.Name.ToUpper() == FieldName[i].ToUpper())
								{
									CriteriaField = SecondaryColumn;
									break;
								}
							}

							CriteriaValue = Parser.GetString(FieldValue[i]);
						}
						// Unlike ACTGetContacts, only the skip marker is checked, so a secondary
						// name with no matching column still produces a criterion whose column is
						// null.
						if (Parser.GetString(CriteriaValue) != "[SKIPME]")
						{
							Criteria[i] = new Act.Framework.Lookups.Criteria(JoiningOperator[i], LeftParens[i], RightParens[i], CriteriaField, SearchType[i], CriteriaValue);
						}
					}
				}
				try
				{
					Criteria[Criteria.Length - 1].LogicalOperator = LogicalOperator.End;
				}
				catch (Exception)
				{
					// Just in case it's readonly, I don't really care
				}
				// The array can be passed straight to Lookups.LookupContactsReplace, and
				// SortCriteria plays no part in building it.
				return Criteria;
			}
			catch (Exception e)
			{
				// I know, this is ugly;  but it must be done in case there's a value in this
				// environment that doesnt' work according to the ACT! standards
				int loopTo1 = Criteria.Length - 1;
				for (i = 0; i <= loopTo1; i++)
					sErrorString = Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject(Operators.ConcatenateObject(sErrorString + "Criteria(" + Conversions.ToString(i) + ") = New Criteria(" + JoiningOperator[i].ToString() + ", (" + LeftParens[i].ToString() + "), (" + RightParens[i].ToString() + "), " + FieldName[i] + ", " + SearchType[i].ToString() + ", ", FieldValue[i]), ")"), Constants.vbCrLf));
				try
				{
					Interaction.MsgBox("ACTGetContacts:  " + e.Message + Constants.vbCrLf + "Error occurred while " + sMessage + Constants.vbCrLf + sErrorString + Constants.vbCrLf + "There are " + Criteria.Length.ToString() + " criteria total." + Constants.vbCrLf + e.StackTrace);
				}
				catch (Exception)
				{
					throw e;
				}
			}

			return null;
		}


		/// <summary>
		/// Returns a contact list from searching using a string with XML for criteria
		/// </summary>
		/// <param name="TheXML">The XML string, in a format as is given to Act. Includes Criteria elements as well as Field, Operator, LogicalOperator and Value childnodes</param>
		/// <returns></returns>
		public Act.Framework.Contacts.ContactList ACTGetContactsXML(string TheXML)
		{
			var ds = new DataSet();
			// DTD processing is ignored and no resolver is set, so the reader fetches no external
			// entities. DataSet infers the table layout from the elements.
			ds.ReadXml(XmlReader.Create(Parser.StringToStream(TheXML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
			// XML with no elements that map to a table yields no search and returns null.
			if (ds.Tables.Count == 0)
			{
				return null;
			}
			var dt = ds.Tables[0];
			// Each row of the first inferred table is one criterion, read by column position: 0 is
			// the left parentheses, 2 the field, 3 the operator, 4 the value, 5 the right
			// parentheses and 6 the logical operator.
			int MyCount = dt.Rows.Count;
			var DR = default(DataRow);
			int i;
			var FieldNames = new string[MyCount];
			var Values = new object[MyCount];
			var JoiningOperators = new LogicalOperator[MyCount];
			var SearchTypes = new OperatorEnum[MyCount];
			var LeftParens = new byte[MyCount];
			var RightParens = new byte[MyCount];
			{
				var withBlock = dt;
				int loopTo = MyCount - 1;
				for (i = 0; i <= loopTo; i++)
				{
					DR = withBlock.Rows[i];
					FieldNames[i] = Conversions.ToString(DR[2]);
					Values[i] = DR[4];
					// Missing or non-string cells become "" and match no case. Matching is
					// case-sensitive, and any unlisted text leaves the array's default value in
					// place.
					switch (DR[6] as string ?? "")
					{
						case "And":
						{
							JoiningOperators[i] = Act.Framework.Lookups.LogicalOperator.And;
							break;
						}

						case "Or":
						{
							JoiningOperators[i] = Act.Framework.Lookups.LogicalOperator.Or;
							break;
						}

						case "End":
						{
							JoiningOperators[i] = Act.Framework.Lookups.LogicalOperator.End;
							break;
						}
					}

					switch (DR[3] as string ?? "")
					{
						case "Between":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.Between;
							break;
						}

						case "Contains":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.Contains;
							break;
						}

						case "Contains Data":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.ContainsData;
							break;
						}

						case "Does Not Contain Data":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.DoesNotContainData;
							break;
						}

						case "Ends With":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.EndsWith;
							break;
						}

						case "Equal To":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.EqualTo;
							break;
						}

						case "Greater Than":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.GreaterThan;
							break;
						}

						// Both capitalizations of "or" are accepted for the compound operator
						// names, and the bracketed "[days]" forms map to the same operators as the
						// plain ones.
						case "Greater Than Or Equal To":
						case "Greater Than or Equal To":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.GreaterThanOrEqualTo;
							break;
						}

						case "Less Than":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.LessThan;
							break;
						}

						case "Less Than Or Equal To":
						case "Less Than or Equal To":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.LessThanOrEqualTo;
							break;
						}

						case "Not Equal To":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.DoesNotEqual;
							break;
						}

						case "On Or After":
						case "On or After":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.OnOrAfter;
							break;
						}

						case "On Or Before":
						case "On or Before":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.OnOrBefore;
							break;
						}

						case "Starts With":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.StartsWith;
							break;
						}

						case "Within Last":
						case "Within Last [days]":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.WithinLastXDays;
							break;
						}

						case "Within Next":
						case "Within Next [days]":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.WithinNextXDays;
							break;
						}

						case "Older Than":
						case "Older Than [days]":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.OlderThanXDays;
							break;
						}

						case "After Next":
						case "After Next [days]":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.AfterNext;
							break;
						}

						case "Month Equals":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.MonthEqualTo;
							break;
						}

						case "Day Equals":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.DayEqualTo;
							break;
						}

						case "Year Equals":
						{
							SearchTypes[i] = Act.Framework.Lookups.OperatorEnum.YearEqualTo;
							break;
						}
					}
					// The parenthesis counts are the lengths of the parenthesis text, so "(("
					// gives 2. A length above 255 makes ToByte throw.
					LeftParens[i] = Conversions.ToByte(Conversions.ToString(DR[0]).Length);
					RightParens[i] = Conversions.ToByte(Conversions.ToString(DR[5]).Length);
				}
			}
			// Searches with no sort. The array overload then forces the last joining operator to
			// End regardless of the XML.
			return ACTGetContacts(FieldNames, Values, JoiningOperators, SearchTypes, LeftParens, RightParens, null);
		}

		/// <summary>
		/// Returns the fields that correspond to a secondary contact lookup in ACT!
		/// </summary>
		/// <returns></returns>
		public Act.Framework.Lookups.CriteriaColumn[] ACTGetSecondaryLookupFields()
		{
			// Lists the Contact entity's lookup columns and keeps those whose display name
			// contains "Secondary" or "Any" according to Parser.IsInStr. The list is queried again
			// on every call.
			var ACTEntity = (Entity)ACTFM.SchemaMetaData.EntityByName["CONTACT"];

			Act.Framework.Lookups.CriteriaColumn[] templist;
			templist = ACTFM.Lookups.GetColumnsByEntity(ACTEntity);
			var OutList = new System.Collections.Generic.List<Act.Framework.Lookups.CriteriaColumn>();
			for (int i = 0, loopTo = templist.Length - 1; i <= loopTo; i++)
			{
				if (Parser.IsInStr(templist[i].DisplayName, "Secondary") | Parser.IsInStr(templist[i].DisplayName, "Any"))
				{
					OutList.Add(templist[i]);
				}
			}
			return OutList.ToArray();
		}

		/// <summary>
		/// Gets an array of Contact objects matching the given email
		/// </summary>
		/// <param name="EmailAddresses">An array of strings of email addresses to search</param>
		/// <param name="ReturnList">Not used</param>
		/// <param name="IncludeUsers">Not used</param>
		/// <param name="IncludeSecondary">Should the lookup include Secondary Emails?</param>
		/// <returns>A ContactList class that you can get contacts from.</returns>
		internal object ACTGetContactsByEmail(string[] EmailAddresses, bool ReturnList, bool IncludeUsers, bool @IncludeSecondary)
		{
			// Copies the array into an ArrayList and delegates to the ArrayList overload with the
			// same flags.
			var EmailList = new ArrayList();
			int i;
			int loopTo = EmailAddresses.Length - 1;
			for (i = 0; i <= loopTo; i++)
				EmailList.Add(EmailAddresses[i]);
			return ACTGetContactsByEmail(EmailList, ReturnList, IncludeUsers, @IncludeSecondary);
		}

		/// <summary>
		/// Gets an array of Contact objects matching the given email
		/// </summary>
		/// <param name="EmailAddresses">An array of strings of email addresses to search</param>
		/// <param name="ReturnList">Not used</param>
		/// <param name="IncludeUsers">Not used</param>
		/// <param name="IncludeSecondary">Should the lookup include Secondary Emails?</param>
		/// <returns>A ContactList class that you can get contacts from.</returns>
		internal object ACTGetContactsByEmail(ArrayList EmailAddresses, bool ReturnList, bool IncludeUsers, bool @IncludeSecondary)
		{
			// A null list is treated as empty.
			if ((EmailAddresses is null))
			{
				EmailAddresses = new ArrayList();
			}
			try
			{
				var Fields = ACTGetEmailFieldsForEntity(EntityType.Contact);
				int i, j;
				int r = 0;
				// n is the last index of the criteria arrays: one entry per email field per
				// address, plus one per address when secondary emails are included. With 2 fields
				// and 3 addresses n is 5 (six slots), or 8 (nine slots) with IncludeSecondary.
				int n = Fields.Count * EmailAddresses.Count - 1;
				if (@IncludeSecondary)
				{
					n += EmailAddresses.Count;
				}
				var FieldNames = new List<string>();
				var Values = new List<string>();
				var jOps = new LogicalOperator[n + 1];
				var SearchTypes = new OperatorEnum[n + 1];
				var LeftParens = new byte[n + 1];
				var RightParens = new byte[n + 1];
				int loopTo = Fields.Count - 1;
				// Entries are added field by field, each field paired with every address, all
				// OR-joined equality tests without parentheses. Index r and the FieldNames and
				// Values lists therefore stay aligned.
				for (i = 0; i <= loopTo; i++)
				{
					int loopTo1 = EmailAddresses.Count - 1;
					for (j = 0; j <= loopTo1; j++)
					{
						FieldNames.Add(((Act.Framework.MutableEntities.MutableEntityFieldDescriptor)Fields[i]).DisplayName.ToString());
						Values.Add(Conversions.ToString(EmailAddresses[j]));
						jOps[r] = Act.Framework.Lookups.LogicalOperator.Or;
						SearchTypes[r] = Act.Framework.Lookups.OperatorEnum.EqualTo;
						LeftParens[r] = 0;
						RightParens[r] = 0;
						r += 1;
					}
				}
				if (@IncludeSecondary)
				{
					CriteriaColumn SecField = null;
					// The first secondary column whose data type is EmailAddress is used. If there
					// is none, SecField stays null and reading its DisplayName throws, and the
					// catch rethrows that exception.
					int loopTo2 = ACTGetSecondaryLookupFields().Length - 1;
					for (i = 0; i <= loopTo2; i++)
					{
						if (ACTGetSecondaryLookupFields()[i].Column.DataType.DataTypeEnum == DataTypeEnum.EmailAddress)
						{
							SecField = ACTGetSecondaryLookupFields()[i];
							break;
						}
					}
					int loopTo3 = EmailAddresses.Count - 1;
					for (i = 0; i <= loopTo3; i++)
					{
						// ii places the secondary entries in the last slots, in address order.
						// With 3 addresses and n = 8, i = 0, 1 and 2 map to 6, 7 and 8, matching
						// the order in which the lists grow.
						int ii = n - (EmailAddresses.Count - 1 - i);
						FieldNames.Add(SecField.DisplayName.ToString());
						Values.Add(Conversions.ToString(EmailAddresses[i]));
						jOps[ii] = Act.Framework.Lookups.LogicalOperator.Or;
						SearchTypes[ii] = Act.Framework.Lookups.OperatorEnum.EqualTo;
						LeftParens[ii] = 0;
						RightParens[ii] = 0;
					}
				}
				// With no addresses and IncludeSecondary off, n is -1, the arrays are empty and
				// this index throws. Otherwise the final OR is replaced with End.
				jOps[jOps.Length - 1] = Act.Framework.Lookups.LogicalOperator.End;
				// The ContactList is returned typed as object, and the array overload replaces the
				// last joining operator again.
				return ACTGetContacts(FieldNames.ToArray(), Values.ToArray(), jOps, SearchTypes, LeftParens, RightParens);
			}
			catch (Exception e)
			{
				throw e;
			}
		}
	}
}
