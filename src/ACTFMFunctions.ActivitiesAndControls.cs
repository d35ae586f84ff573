/*
 * Wraps the Act! framework object given to the constructor to create activities and to find the
 * on-screen control for a database field. The two activity builders attach contacts, companies,
 * groups and opportunities, resolve user names to calendar delegate grantors, set priority, save,
 * and then poll until the saved activity can be read back. The cached user array MyUsers is shared
 * by the activity methods and loaded on first use. Control lookup reads the current layout file to
 * learn a field's control name and its parent container name, then searches ControlArray, so
 * LoadControls must run before FindControl or ACTGetControlForField can find anything.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.Shared.Collections;
using Act.Data;
using Act.Framework.Activities;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.Notes;
using Act.Framework.SupplementalFiles;
using Act.Framework.ComponentModel;
using Microsoft.VisualBasic;
using System.Windows.Forms;

namespace ACTFMFunctions
{
	public partial class ACTFMFunctions
	{
		/// <summary>
		/// Every method below reads the framework through the stored ACTFM field.
		/// </summary>
		public ACTFMFunctions(Act.Framework.ActFramework ACTFM)
		{
			this.ACTFM = ACTFM;
		}

		public Activity ACTCreateActivityReturnActivity2(ContactList  Contacts, Act.Framework.Companies.CompanyList Companies,Act.Framework.Groups.GroupList Groups, DateTime StartDateTime, DateTime EndDateTime, ActivityType ActivityType, string Regarding, bool AvoidSchedulingDuplicates, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", string RecordManager = "", string ScheduledFor = "", bool IsPrivate = false, string Location = "", string Priority = "Low", Act.Framework.Users.User ScheduledForUser = null, Act.Framework.Users.User RecordManagerUser = null, Act.Framework.Opportunities.OpportunityList Opps = null, string AttachmentPath = "")
		{
			if (AvoidSchedulingDuplicates)
			{
				// Joins the IDs of all passed contacts, companies, groups and opportunities into
				// one quoted, comma-separated list, for example "'id1', 'id2'" for two contacts.
				System.Text.StringBuilder IDString = new System.Text.StringBuilder();
				if (Contacts != null)
				{
					for (int x = 0; x <= Contacts.Count - 1; x++)
					{
						if (IDString.Length > 0)
						{
							IDString.Append(", ");
						}
						IDString.Append("'" + Contacts[x].ID.ToString() + "'");
					}
				}
				if (Companies != null)
				{
					for (int x = 0; x <= Companies.Count - 1; x++)
					{
						if (IDString.Length > 0)
						{
							IDString.Append(", ");
						}
						IDString.Append("'" + Companies[x].ID.ToString() + "'");
					}
				}
				if (Groups != null)
				{
					for (int x = 0; x <= Groups.Count - 1; x++)
					{
						if (IDString.Length > 0)
						{
							IDString.Append(", ");
						}
						IDString.Append("'" + Groups[x].ID.ToString() + "'");
					}
				}
				if (Opps != null)
				{
					for (int x = 0; x <= Opps.Count - 1; x++)
					{
						if (IDString.Length > 0)
						{
							IDString.Append(", ");
						}
						IDString.Append("'" + Opps[x].ID.ToString() + "'");
					}
				}
				// The same combined list goes into each of the four IN clauses, so the statement
				// selects activities linked to any passed record through any of the four link
				// tables.
				string SQLstmt = "SELECT * FROM TBL_ACTIVITY WHERE ACTIVITYID IN (\r\n" + "SELECT ACTIVITYID FROM TBL_CONTACT_ACTIVITY WHERE CONTACTID IN (" + IDString.ToString() + ")\r\n" + "UNION\r\n" + "SELECT ACTIVITYID FROM TBL_COMPANY_ACTIVITY WHERE COMPANYID IN (" + IDString.ToString() + ")\r\n" + "UNION\r\n" + "SELECT ACTIVITYID FROM TBL_GROUP_ACTIVITY WHERE GROUPID IN (" + IDString.ToString() + ")\r\n" + "UNION\r\n" + "SELECT ACTIVITYID FROM TBL_OPPORTUNITY_ACTIVITY WHERE OPPORTUNITYID IN (" + IDString.ToString() + ")\r\n" + ")";
			}
			else
			{
				// Without duplicate avoidance the call goes straight to the main builder, with
				// every argument except AvoidSchedulingDuplicates passed through unchanged.
				return ACTCreateActivityReturnActivity(Contacts, Companies, Groups, StartDateTime, EndDateTime, ActivityType, Regarding, IsTimeless, IsAlarmed, AlarmLeadMinutes, Details, RecordManager, ScheduledFor, IsPrivate, Location, Priority, ScheduledForUser, RecordManagerUser, Opps, AttachmentPath);
			}
			return null;
		}
		
		/// <summary>
		///  This function creates a new activity
		/// </summary>
		public Activity ACTCreateActivityReturnActivity(ContactList Contacts, Act.Framework.Companies.CompanyList Companies, Act.Framework.Groups.GroupList Groups, DateTime StartDateTime, DateTime EndDateTime, ActivityType ActivityType, string Regarding, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", string RecordManager = "", string ScheduledFor = "", bool IsPrivate = false, string Location = "", string Priority = "Low", Act.Framework.Users.User ScheduledForUser = null, Act.Framework.Users.User RecordManagerUser = null, Act.Framework.Opportunities.OpportunityList Opps = null, string AttachmentPath = "")
		{
			// The template is created outside the try block, and every later step is inside it, so
			// a failure in any of them is reported by the message box at the end.
			ActivityTemplate ac = ACTFM.Activities.CreateActivity();

			try
			{

				// ========== ADD ATTACHMENT

				Attachment Att = null;

				// An attachment is added only when the path is non-empty and the file exists. A
				// missing file is skipped without notice, and a null path throws and is reported
				// through the message box.
				if (AttachmentPath.Length > 0)
				{
					if (System.IO.File.Exists(AttachmentPath))
					{
						Att = ACTFM.SupplementalFileManager.CreateAttachment(AttachmentMate.Activity, AttachmentPath, Parser.JustTheFilename(AttachmentPath), false);
					}
					if (Att != null)
					{
						ac.Attachment = Att;
					}
				}


				// ========== BUILD THE ACTIVITY

				ac.Regarding = Parser.GetString(Regarding);  // if not specified this will be used by default as the display/scoreboard name
				ac.OccurTime = StartDateTime;
				ac.OccurEndTime = EndDateTime;

				//  set the activity type, this will default to "to-do" if none is given
				ac.Type = ActivityType;
				// A null activity type falls back to the standard To-Do type.
				if (ac.Type == null)
				{
					ac.Type = ACTFM.Activities.GetActivityType(StandardActivityType.ToDo);
				}

				ac.IsTimeless = IsTimeless;

				// Lead minutes are applied only when the alarm is on. Otherwise AlarmLeadMinutes
				// is ignored.
				if (IsAlarmed)
				{
					ac.IsAlarmed = true;
					ac.LeadMinutes = AlarmLeadMinutes;
				}

				// Both grantors are filled in further down. recordManagerGrantor decides whether
				// the record manager ID is applied, and organizer becomes ac.Organizer and
				// supplies the fallback contact.
				Act.Framework.CalendarDelegates.CalendarDelegateGrantor recordManagerGrantor = null;
				Act.Framework.CalendarDelegates.CalendarDelegateGrantor organizer = null;
				try
				{
				}
				catch (Exception)
				{
				}

				string lScheduledFor = "";

				// An explicit ScheduledForUser wins. Otherwise the whole ScheduledFor string is
				// looked up, and any failure leaves lScheduledFor empty for the list handling
				// below.
				if (ScheduledForUser == null)
				{
					try
					{
						lScheduledFor = ACTGetUser(ScheduledFor).DisplayName;
					}
					catch (Exception)
					{
					}
				}
				else
				{
					lScheduledFor = ScheduledForUser.DisplayName;
				}

				// V1.0.0.12
				string[] AssignTo = null;
				// When the lookup failed, ScheduledFor may be a list. Semicolons are checked
				// before commas, so "userA;userB" gives AssignTo ["userA","userB"] and
				// lScheduledFor "userA".
				if (lScheduledFor.Length < 1)
				{
					if (Parser.IsInStr(ScheduledFor, ";"))
					{
						AssignTo = ScheduledFor.Split(';');
						lScheduledFor = AssignTo[0];
					}
					else if (Parser.IsInStr(ScheduledFor, ","))
					{
						AssignTo = ScheduledFor.Split(',');
						lScheduledFor = AssignTo[0];
					}
					else
					{
						lScheduledFor = ScheduledFor;
					}

					// Falls back in this order: ACTGetUser on the first entry, the framework user
					// lookup, ACTGetUser on the whole string, and finally the current user's
					// display name.
					try
					{
						lScheduledFor = ACTGetUser(lScheduledFor).DisplayName;
					}
					catch (Exception)
					{
						try
						{
							lScheduledFor = ACTFM.Users.GetUser(lScheduledFor).DisplayName;
						}
						catch (Exception)
						{
							try
							{
								lScheduledFor = ACTGetUser(ScheduledFor).DisplayName;
							}
							catch (Exception)
							{
								lScheduledFor = ACTFM.CurrentUser.DisplayName;
							}
						}
					}
				}

				ScheduledFor = lScheduledFor;  // This is weird, but the rest of the code expects a lookup value

				// MyUsers is a shared cache loaded on first use, so later calls reuse the same
				// user array.
				if (MyUsers == null)
				{
					MyUsers = ACTFM.Users.Users;
				}

				// Entries after the first in a split list become extra activity contacts and are
				// not treated as users to schedule for.
				if (AssignTo != null && AssignTo.Length > 1)
				{
					// Add extra users to the main contactlist
					List<Act.Framework.Contacts.Contact> Additional = new List<Act.Framework.Contacts.Contact>();
					for (int x = 1; x <= AssignTo.Length - 1; x++)
					{
						bool IsUser = false;
						// Each entry is compared, trimmed and upper-cased, with every user's
						// logon, ID text and own-record full name. The first match adds that
						// user's contact record.
						for (int u = 0; u <= MyUsers.Length - 1; u++)
						{
							Contact c = ACTFM.Contacts.GetContactsByID(null, MyUsers[u].MyRecord)[0];

							if (MyUsers[u].UserLogOn.Trim().ToUpper() == AssignTo[x].Trim().ToUpper() || MyUsers[u].ID.ToString().ToUpper() == AssignTo[x].Trim().ToUpper() || c.FullName.Trim().ToUpper() == AssignTo[x].Trim().ToUpper())
							{
								Additional.Add(c);
								IsUser = true;
								break;
							}
						}
						if (IsUser == false)
						{
							// Entries that match no user are tried as a contact name, then as a
							// contact Guid. An entry that fails both is dropped silently.
							Contact c = ACTGetContact("Contact", AssignTo[x].Trim());
							if (c == null)
							{
								try
								{
									c = ACTFM.Contacts.GetContactsByID(null, new Guid(AssignTo[x]))[0];
								}
								catch (Exception)
								{
									c = null; // maybe it is a company, or maybe we should report the error, for now no message is displayed.
								}
							}
							if (c != null)
							{
								Additional.Add(c);
							}
						}
					}

					// The passed contacts and the extra ones are merged by ID and re-fetched, so
					// Contacts is replaced by a new list.
					List<Guid> IDs = new List<Guid>();
					if (Contacts != null)
					{
						for (int c = 0; c <= Contacts.Count - 1; c++)
						{
							IDs.Add(Contacts[c].ID);
						}
					}
					for (int c = 0; c <= Additional.Count - 1; c++)
					{
						IDs.Add(Additional[c].ID);
					}
					Contacts = ACTFM.Contacts.GetContactsByID(null, IDs.ToArray());
				}

				if (Contacts != null)
				{
					for (int x = 0; x <= Contacts.Count - 1; x++)
					{
						ac.ActivityContacts.Add(Contacts[x]);
					}
				}

				ActivityPriority ap = null;
				// The priority matches either by its ID text or by name, ignoring case, so "high"
				// finds a priority named "High". An empty or unmatched value falls back to Medium.
				if (Parser.GetString(Priority).Trim().Length > 0)
				{
					ActivityPriority[] PrioArray = ACTFM.Activities.GetActivityPriorities(true);
					for (int x = 0; x <= PrioArray.Length - 1; x++)
					{
						if (PrioArray[x].Id.ToString() == Priority || PrioArray[x].Name.ToUpper().Trim() == Priority.ToUpper().Trim())
						{
							ap = PrioArray[x];
							break;
						}
					}
				}
				if (ap == null)
				{
					ap = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.Medium);
				}

				// Starts as the empty Guid. It is set only when a record manager is found.
				Guid RecordManagerID = new Guid();

				if (MyUsers == null)
				{
					MyUsers = ACTFM.Users.Users;
				}

				// V1.0.0.12
				// Get the delegates

				if (RecordManagerUser == null)
				{
					// The record manager is matched by display name, logon or ID text. The first
					// matching user supplies both the grantor and the ID.
					for (int u = 0; u <= MyUsers.Length - 1; u++)
					{
						// RecordManagerID is still an empty Guid here, so the last comparison matches a
						// user only if their ID string equals the empty Guid's text.
						if (MyUsers[u].DisplayName.Trim().ToUpper() == RecordManager.Trim().ToUpper() || MyUsers[u].UserLogOn.Trim().ToUpper() == RecordManager.Trim().ToUpper() || MyUsers[u].ID.ToString().ToUpper() == RecordManager.ToUpper() || MyUsers[u].ID.ToString().ToUpper() == Parser.GetString(RecordManagerID).ToUpper())
						{
							recordManagerGrantor = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(MyUsers[u].ID);
							RecordManagerID = MyUsers[u].ID;
							break;
						}
					}

					// ScheduledFor by now holds a resolved display name, so this search normally
					// matches by display name.
					for (int u = 0; u <= MyUsers.Length - 1; u++)
					{
						if (MyUsers[u].DisplayName.Trim().ToUpper() == ScheduledFor.Trim().ToUpper() || MyUsers[u].UserLogOn.Trim().ToUpper() == ScheduledFor.Trim().ToUpper() || MyUsers[u].ID.ToString().ToUpper() == ScheduledFor.ToUpper() || MyUsers[u].ID.ToString().ToUpper() == ScheduledFor.ToUpper())
						{
							organizer = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(MyUsers[u].ID);
							break;
						}
					}
				}
				else
				{
					// Assigned to someone
					RecordManagerID = RecordManagerUser.ID;
					// Nothing has assigned organizer on this branch, so the record manager's
					// grantor always becomes the organizer here, unless the ScheduledFor search
					// below replaces it.
					if (organizer == null)
					{
						organizer = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(RecordManagerID);
					}
					recordManagerGrantor = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(RecordManagerID);
				}

				// Runs on both branches. A user matching ScheduledFor overrides any organizer
				// chosen above.
				if (ScheduledFor.Trim().Length > 0)
				{
					for (int u = 0; u <= MyUsers.Length - 1; u++)
					{
						if (MyUsers[u].DisplayName.Trim().ToUpper() == ScheduledFor.Trim().ToUpper() || MyUsers[u].UserLogOn.Trim().ToUpper() == ScheduledFor.Trim().ToUpper() || MyUsers[u].ID.ToString().ToUpper() == ScheduledFor.ToUpper() || MyUsers[u].ID.ToString().ToUpper() == ScheduledFor.ToUpper())
						{
							organizer = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(MyUsers[u].ID);
							break;
						}
					}
				}

				// The template keeps its own organizer when no grantor was found.
				if (organizer != null)
				{
					ac.Organizer = organizer;
				}

				// in some cases, the RS120.ocx control (used for web) was causing this pointer to not be properly assigned.  However using this "try" still
				// achieves the same results on the "client" side
				if (recordManagerGrantor != null)
				{
					try
					{
						ac.SetRecordManagerID(RecordManagerID);
					}
					catch (Exception)
					{
					}
				}

				if (ap != null)
				{
					ac.Priority = ap;
				}

				ac.Location = Location;
				ac.IsPrivate = IsPrivate;

				// Null groups, companies or opportunities are skipped. Errors while setting
				// opportunities are ignored, so the activity is still saved.
				if (Groups != null)
				{
					ac.SetGroups(Groups);
				}

				if (Companies != null)
				{
					ac.SetCompanies(Companies);
				}

				// V1.0.0.15
				try
				{
					if (Opps != null)
					{
						ac.SetOpportunities(Opps);
					}
				}
				catch (Exception)
				{
				}

				ac.Details = Details;

				try
				{
					int C = Groups.Count;
				}
				catch (Exception)
				{
				}

				try
				{
					int C = Companies.Count;
				}
				catch (Exception)
				{
				}

				// An activity with no contacts gets one: the organizer's contact record, or else
				// the current user's own record.
				if (ac.ActivityContacts.Count == 0)
				{
					// We need to ensure that these activities are always associated

					if (organizer != null)
					{
						ac.ActivityContacts.Add(ACTFM.Contacts.GetContactsByID(null, organizer.ContactId)[0]);
					}
					else
					{
						ac.ActivityContacts.Add(ACTFM.Contacts.GetContactsByID(null, ACTFM.CurrentUser.MyRecord)[0]);
					}
				}

				// Saves the activity. The saved instance is then read back by activity ID.
				ac.Update();
				// Wait for it to actually update

				int R = 0;
				bool Done = false;
				Activity ACT = null;

				// Tries at most 11 times (R from 0 to 10) with a 250 ms pause after each failure,
				// about 2.75 seconds in all. If every try fails, ACT stays null and null is
				// returned.
				while (R <= 10 & Done == false)
				{
					try
					{
						ACT = ACTFM.Activities.GetActivityInstancesByActivityId(ac.ActivityId)[0];
						Done = true;
					}
					catch (Exception)
					{
						R += 1;
						System.Threading.Thread.Sleep(250);
					}
				}
				return ACT;

			}
			catch (Exception ex)
			{
				// Any failure shows a message box with the error text and stack trace, then
				// returns null, which is the same result as a read-back that gave up.
				Microsoft.VisualBasic.Interaction.MsgBox("Error creating an activity.  Error returned was " + ex.Message + "\r\n\r\n" + ex.StackTrace);
				return null;
			}

		}

		/// <summary>
		/// Creating an Activity
		/// </summary>
		public bool ACTCreateActivity(Act.Framework.Contacts.ContactList Contacts, DateTime StartDateTime, DateTime EndDateTime, Act.Framework.Activities.ActivityType ActivityType, string Regarding, string Username, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", string Priority = "Medium", int Color = -16777216)
		{
			// Overload that schedules for a user named by display name. It uses the shared MyUsers
			// cache and returns no activity object.
			Act.Framework.CalendarDelegates.CalendarDelegateGrantor MyCDG = null;
			if (MyUsers == null)
			{
				MyUsers = ACTFM.Users.Users;
			}

			//  get the calendar delegate for this user to use when scheduling the activity
			foreach (Act.Framework.Users.User lUser in MyUsers)
			{
				if (string.Equals(lUser.DisplayName, Username, StringComparison.OrdinalIgnoreCase))
				{
					MyCDG = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(lUser.ID);
					break;
				}
			}


			// Username is matched to a display name ignoring case; when no user or grantor is
			// found, the activity is scheduled for the current user.
			Act.Framework.Activities.ActivityTemplate ac = ACTFM.Activities.CreateActivity(ActivityType, StartDateTime, EndDateTime, MyCDG == null ? ACTFM.CurrentUser.ID : MyCDG.Key);
			// Each contact in the list is linked to the activity before the other properties are
			// set.
			foreach (Act.Framework.Contacts.Contact c in Contacts)
			{
				ac.ActivityContacts.Add(c);
			}

			//  note that if no "Regarding" is specified, it will default to the first contact associated with the activity for display/scoreboard purposes
			ac.Regarding = Parser.GetString(Regarding);

			ac.IsTimeless = IsTimeless;

			//  create an alarm for this activity
			if (IsAlarmed)
			{
				ac.IsAlarmed = true;
				ac.LeadMinutes = AlarmLeadMinutes;
			}

			ac.Details = Details;

			// Only LOW, MEDIUM and HIGH, in any case, are recognised. Any other value leaves the
			// template's own priority unchanged.
			switch (Priority.ToUpper())
			{
				case "LOW":
					ac.Priority = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.Low);
					break;
				case "MEDIUM":
					ac.Priority = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.Medium);
					break;
				case "HIGH":
					ac.Priority = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.High);
					break;
			}

			// Color is a packed 32-bit ARGB integer turned into the banner colour.
			ac.BannerColor = System.Drawing.Color.FromArgb(Color);

			// Returns true after the save; failures reach the caller as exceptions rather than as
			// false.
			ac.Update();
			ac = null;
			return true;
		}

		/// <summary>
		/// Creating an Activity
		/// </summary>
		public bool ACTCreateActivity(Act.Framework.Contacts.Contact Contact, DateTime StartDateTime, DateTime EndDateTime, Act.Framework.Activities.StandardActivityType ActivityType, string Regarding, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", string RecordManager = "")
		{
			// Overload for a single contact that takes a standard type enum and resolves it to the
			// framework type by name.
			Act.Framework.Activities.ActivityTemplate ac = ACTFM.Activities.CreateActivity();
			Act.Framework.Activities.ActivityType objActivityType = null;


			ac.ActivityContacts.Add(Contact);

			//  note that if no "Regarding" is specified, it will default to the first contact associated with the activity for display/scoreboard purposes
			ac.Regarding = Parser.GetString(Regarding);

			ac.StartTime = StartDateTime;
			ac.EndTime = EndDateTime;

			switch (ActivityType)
			{
				case StandardActivityType.Call:
					objActivityType = ACTFM.Activities.GetActivityType("Call");
					break;
				case StandardActivityType.Meeting:
					objActivityType = ACTFM.Activities.GetActivityType("Meeting");
					break;
				case StandardActivityType.ToDo:
					objActivityType = ACTFM.Activities.GetActivityType("To-Do");
					break;
			}
			ac.Type = objActivityType;

			ac.IsTimeless = IsTimeless;

			//  create an alarm for this activity
			if (IsAlarmed)
			{
				ac.IsAlarmed = true;
				ac.LeadMinutes = AlarmLeadMinutes;
			}

			// allows creating an activity itself with a different record manager than the current context
			// we could set via the OWNERID field instead, but that will not yield any results on the "Activity Scheduled For" column within ACT!
			if (!string.IsNullOrEmpty(RecordManager))
			{
				ac.SetCreateUserID(ACTFM.Users.GetUser(RecordManager).ID);
			}

			ac.Details = Details;

			ac.Update();

			return true;
		}
		/// <summary>
		/// Matches a single character that is neither a digit nor an ASCII letter.
		/// </summary>
		private System.Text.RegularExpressions.Regex TextRegex = new System.Text.RegularExpressions.Regex("[^\\dA-Za-z]");

		//  internal cache of entities
		public Dictionary<Type, bool> dictECNPresence = new Dictionary<Type, bool>();

		/// <summary>
		/// Returns the control bound to a database field, or null when the layout file, the key, a
		/// matching tag or the control cannot be found. Every error is swallowed.
		/// </summary>
		public System.Windows.Forms.Control ACTGetControlForField(Act.UI.ActApplication actApp, Act.Framework.ComponentModel.DBFieldDescriptor Field)
		{
			System.Windows.Forms.Control ctrl = null;
			try
			{
				string sTableName = Field.TableName;
				string sFieldName = Field.ColumnName;
				// The layout file is searched for the Base64 text of the ASCII string
				// "TABLE.COLUMN", not for the plain field name.
				string sSearchKey = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(sTableName + "." + sFieldName));
				EntityType eEntityType = EntityType.Contact;
				// Not that this is particularly safe, but it works better than the ENTITY.TEST because that works down on the
				// actual field level. WE want it on the entire entity level, that is more better.
				if (sTableName.Contains("CONTACT"))
				{
					// Contact is the default, and the substring tests run in order, so a table
					// name containing both "CONTACT" and "COMPANY" resolves to Contact.
					eEntityType = EntityType.Contact;
				}
				else if (sTableName.Contains("COMPANY"))
				{
					eEntityType = EntityType.Company;
				}
				else if (sTableName.Contains("GROUP"))
				{
					eEntityType = EntityType.Group;
				}
				else if (sTableName.Contains("OPP"))
				{
					eEntityType = EntityType.Opportunity;
				}

				// ' Try to find the control based on the name. 
				// ' control name is based on title of html field block from act transform
				// ' so very important that it is unique in the layout xml 

				//  Locate the matching layout xml
				string Filename = "";
				// Contacts use the Card layout; each other entity uses the layout of its own type.
				switch (eEntityType)
				{
					case EntityType.Contact:
						Filename = actApp.UILayoutDesignerManager.GetCurrentLayout(Act.UI.LayoutDesigner.LayoutType.Card).fileName;
						break;
					case EntityType.Company:
						Filename = actApp.UILayoutDesignerManager.GetCurrentLayout(Act.UI.LayoutDesigner.LayoutType.Company).fileName;
						break;
					case EntityType.Group:
						Filename = actApp.UILayoutDesignerManager.GetCurrentLayout(Act.UI.LayoutDesigner.LayoutType.Group).fileName;
						break;
					case EntityType.Opportunity:
						Filename = actApp.UILayoutDesignerManager.GetCurrentLayout(Act.UI.LayoutDesigner.LayoutType.Opportunity).fileName;
						break;
				}

				// Without the layout file, ctrl stays null.
				if (System.IO.File.Exists(Filename))
				{
					string MyText = System.IO.File.ReadAllText(Filename);
					// s holds the layout text up to and including the key, so the last tags
					// matched in s are the ones that come before the field.
					int x = MyText.IndexOf(sSearchKey);

					string s = Strings.Mid(MyText, 1, x + sSearchKey.Length);

					System.Text.RegularExpressions.Regex rePickListControl = null;
					switch (eEntityType)
					{
						case EntityType.Contact:
							rePickListControl= new System.Text.RegularExpressions.Regex("\\<Object type=\"Act.UI.PickList.NuPickListControl, Act.UI.PickList\" name=\".*?\"\\>", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
							break;
						case EntityType.Company:
							rePickListControl= new System.Text.RegularExpressions.Regex("\\<Object type=\"Act.UI.PickList.CompanyPickListControl, Act.UI.PickList\" name=\".*?\"\\>", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
							break;
						case EntityType.Group:
							rePickListControl= new System.Text.RegularExpressions.Regex("\\<Object type=\"Act.UI.PickList.GroupPickListControl, Act.UI.PickList\" name=\".*?\"\\>", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
							break;
						case EntityType.Opportunity:
							rePickListControl= new System.Text.RegularExpressions.Regex("\\<Object type=\"Act.UI.PickList.OpportunityPickListControl, Act.UI.PickList\" name=\".*?\"\\>", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
							break;
					}

					// This finds all matches for the full path
					System.Text.RegularExpressions.MatchCollection matChildControl = rePickListControl.Matches(s);

					// Takes the last pick-list tag before the key. With no match the index is -1,
					// the exception is swallowed below, and null is returned.
					string sCode = matChildControl[matChildControl.Count - 1].Value;
					System.Text.RegularExpressions.Regex reName = new System.Text.RegularExpressions.Regex("name=\".*?\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

					// This gets the control name
					sCode = reName.Match(sCode).Value;
					// Strips the leading name=" (6 characters) and the closing quote: name="abc"
					// has length 10, so Mid from 7 for 3 gives abc.
					sCode = Strings.Mid(sCode, 7, sCode.Length - 7);

					// This finds all matches for the main container - we lock onto the matchcollection just before the
					// pickcode control - to find the panel control containing the pickcode control
					string sParentPanelControl = "";

					// The parent is the last Panel or TabPage opening tag before the key.
					System.Text.RegularExpressions.MatchCollection matParentControl = new System.Text.RegularExpressions.Regex("\\<Object type=\"Act.UI.Designer.Controls.Panel, Act.UI.Designer.Controls\" name=\".*?\"\\>|\\<Object type=\"System.Windows.Forms.TabPage, System.Windows.Forms, Version=.*?, Culture=neutral, PublicKeyToken=.*?\" name=\".*?\"\\>", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase).Matches(s);

					sParentPanelControl = matParentControl[matParentControl.Count - 1].Value;

					// This gets the parent control name
					sParentPanelControl = reName.Match(sParentPanelControl).Value;
					sParentPanelControl = Strings.Mid(sParentPanelControl, 7, sParentPanelControl.Length - 7);

					// and now we have the control names, we can find the control.

					Control c = FindControl(sParentPanelControl);
					if (c != null)
					{
						// The string indexer searches only the direct children of the parent and
						// gives null when none has that name.
						ctrl = c.Controls[sCode];
					}
				}
			}
			catch (Exception)
			{
			}
			return ctrl;
		}

		/// <summary>
		/// Replaces ControlArray with a fresh depth-first, parent-before-child list of every
		/// control under the application. Calling it again rebuilds the snapshot.
		/// </summary>
		public void LoadControls(Act.UI.ActApplication actapp)
		{
			ControlArray = new List<Control>();
			foreach (Control c in actapp.Controls)
			{
				ControlArray.Add(c);
				if (c.Controls.Count > 0)
				{
					rLoadControls(c);
				}
			}
		}

		/// <summary>
		/// Linear, case-sensitive search by name. The first match in load order wins, and null is
		/// returned when nothing matches.
		/// </summary>
		public Control FindControl(string ControlName)
		{
			int x;
			Control ReturnControl = null;
			for (x = 0; x <= ControlArray.Count - 1; x++)
			{
				try
				{
					if ((ControlArray[x].Name == ControlName))
					{
						ReturnControl = ControlArray[x];
						break;
					}
				}
				catch (Exception)
				{
				}

			}
			return ReturnControl;
		}

		/// <summary>
		/// Adds each child, then recurses into it. An error in one child's subtree is caught at
		/// that level, so its sibling controls are still added.
		/// </summary>
		public void rLoadControls(Control BaseControl)
		{
			try
			{
				foreach (Control c in BaseControl.Controls)
				{
					ControlArray.Add(c);
					try
					{
						if (c.Controls.Count > 0)
						{
							rLoadControls(c);
						}

					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
