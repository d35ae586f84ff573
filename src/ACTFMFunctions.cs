/*
 * Creates ACT! calendar activities through the framework session in ACTFM, and one method returns
 * an unsaved activity template. Each method takes a template from ACTFM.Activities.CreateActivity
 * and adds contacts, times, type, alarm, details and, depending on the overload, priority, banner
 * colour, location, privacy, an attachment, companies, groups, opportunities, an organizer and a
 * record manager. Every method except ACTGetNewActivityTemplate then saves the template with
 * Update. Users are found by comparing display names or logons, mostly in upper case, and several
 * overloads share the MyUsers cache, which is loaded once from the user list. The overloads handle
 * failure differently: some show a message box and return false, one returns Guid.Empty without a
 * message, and some let the exception reach the caller.
 */
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Groups;
using Act.Framework.Lookups;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Act.UI;
using ACTFMFunctions;
using Keystroke.SQLFunctions;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
namespace ACTFMFunctions
{
    public partial class ACTFMFunctions
    {
        /// <summary>
        /// The framework session used by every method except the Guid-returning ACTCreateActivity,
        /// which uses its own parameter. It must be set before any of them is called.
        /// </summary>
        public ActFramework ACTFM;
        public ACTField[] AllFields;
        public Dictionary<string, ACTField> dictAllFields;
        /// <summary>
        /// The entity AllFields and dictAllFields were last filled for; CheckField fills them
        /// again when another entity is asked for.
        /// </summary>
        private string AllFieldsEntity;
        /// <summary>
        /// Cached user array, filled on first use by the overloads that check it for null and
        /// reused from then on. A user added after it was filled is not matched until the field is
        /// set back to null.
        /// </summary>
        private Act.Framework.Users.User[] MyUsers;
        private bool boolSkipAddProduct;
        private bool boolSkipCustomSubEntityManager;
        private bool boolSkipOpportunityProductManager;
        private bool boolSkipOpportunityFieldsCollection;
        private List<Control> ControlArray;
        private List<ACTUser> AllUsers;
        /// <summary>
        /// Saves one activity for a single contact and returns true, or shows the exception in a
        /// message box and returns false. A null RecordManager throws at ToUpper, so that case
        /// takes the false path. The default Color of -16777216 is 0xFF000000, which is opaque
        /// black.
        /// </summary>
        public bool ACTCreateActivity(Contact Contact, System.DateTime StartDateTime, System.DateTime EndDateTime, ActivityType ActivityType, string Regarding, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", string RecordManager = "", string Priority = "Medium", int Color = -16777216)
        {
            try
            {
                ActivityTemplate Act = null;
                global::Act.Framework.Users.User CurrentUsr = null;
                global::Act.Framework.CalendarDelegates.CalendarDelegateGrantor MyGrantor = null;
                // Filled lazily so that repeated calls reuse one user list instead of reading it
                // each time.
                if (this.MyUsers == null)
                {
                    this.MyUsers = this.ACTFM.Users.Users;
                }
                // The match is case-insensitive on display name or logon, and the first matching
                // user wins. If nothing matches, CurrentUsr ends as the last user in the list, but
                // MyGrantor stays null, so that user is never used.
                foreach (global::Act.Framework.Users.User tmpUser in this.MyUsers)
                {
                    CurrentUsr = tmpUser;
                    if (CurrentUsr.DisplayName.ToUpper() == RecordManager.ToUpper() || CurrentUsr.UserLogOn.ToUpper() == RecordManager.ToUpper())
                    {
                        MyGrantor = this.ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(CurrentUsr.ID);
                        break;
                    }
                }
                // The typed CreateActivity is used only when the matched user has a calendar
                // grantor, so the activity is created under that user's ID. Otherwise the template
                // comes from the parameterless call.
                if ((MyGrantor != null))
                {
                    Act = ACTFM.Activities.CreateActivity(ActivityType, StartDateTime, EndDateTime, CurrentUsr.ID);
                }
                else
                {
                    Act = ACTFM.Activities.CreateActivity();
                }
                Act.ActivityContacts.Add(Contact);
                Act.Regarding = Parser.GetString(Regarding);
                // The times and type are set again here because the parameterless CreateActivity
                // path has not received them yet.
                Act.OccurTime = StartDateTime;
                Act.OccurEndTime = EndDateTime;
                Act.Type = ActivityType;
                Act.IsTimeless = IsTimeless;
                // Lead minutes are applied only with IsAlarmed true. With false, whatever alarm
                // settings the template starts with are left as they are.
                if (IsAlarmed == true)
                {
                    Act.IsAlarmed = true;
                    Act.LeadMinutes = AlarmLeadMinutes;
                }
                Act.Details = Details;
                // The priority text is upper-cased before matching, so "high" selects High. Text
                // that matches none of the three cases, such as "Urgent" or "", leaves the
                // template's priority untouched.
                switch (Priority.ToUpper())
                {
                    case "LOW":
                        {
                            Act.Priority = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.Low);
                            break;
                        }
                    case "MEDIUM":
                        {
                            Act.Priority = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.Medium);
                            break;
                        }
                    case "HIGH":
                        {
                            Act.Priority = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.High);
                            break;
                        }
                }
                // FromArgb(-16777216) yields A=255, R=0, G=0, B=0.
                Act.BannerColor = System.Drawing.Color.FromArgb(Color);
                Act.Update();
                return true;
            }
            catch (System.Exception ex)
            {
                // After the message box, execution falls through to return false.
                Interaction.MsgBox(ex.Message + Constants.vbCrLf + Constants.vbCrLf + ex.StackTrace, MsgBoxStyle.OkOnly);
            }

