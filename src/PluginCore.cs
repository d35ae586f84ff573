/*
 * Defines serializable holders for Act data: contact and group records that keep extra name/value
 * pairs in two parallel arrays, a field descriptor that records a requested name and object type
 * and keys itself by an MD5 hash, and a simple user holder. Every constructor except the
 * parameterless ACTField one builds its own ACTFMFunctions from the framework it is given.
 * ACTContact uses it to turn field names into database names, both when storing and when looking
 * up, so the two sides match. Values are stored as strings, and a name set twice keeps both
 * entries, with lookups returning the later one.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Act.Framework;
using Act.Framework.CustomEntities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.ComponentModel;
using Act.Framework.Users;
using Act.Data;
using Act.Framework.Lookups;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text;
using Keystroke.SQLFunctions;
using System.Media;
using Act.UI;


namespace ACTFMFunctions

{
	#region ACTContact
	/// <summary>
	/// Holds one contact's fixed properties plus any extra fields, where Values[i] belongs to
	/// Fields[i].
	/// </summary>
	[Serializable()]
	public class ACTContact
	{
		public string FirstName;
		public string LastName;
		public string FullName;
		public string Company;
		public string Address1;
		public string Address2;
		public string Address3;
		public string City;
		public string State;
		public string Zip;
		public string IDStatus;
		public string Phone;
		public string Mobile;
		public string Email;
		public string EditDate;
		public string CreateDate;
		public string[] Fields;
		public string[] Values;
		private ACTFMFunctions actfmFunctions;
		
		public ACTContact(ActFramework ACTFM)
		{
			actfmFunctions = new ACTFMFunctions(ACTFM);

		}

		/// <summary>
		/// Appends one pair and grows both arrays by one on each call, with no check for
		/// duplicates; for example, after two calls a third grows each array to length 3 and writes
		/// index 2.
		/// </summary>
		public void SetField(string FieldName, object FieldValue)
		{
			
			string[] s = new string[0];
			
			if (Fields != null)
			{
				s = new string[Fields.Length + 1];
				
				for (int x = 0; x < Fields.Length; x++)
				{
					s[x] = Fields[x];
				}
				
				Fields = new string[Fields.Length + 1];
				
				for (int x = 0; x < s.Length; x++)
				{
					Fields[x] = s[x];
				}
			}
			else 
			{
				Fields = new string[1];
			}
			
			// The Values copy reuses s, which was sized from Fields, so this relies on both arrays
			// having grown together through earlier calls.
			if (Values != null)
			{
				for (int x = 0; x < Values.Length; x++)
				{
					s[x] = Values[x];
				}
				
				Values = new string[Values.Length + 1];
				
				for (int x = 0; x < s.Length; x++)
				{
					Values[x] = s[x];
				}
			}
			else
			{
				Values = new string[1];
			}
			
			// The name is stored in the database form that ACTGetDBFieldName gives for the Contact
			// type, so GetField must translate the same way to find it.
			Fields[Fields.Length-1] = actfmFunctions.ACTGetDBFieldName(FieldName, "Contact", false, true, true);
			Values[Values.Length-1] = Conversions.ToString(FieldValue);
			
		}
		
		public string GetField(string FieldName)
		{
			
			// The name is translated as SetField translated it, and the value last stored under
			// it is returned, null when absent. It throws while Fields is still null, before any
			// SetField call.
			int i = Array.LastIndexOf(Fields, actfmFunctions.ACTGetDBFieldName(FieldName, "Contact", false, true, true));
			return i < 0 ? null : Values[i];
			
		}
		
		/// <summary>
		/// Counts stored pairs, repeated names included; Fields stays null until the first
		/// SetField, and until then this throws.
		/// </summary>
		public int FieldCount()
		{
			
			return Fields.Length;
			
		}
		
	}
	#endregion
	
	#region ACTField
	[Serializable()]
	public class ACTField
	{
		
		public string AliasName;
		public string RequestedName;
		public string RequestedObjectType;
		public string DisplayName;
		public string ColumnName;
		public string TableName;
		public int Length;
		public bool FoundInDB;
		public string ID;
		public DBFieldDescriptor Field;
		public CriteriaColumn CriteriaColumn;
		private object TheObject;
		private DBFieldDescriptor CustomFields;
		private ActFramework ACTFM;
		private ACTFMFunctions actfmFunctions;

		public ACTField()
		{
		}
		
		/// <summary>
		/// The type name is upper-cased, except that a custom sub-entity takes its entity name
		/// instead, so ID depends on the name, the type and the current database.
		/// </summary>
		public ACTField(ActFramework ACTFM, string FieldName, object ACTObject)
		{
			this.ACTFM = ACTFM;
			actfmFunctions = new ACTFMFunctions(ACTFM);
			this.RequestedName = FieldName;
			this.RequestedObjectType = Strings.UCase(ACTObject.GetType().Name);
			if (RequestedObjectType == "CUSTOMSUBENTITY")
				this.RequestedObjectType = ((CustomSubEntity)ACTObject).EntityName;
	
			this.ID = Parser.MD5(RequestedName + RequestedObjectType + ACTFM.CurrentDatabase);
			this.TheObject = ACTObject;
        }

        /// <summary>
        /// This ID leaves out the database, so it differs from the one the other constructor gives
        /// for the same name and type.
        /// </summary>
        public ACTField(ActFramework ACTFM, string FieldName, string Type)
        {
            this.ACTFM = ACTFM;
            actfmFunctions = new ACTFMFunctions(ACTFM);
            this.RequestedName = FieldName;
            this.RequestedObjectType = Strings.UCase(Type);
            this.ID = Parser.MD5(RequestedName + RequestedObjectType);
        }

        /// <summary>
        /// Hashes the ASCII bytes of Text; any character outside ASCII becomes a question mark
        /// before hashing.
        /// </summary>
        private string MD5(string Text)
		{
			return ByteArrayToString((new System.Security.Cryptography.MD5CryptoServiceProvider()).ComputeHash(System.Text.Encoding.ASCII.GetBytes(Text)));
		}
		
		/// <summary>
		/// Writes each byte as two upper-case hex digits, so 0x0A gives 0A and a 16-byte MD5 hash
		/// gives 32 characters.
		/// </summary>
		private string ByteArrayToString(byte[] arrInput)
		{
			int i;
			System.Text.StringBuilder sOutput = new System.Text.StringBuilder(arrInput.Length);
			for (i = 0; i <= arrInput.Length - 1; i++)
			{
				sOutput.Append(arrInput[i].ToString("X2"));
			}
			return sOutput.ToString();
		}
		
		
	}
	#endregion
	
	#region ACTGroup
	[Serializable()]
	public class ACTGroup{
		public string Name;
		public string Description;
		public string EditDate;
		public string CreateDate;
		public string[] Fields;
		public string[] Values;
		private ACTFMFunctions actfmFunctions;
		
		public ACTGroup(ActFramework ACTFM) 
		{
			actfmFunctions = new ACTFMFunctions(ACTFM);
		}

		/// <summary>
		/// Array.Resize creates the array when it is null, so the first call gives length 1; names
		/// are kept as given, not translated as in ACTContact.
		/// </summary>
		public void SetField(string FieldName, object FieldValue)
		{
			
			Array.Resize(ref Fields, (Fields == null ? 0 : Fields.Length) + 1);
			Array.Resize(ref Values, (Values == null ? 0 : Values.Length) + 1);
			
			Fields[Fields.Length-1] = FieldName;
			Values[Values.Length-1] = Conversions.ToString(FieldValue);
			
		}
		
		public string GetField(string FieldName)
		{
			
			// This returns the value last stored under the name, the one ACTCreateGroup writes. A
			// name not found gives null.
			int i = Array.LastIndexOf(Fields, FieldName);
			return i < 0 ? null : Values[i];
			
		}
		
		public int FieldCount()
		{
			
			return Fields.Length;
			
		}
		
	}
	#endregion
	
	#region ACTUser
	/// <summary>
	/// Keeps a framework user with its ID, login and display name, each exposed through a
	/// read-write property.
	/// </summary>
	class ACTUser
	{
		private User objUser;
		private Guid guidUserID;
		private string strUserLogin;
		private string strDisplayName;
		private ACTFMFunctions actfmFunctions;

		public ACTUser(ActFramework ACTFM, User User, Guid UserID, string UserLogin, string DisplayName)
		{
			actfmFunctions = new ACTFMFunctions(ACTFM);
			this.objUser = User;
			this.guidUserID = UserID;
			this.strUserLogin = UserLogin;
			this.strDisplayName = DisplayName;
			
		}
		
		public User User
		{
			get
			{
				return objUser;
			}
			
			set
			{
				objUser = value;
			}
		}

		public Guid UserID
		{
			get
			{
				return guidUserID;
			}
			
			set
			{
				guidUserID = value;
			}
		}
		
		public string UserLogin
		{
			get
			{
				return strUserLogin;
			}
			
			set
			{
				strUserLogin = value;
			}
		}
		
		public string DisplayName
		{
			get
			{
				return strDisplayName;
			}
			
			set
			{
				strDisplayName = value;
			}
			
		}
		
	}
	#endregion

	

}