            return false;
        }
        /// <summary>
        /// Saves one activity through the ACTFM passed in, which hides the field of the same name,
        /// and returns its ActivityId. Any exception returns Guid.Empty and shows no message. This
        /// overload sets no priority or banner colour. It does set Location and can set a
        /// recurrence.
        /// </summary>
        public Guid ACTCreateActivity(ActFramework ACTFM, Contact Contact, System.DateTime StartDateTime, System.DateTime EndDateTime, ActivityType ActivityType, string Regarding, string Location, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", string RecordManager = "", ActivityRecurSpec RecurSpec = null)
        {
            try
            {
                ActivityTemplate Act = null;
                global::Act.Framework.Users.User CurrentUsr = null;
                global::Act.Framework.CalendarDelegates.CalendarDelegateGrantor MyGrantor = null;
                if (this.MyUsers == null)
                {
                    // This fills the shared MyUsers cache from the passed framework. If the cache
                    // was already filled from another session, that session's users are searched
                    // instead.
                    this.MyUsers = ACTFM.Users.Users;
                }
                foreach (global::Act.Framework.Users.User tmpUser in this.MyUsers)
                {
                    CurrentUsr = tmpUser;
                    if (CurrentUsr.DisplayName.ToUpper() == RecordManager.ToUpper() || CurrentUsr.UserLogOn.ToUpper() == RecordManager.ToUpper())
                    {
                        MyGrantor = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(CurrentUsr.ID);
                        break;
                    }
                }
                // The choice between the two CreateActivity calls follows the same rule as the
                // first overload: the typed call is used only when a grantor was found for a
                // matching user.
                if ((MyGrantor != null))
                {
                    Act = ACTFM.Activities.CreateActivity(ActivityType, StartDateTime, EndDateTime, CurrentUsr.ID);
                }
                else
                {
                    Act = ACTFM.Activities.CreateActivity();
                }
                Act.ActivityContacts.Add(Contact);
                Act.Regarding = Regarding;
                Act.OccurTime = StartDateTime;
                Act.OccurEndTime = EndDateTime;
                Act.Type = ActivityType;
                Act.IsTimeless = IsTimeless;
                Act.Location = Location;
                if (IsAlarmed == true)
                {
                    Act.IsAlarmed = true;
                    Act.LeadMinutes = AlarmLeadMinutes;
                }

                // Details are copied only when they have non-blank text. For example, "   " trims
                // to length 0 and leaves the template's details unchanged. A null Details throws
                // here and returns Guid.Empty.
                if ((Details.Trim().Length > 0))
                {
                    Act.Details = Details;
                }

                // A recurrence is applied only when the caller supplies one.
                if ((RecurSpec != null))
                {
                    Act.RecurSpec = RecurSpec;
                }

                Act.Update();
                // The ID is read after Update, once the activity has been saved.
                return Act.ActivityId;
            }
            catch (System.Exception)
            {
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Saves a new activity and then returns it as a framework Activity by searching the
        /// contact's saved activities for the new ID. It returns null if no match is found. This
        /// method does not catch exceptions, so failures reach the caller.
        /// </summary>
        public Activity ACTGetNewActivity(Contact Contact, System.DateTime StartDateTime, System.DateTime EndDateTime, ActivityType ActivityType, string Regarding, bool IsTimeless, bool IsAlarmed, int AlarmLeadMinutes, string Details)
        {
            ActivityTemplate Act = null;
            Act = ACTFM.Activities.CreateActivity();
            Act.ActivityContacts.Add(Contact);
            Act.Regarding = Parser.GetString(Regarding);
            Act.OccurTime = StartDateTime;
            Act.OccurEndTime = EndDateTime;
            Act.Type = ActivityType;
            Act.IsTimeless = IsTimeless;
            if (IsAlarmed == true)
            {
                Act.IsAlarmed = true;
                Act.LeadMinutes = AlarmLeadMinutes;
            }

            Act.Details = Details;
            Act.Update();
            // Only first instances are fetched, and the list is scanned in full. If more than one
            // entry had the same ID, the last one would be returned.
            ActivityList tmpData = ACTFM.Activities.GetActivitiesForContact(Contact, FirstInstanceRestriction.FirstInstanceOnly);
            Activity temp = null;
            int i = 0;
            int loopTo = tmpData.Count - 1;
            for (i = 0; i <= loopTo; i++)
            {
                // Both sides are the same Guid type formatted the same way, so comparing the
                // strings gives the same result as comparing the Guids.
                if (tmpData[i].ActivityId.ToString() == Act.ActivityId.ToString())
                {
                    temp = tmpData[i];
                }
            }

            return temp;
        }

        /// <summary>
        /// Fills a template the same way as ACTGetNewActivity but does not call Update. The caller
        /// must call Update on the returned template to save it.
        /// </summary>
        public ActivityTemplate ACTGetNewActivityTemplate(Contact Contact, System.DateTime StartDateTime, System.DateTime EndDateTime, ActivityType ActivityType, string Regarding, bool IsTimeless, bool IsAlarmed, int AlarmLeadMinutes, string Details)
        {
            ActivityTemplate Act = ACTFM.Activities.CreateActivity();
            Act.ActivityContacts.Add(Contact);
            Act.Regarding = Parser.GetString(Regarding);
            Act.OccurTime = StartDateTime;
            Act.OccurEndTime = EndDateTime;
            Act.Type = ActivityType;
            Act.IsTimeless = IsTimeless;
            if (IsAlarmed == true)
            {
                Act.IsAlarmed = true;
                Act.LeadMinutes = AlarmLeadMinutes;
            }

            Act.Details = Details;
            return Act;
        }

        /// <summary>
        /// Saves one activity for every contact in Contacts, creating it for the matched record
        /// manager or the logged-in user. It can attach a file given as bytes and link companies,
        /// groups and opportunities. It returns true on success; otherwise it shows the error and
        /// returns false. A null Contacts throws in the foreach and so returns false.
        /// </summary>
        public bool ACTCreateActivity(ContactList Contacts, System.DateTime StartDateTime, System.DateTime EndDateTime, ActivityType ActivityType, string Regarding, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", bool IsPrivate = false, string Priority = "Low", string Location = "", string RecordManager = "", byte[] FileBytes = null, string FileName = "", Color Color = default, CompanyList ComList = null, GroupList GList = null, OpportunityList OList = null)
        {
            try
            {
                // An omitted Color arrives as default(Color) and is turned into black here.
                if (Color == default(System.Drawing.Color))
                {
                    Color = System.Drawing.Color.Black;
                }
                // The logged-in user is the owner unless RecordManager names someone else.
                global::Act.Framework.Users.User CurrentUsr = ACTFM.CurrentUser;
                ActivityTemplate Act;
                if ((!string.IsNullOrEmpty(RecordManager)))
                {
                    int i = 0;
                    // This overload reads ACTFM.Users.Users directly rather than the MyUsers
                    // cache. It matches display name only, case-insensitively, and does not check
                    // logons. An unmatched name leaves the logged-in user.
                    int loopTo = ACTFM.Users.Users.Length - 1;
                    for (i = 0; i <= loopTo; i++)
                    {
                        if (ACTFM.Users.Users[i].DisplayName.ToUpper() == RecordManager.ToUpper())
                        {
                            CurrentUsr = ACTFM.Users.Users[i];
                            break;
                        }
                    }
                }

                // The typed CreateActivity is used here every time, so the activity is always
                // created under CurrentUsr's ID.
                Act = ACTFM.Activities.CreateActivity(ActivityType, StartDateTime, EndDateTime, CurrentUsr.ID);
                foreach (Contact item in Contacts)
                {
                    Act.ActivityContacts.Add(item);
                }

                Act.Regarding = Parser.GetString(Regarding);
                Act.OccurTime = StartDateTime;
                Act.OccurEndTime = EndDateTime;
                Act.Type = ActivityType;
                Act.IsTimeless = IsTimeless;
                Act.IsPrivate = IsPrivate;
                // Priority is looked up by its text through the framework instead of through the
                // fixed Low/Medium/High switch used elsewhere.
                Act.Priority = ACTFM.Activities.GetActivityPriority(Priority);
                Act.Location = Location;
                if (IsAlarmed == true)
                {
                    Act.IsAlarmed = true;
                    Act.LeadMinutes = AlarmLeadMinutes;
                }

                Act.Details = Details;
                Act.BannerColor = Color;
                if (FileBytes != null)
                {
                    // The file name has characters Windows does not allow stripped and is put in
                    // the temp folder; the separator joined on is the system's, and doubled
                    // separators from it are collapsed.
                    string OriginalFilePath = (Path.GetTempPath() + Path.DirectorySeparatorChar + FileName.Replace(":", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "")).Replace(new string(Path.DirectorySeparatorChar, 2), Path.DirectorySeparatorChar.ToString());
                    // The last four characters are taken as the extension. For example, a temp
                    // path ending "report.pdf" gives a base ending "report" and the extension
                    // ".pdf". A name that already exists then becomes "report - 1.pdf", then
                    // "report - 2.pdf", and so on. Strings.Mid counts from 1.
                    string FileBase = Strings.Mid(OriginalFilePath, 1, Strings.Len(OriginalFilePath) - 4);
                    string Extension = Strings.Mid(OriginalFilePath, Strings.Len(OriginalFilePath) - 3, 4);
                    int I = 0;
                    // The non-short-circuit & evaluates both tests on every pass. After 100000
                    // attempts the loop stops and the bytes are written to the last name tried.
                    while (File.Exists(OriginalFilePath) & I < 100000)
                    {
                        I += 1;
                        OriginalFilePath = FileBase + " - " + I + Extension;
                    }

                    File.WriteAllBytes(OriginalFilePath, FileBytes);
                    // The attachment is built from the written temp file, while the caller's
                    // FileName is passed separately as the name for the attachment.
                    Act.Attachment = ACTFM.SupplementalFileManager.CreateAttachment(AttachmentMate.Attachment, OriginalFilePath, FileName, false);
                }

                // Companies, groups and opportunities are linked only when their lists are
                // non-null and non-empty.
                if ((ComList != null))

                {
                    if ((ComList.Count > 0))

                    {
                        Act.SetCompanies(ComList);
                    }
                }

                if ((GList != null))

                {
                    if ((GList.Count > 0))

                    {
                        Act.SetGroups(GList);
                    }
                }

                // A failure while linking opportunities is swallowed, so the activity is still
                // saved without them.
                try
                {
                    if ((OList != null))

                    {
                        if ((OList.Count > 0))

                        {
                            Act.SetOpportunities(OList);
                        }
                    }
                }
                catch (System.Exception)
                {
                }

                Act.Update();
                return true;
            }
            catch (System.Exception ex)
            {
                // Any other failure, including the temp-file write, shows the message and stack
                // trace and returns false without saving.
                Interaction.MsgBox(ex.Message + Constants.vbCrLf + Constants.vbCrLf + ex.StackTrace, MsgBoxStyle.OkOnly);
                return false;
            }
        }

        /// <summary>
        /// Saves one activity linked to the given contacts, companies, groups and opportunities.
        /// The contact list may be null. If no contact is added, it falls back to the logged-in
        /// user's own contact record. Colour and opportunity failures are ignored, and other
        /// failures show a message and return false.
        /// </summary>
        public bool ACTCreateActivity(ContactList Contacts, CompanyList Companies, GroupList Groups, OpportunityList Opps, System.DateTime StartDateTime, System.DateTime EndDateTime, ActivityType ActivityType, string Regarding, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", bool IsPrivate = false, string Priority = "Low", string Location = "", string RecordManager = "", int Color = -16777216)
        {
            try
            {
                global::Act.Framework.Users.User CurrentUsr = ACTFM.CurrentUser;
                ActivityTemplate Act;
                // This uses the same record-manager rule as the overload above: the display name
                // is matched case-insensitively against the live user list, and otherwise the
                // logged-in user is used.
                if ((!string.IsNullOrEmpty(RecordManager)))
                {
                    int i = 0;
                    int loopTo = ACTFM.Users.Users.Length - 1;
                    for (i = 0; i <= loopTo; i++)
                    {
                        if (ACTFM.Users.Users[i].DisplayName.ToUpper() == RecordManager.ToUpper())
                        {
                            CurrentUsr = ACTFM.Users.Users[i];
                            break;
                        }
                    }
                }

                Act = ACTFM.Activities.CreateActivity(ActivityType, StartDateTime, EndDateTime, CurrentUsr.ID);
                if ((Contacts != null))
                {
                    foreach (Contact item in Contacts)
                    {
                        Act.ActivityContacts.Add(item);
                    }
                }

                // This runs when Contacts was null or empty. It adds the contact record that the
                // current user's MyRecord points to. If that lookup or the [0] index fails, the
                // exception is ignored and the activity is saved without contacts.
                if ((Act.ActivityContacts.Count == 0))
                {
                    try
                    {
                        Act.ActivityContacts.Add(ACTFM.Contacts.GetContactsByID(null, new Guid[] { ACTFM.CurrentUser.MyRecord })[0]);
                    }
                    catch (System.Exception)
                    {
                    }
                }

                Act.Regarding = Parser.GetString(Regarding);
                Act.OccurTime = StartDateTime;
                Act.OccurEndTime = EndDateTime;
                Act.Type = ActivityType;
                Act.IsTimeless = IsTimeless;
                Act.IsPrivate = IsPrivate;
                Act.Priority = ACTFM.Activities.GetActivityPriority(Priority);
                Act.Location = Location;
                if (IsAlarmed == true)
                {
                    Act.IsAlarmed = true;
                    Act.LeadMinutes = AlarmLeadMinutes;
                }

                Act.Details = Details;
                // Companies, groups and opportunities are only applied when present and non-empty,
                // and opportunity errors are swallowed.
                if ((Companies != null))

                {
                    if ((Companies.Count > 0))

                    {
                        Act.SetCompanies(Companies);
                    }
                }

                if ((Groups != null))

                {
                    if ((Groups.Count > 0))

                    {
                        Act.SetGroups(Groups);
                    }
                }

                try
                {
                    if ((Opps != null))

                    {
                        if ((Opps.Count > 0))

                        {
                            Act.SetOpportunities(Opps);
                        }
                    }
                }
                catch (System.Exception)
                {
                }


                // An invalid colour is ignored, and the activity keeps its default banner colour.
                try
                {
                    Act.BannerColor = System.Drawing.Color.FromArgb(Color);
                }
                catch (System.Exception)
                {
                }

                Act.Update();
                return true;
            }
            catch (System.Exception ex)
            {
                Interaction.MsgBox(ex.Message + Constants.vbCrLf + Constants.vbCrLf + ex.StackTrace, MsgBoxStyle.OkOnly);
                return false;
            }
        }

        /// <summary>
        /// Saves one activity for every contact in Contacts and makes the user whose display name
        /// equals RecordManager the organizer. This method has no exception handling, so any
        /// failure reaches the caller, and it returns true whenever it returns. A null Contacts or
        /// Priority throws.
        /// </summary>
        public bool ACTCreateActivityWithUser(ContactList Contacts, System.DateTime StartDateTime, System.DateTime EndDateTime, ActivityType ActivityType, string Regarding, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", string RecordManager = "", string Priority = "Medium", int Color = -16777216)
        {
            ActivityTemplate Act = ACTFM.Activities.CreateActivity();

            foreach (Contact item in Contacts)
            {
                Act.ActivityContacts.Add(item);
            }

            Act.Regarding = Parser.GetString(Regarding);
            Act.OccurTime = StartDateTime;
            Act.OccurEndTime = EndDateTime;
            Act.Type = ActivityType;
            Act.IsTimeless = IsTimeless;
            if (IsAlarmed == true)
            {
                Act.IsAlarmed = true;
                Act.LeadMinutes = AlarmLeadMinutes;
            }

            {
                // This shares the lazily filled MyUsers cache with the other overloads.
                if (MyUsers == null)
                {
                    MyUsers = ACTFM.Users.Users;
                }

                foreach (global::Act.Framework.Users.User CurrentUsr in MyUsers)
                {
                    // An exact, case-sensitive match on display name makes that user's grantor the
                    // organizer, so the activity is scheduled for RecordManager.
                    if ((CurrentUsr.DisplayName ?? "") == (RecordManager ?? ""))
                    {
                        Act.Organizer = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(CurrentUsr.ID);
                        break;
                    }
                }
            }

            Act.Details = Details;
            // Priority works the same way as in the first overload: the text is upper-cased and
            // only LOW, MEDIUM or HIGH change the template.
            switch (Priority.ToUpper())
            {
                case "LOW":
                    {
                        Act.Priority = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.Low);
                        break;
                    }
                case "MEDIUM":
                    {
                        Act.Priority = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.Medium);
                        break;
                    }
                case "HIGH":
                    {
                        Act.Priority = ACTFM.Activities.GetActivityPriority(StandardActivityPriority.High);
                        break;
                    }
            }

            // An int colour is turned into a Color by its ARGB value. The default -16777216 gives
            // opaque black.
            Act.BannerColor = System.Drawing.Color.FromArgb(Color);
            Act.Update();
            return true;
        }
        /// <summary>
        /// Saves one activity whose scheduled-for user comes from ScheduledForUser or from the
        /// ScheduledFor text, and whose record manager comes from RecordManagerUser or from the
        /// RecordManager text. Extra names in ScheduledFor after the first become attendees. The
        /// template is created before the try, so a failure in CreateActivity reaches the caller.
        /// Later failures show a message and return false.
        /// </summary>
        public bool ACTCreateActivity(ContactList Contacts, CompanyList Companies, GroupList Groups, System.DateTime StartDateTime, System.DateTime EndDateTime, ActivityType ActivityType, string Regarding, bool IsTimeless = false, bool IsAlarmed = false, int AlarmLeadMinutes = 0, string Details = "", string RecordManager = "", string ScheduledFor = "", bool IsPrivate = false, string Location = "", string Priority = "Low", Act.Framework.Users.User ScheduledForUser = null, Act.Framework.Users.User RecordManagerUser = null, OpportunityList Opps = null, string AttachmentPath = "")
        {
            ActivityTemplate Act = ACTFM.Activities.CreateActivity();
            try
            {
                Attachment Att = null;
                // A file is attached only when the path is non-empty and the file exists. It is
                // created as an image attachment, which differs from the byte-array overload.
                if (AttachmentPath.Length > 0)
                {
                    if (File.Exists(AttachmentPath))
                    {
                        Att = ACTFM.SupplementalFileManager.CreateAttachment(AttachmentMate.Image, AttachmentPath, Parser.JustTheFilename(AttachmentPath), false);
                    }

                    if ((Att != null))
                    {
                        Act.Attachment = Att;
                    }
                }

                Act.Regarding = Parser.GetString(Regarding);
                Act.OccurTime = StartDateTime;
                Act.OccurEndTime = EndDateTime;
                Act.Type = ActivityType;
                // A null ActivityType falls back to the standard Call History type.
                if ((Act.Type == null))
                {
                    Act.Type = ACTFM.Activities.GetActivityType(StandardActivityType.CallHistory);
                }

                Act.IsTimeless = IsTimeless;
                if (IsAlarmed == true)
                {
                    Act.IsAlarmed = true;
                    Act.LeadMinutes = AlarmLeadMinutes;
                }

                CalendarDelegates.CalendarDelegateGrantor MyGrantor = null;
                CalendarDelegates.CalendarDelegateGrantor MyGrantor2 = null;
                string UserName = "";
                ActivityPriority Pri;
                Guid RecordManagerID;
                // With no ScheduledForUser, the ScheduledFor text is resolved to a display name.
                // Extra attendees are read only if the first lookup below gives no name.
                if ((ScheduledForUser == null))
                {
                    try
                    {
                        // If GetUser finds no user or throws, the exception is swallowed and
                        // UserName stays "", which triggers the split below.
                        UserName = ACTFM.Users.GetUser(ScheduledFor).DisplayName;
                    }
                    catch (System.Exception)
                    {
                    }

                    string[] UserArray = null;
                    if (UserName.Length < 1)
                    {
                        // ';' is checked before ',', so "userA;userB,userC" splits into "userA"
                        // and "userB,userC". The first item is taken as the scheduled-for user.
                        if (Parser.IsInStr(ScheduledFor, ";"))
                        {
                            UserArray = ScheduledFor.Split(';');
                            UserName = UserArray[0];
                        }
                        else if (Parser.IsInStr(ScheduledFor, ","))
                        {
                            UserArray = ScheduledFor.Split(',');
                            UserName = UserArray[0];
                        }
                        else
                        {
                            UserName = ScheduledFor;
                        }

                        // Each fallback is tried in order: GetUser on the first item, then
                        // ACTGetUser on the first item, then GetUser on the whole text. If all of
                        // these fail, the logged-in user is used.
                        try
                        {
                            UserName = ACTFM.Users.GetUser(UserName).DisplayName;
                        }
                        catch (System.Exception)
                        {
                            try
                            {
                                UserName = ACTGetUser(UserName).DisplayName;
                            }
                            catch (System.Exception)
                            {
                                try
                                {
                                    UserName = ACTFM.Users.GetUser(ScheduledFor).DisplayName;
                                }
                                catch (System.Exception)
                                {
                                    UserName = ACTFM.CurrentUser.DisplayName;
                                }
                            }
                        }
                    }

                    ScheduledFor = UserName;
                    if (UserArray != null)
                    {
                        // If we got an additional user or contact, we'll want to add them to the Activity
                        if (UserArray.Length > 1)
                        {
                            List<Contact> tmpContactList = new List<Contact>();
                            // First go through the list and grab contacts for any users
                            int i = 0;
                            int loopTo = UserArray.Length - 1;
                            for (i = 1; i <= loopTo; i++)
                            {
                                bool IsUser = false;
                                int j = 0;
                                int loopTo1 = ACTFM.Users.Users.Length - 1;
                                for (j = 0; j <= loopTo1; j++)
                                {
                                    // The user's contact record is fetched before comparing,
                                    // because a user can also be named by that contact's full
                                    // name. This costs one lookup per user for each extra item.
                                    Contact tmpContact = ACTFM.Contacts.GetContactsByID(null, new Guid[] { ACTFM.Users.Users[j].MyRecord })[0];
                                    // An item matches a user when, after trimming and
                                    // upper-casing, it equals the logon, the user ID in string
                                    // form, or the full name of the user's contact record. The
                                    // first match wins.
                                    if (ACTFM.Users.Users[j].UserLogOn.Trim().ToUpper() == UserArray[i].Trim().ToUpper() || ACTFM.Users.Users[j].ID.ToString().ToUpper() == UserArray[i].Trim().ToUpper() || tmpContact.FullName.Trim().ToUpper() == UserArray[i].Trim().ToUpper())
                                    {
                                        tmpContactList.Add(tmpContact);
                                        IsUser = true;
                                        break;
                                    }
                                }

                                // If it's not a user, see if they are a contact
                                if (!IsUser)
                                {
                                    Contact tmpContact = ACTGetContact("Contact", UserArray[i].Trim());
                                    if (tmpContact == null)
                                    {
                                        // If we can't find them then they are just a GUID, so we'll just convert them
                                        try
                                        {
                                            tmpContact = ACTFM.Contacts.GetContactsByID(null, new Guid[] { new Guid(UserArray[i]) })[0];
                                        }
                                        catch (System.Exception)
                                        {
                                            tmpContact = null;
                                        }
                                    }
                                    // If it's a valid contact then add them to the list
                                    if (tmpContact != null)

                                        tmpContactList.Add(tmpContact);
                                }
                            }




                            // The caller's contacts come first, followed by the extra attendees.
                            // Duplicates are not removed before the IDs are fetched again as one
                            // list.
                            List<Guid> FinalContactList = new List<Guid>();
                            // A null Contacts adds nothing here, so the extra attendees are the
                            // only contacts.
                            if (Contacts != null)
                            {
                                for (int ctr = 0, loopTo2 = Contacts.Count - 1; ctr <= loopTo2; ctr++)
                                {
                                    FinalContactList.Add(Contacts[ctr].ID);
                                }
                            }

                            for (int ctr = 0, loopTo3 = tmpContactList.Count - 1; ctr <= loopTo3; ctr++)
                            {
                                FinalContactList.Add(tmpContactList[ctr].ID);
                            }

                            // Contacts is replaced by the combined list, so the code below adds
                            // the caller's contacts and the extra attendees together.
                            Contacts = ACTFM.Contacts.GetContactsByID(null, FinalContactList.ToArray());
                        }
                    }
                }
                else
                {
                    // A supplied ScheduledForUser makes the ScheduledFor text unused, so no extra
                    // attendees are parsed from it.
                    UserName = ScheduledForUser.DisplayName;
                }

                if ((Contacts != null))

                {
                    for (int i = 0, loopTo4 = Contacts.Count - 1; i <= loopTo4; i++)
                    {
                        Act.ActivityContacts.Add(Contacts[i]);
                    }
                }

                // The priority is looked up by its text. A null result leaves the template's
                // priority as it was, as shown by the check further down.
                Pri = ACTFM.Activities.GetActivityPriority(Priority);


                // RecordManagerID stays Guid.Empty unless a user matches. It is only applied when
                // a grantor was found.
                RecordManagerID = Guid.Empty;
                if (MyUsers == null)
                {
                    MyUsers = ACTFM.Users.Users;
                }

                // Both text lookups trim and upper-case, and match display name or logon.
                // RecordManager must be non-null here, or Trim throws into the outer catch.
                if (RecordManagerUser == null)
                {
                    int i = 0;
                    var loopTo5 = MyUsers.Length - 1;
                    for (i = 0; i <= loopTo5; i++)
                    {
                        if (MyUsers[i].DisplayName.Trim().ToUpper() == RecordManager.Trim().ToUpper() || MyUsers[i].UserLogOn.Trim().ToUpper() == RecordManager.Trim().ToUpper())
                        {
                            MyGrantor = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(MyUsers[i].ID);
                            RecordManagerID = MyUsers[i].ID;
                            break;
                        }
                    }
                    var loopTo6 = MyUsers.Length - 1;
                    for (i = 0; i <= loopTo6; i++)
                    {
                        // The resolved scheduled-for name picks the organizer's grantor. When
                        // nothing matches, the organizer is left unchanged.
                        if (MyUsers[i].DisplayName.Trim().ToUpper() == UserName.Trim().ToUpper() || MyUsers[i].UserLogOn.Trim().ToUpper() == UserName.Trim().ToUpper())
                        {
                            MyGrantor2 = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(MyUsers[i].ID);
                            break;
                        }
                    }
                }
                else
                {
                    // With a RecordManagerUser given, that user is the record manager and, unless a
                    // ScheduledForUser is given, also the organizer; ScheduledFor text has no
                    // effect on the organizer.
                    RecordManagerID = RecordManagerUser.ID;
                    MyGrantor = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(RecordManagerUser.ID);
                    MyGrantor2 = ACTFM.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId((ScheduledForUser ?? RecordManagerUser).ID);
                }

                // The organizer and the record manager are set separately. MyGrantor2 decides who
                // the activity is scheduled for, and MyGrantor only gates whether RecordManagerID
                // is applied.
                if ((MyGrantor2 != null))
                {
                    Act.Organizer = MyGrantor2;
                }

                if ((MyGrantor != null))
                {
                    try
                    {
                        // A record-manager failure is ignored, so the activity is still saved.
                        Act.SetRecordManagerID(RecordManagerID);
                    }
                    catch (System.Exception)
                    {
                    }
                }

                if ((Pri != null))
                {
                    Act.Priority = Pri;
                }

                Act.Location = Location;
                Act.IsPrivate = IsPrivate;
                // Unlike the other overloads, groups and companies are set whenever the list is
                // non-null, even if it is empty.
                if ((Groups != null))
                {
                    Act.SetGroups(Groups);
                }

                if ((Companies != null))
                {
                    Act.SetCompanies(Companies);
                }

                try
                {
                    if ((Opps != null))
                    {
                        Act.SetOpportunities(Opps);
                    }
                }
                catch (System.Exception)
                {
                }

                Act.Details = Details;

                // If no contact was added, the organizer's contact is used when an organizer was
                // found, and otherwise the logged-in user's own record. There is no inner try
                // here, so a failed lookup reaches the outer catch.
                if (Act.ActivityContacts.Count == 0)

                {
                    if ((MyGrantor2 != null))
                        Act.ActivityContacts.Add(ACTFM.Contacts.GetContactsByID(null, new Guid[] { MyGrantor2.ContactId })[0]);
                    else
                        Act.ActivityContacts.Add(ACTFM.Contacts.GetContactsByID(null, new Guid[] { ACTFM.CurrentUser.MyRecord })[0]);
                }

                Act.Update();
                return true;
            }
            catch (System.Exception ex)
            {
                // The message shows the error text and stack trace, and the method returns false
                // without saving.
                Interaction.MsgBox("Error creating an activity.  Error returned was " + ex.Message + Constants.vbCrLf + Constants.vbCrLf + ex.StackTrace, MsgBoxStyle.OkOnly);
                return false;
            }
        }
    }
}
