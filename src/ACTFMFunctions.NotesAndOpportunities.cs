/*
 * Builds ACT notes and opportunities through the ACTFM framework object. ACTCreateNoteReturnNote
 * makes a Call note for a set of contacts. It stamps the creator and manager with one user ID,
 * links companies, groups and opportunities, saves the note and returns it. ACTCreateNote makes a
 * Call note tied to a single opportunity, with an optional file attachment and a private flag.
 * ACTCreateOpportunity here only forwards to a longer overload. Each note method calls Update only
 * after every link is set.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OleDb;
using Act.Framework;
using Act.Framework.Contacts;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Act.Shared.Collections;
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.Notes;

using System.Drawing.Imaging;
using Act.UI;
using Act.Framework.SupplementalFiles;
using Keystroke.SQLFunctions;

namespace ACTFMFunctions
{
    public partial class ACTFMFunctions
    {
        public Act.Framework.Notes.Note ACTCreateNoteReturnNote(Act.Framework.Contacts.ContactList Contacts, GroupList Groups, CompanyList Companies, OpportunityList Opportunities, DateTime NoteDateTime, string NoteText, Guid RecordManagerID)
        {

            Act.Framework.Notes.Note NewNote;
            // Every note from this method is of the system Call type. The private flag passed to
            // CreateNote below is fixed to false.
            Act.Framework.Notes.NoteType SelectedNoteType = new Act.Framework.Notes.NoteType(Act.Framework.Notes.SystemNoteType.Call);

            // Create Note //
            NewNote = ACTFM.Notes.CreateNote(SelectedNoteType, NoteText, NoteDateTime, false, Contacts);

            // Set the owner of the note
            NewNote.CreateUserID = RecordManagerID;
            // The same ID is written as both creator and manager, so one record manager owns the
            // note.
            NewNote.ManageUserID = RecordManagerID;

            NewNote.CompanyList = Companies;
            NewNote.GroupList = Groups;
            // Any exception raised while linking opportunities is caught and dropped, so the note
            // is still saved with its contacts, companies and groups.
            try
            {
                NewNote.OpportunityList = Opportunities;
            } catch(Exception)
            {

            }
            // The owner and link changes made above are saved by this call, before the note is
            // returned.
            NewNote.Update();

            return NewNote;
        }

        /// <summary>
        /// Returns true on every path that reaches the end; a failure in a framework call surfaces
        /// as an exception rather than a false result.
        /// </summary>
        public bool ACTCreateNote(Opportunity Opportunity, DateTime NoteDateTime, string NoteText, string AttachmentFilePath = "", string AttachmentFileDisplayName = "", bool PrivateNote = false) // Opportunities
        {
            Act.Framework.Notes.Note NewNote;
          
            // An attachment is made only when both path and display name are non-empty. For
            // example, "a.pdf" with an empty name runs the else branch, and no file is attached.
            if (string.IsNullOrEmpty(AttachmentFilePath) == false & string.IsNullOrEmpty(AttachmentFileDisplayName) == false)
            {
                Act.Framework.SupplementalFiles.Attachment NewAttachment = ACTFM.SupplementalFileManager.CreateAttachment(Act.Framework.SupplementalFiles.AttachmentMate.None, AttachmentFilePath, AttachmentFileDisplayName, false);
                Act.Framework.Notes.NoteType SelectedNoteType = new Act.Framework.Notes.NoteType(Act.Framework.Notes.SystemNoteType.Call);

                // The opportunity's contacts are passed to CreateNote, but the contact list is set
                // to null a few lines below, before saving.
                NewNote = ACTFM.Notes.CreateNote(SelectedNoteType, NoteText, NoteDateTime, PrivateNote, Opportunity.GetContacts(), NewAttachment);

                NewNote.OpportunityList = ACTFM.Opportunities.GetOpportunityAsOpportunityList(Opportunity);
                // The note is saved with the single-opportunity list and a null contact list.
                NewNote.ContactList = null;
            }
            else
            {
                Act.Framework.Notes.NoteType SelectedNoteType = new Act.Framework.Notes.NoteType(Act.Framework.Notes.SystemNoteType.Call);
                NewNote = ACTFM.Notes.CreateNote(SelectedNoteType, NoteText, NoteDateTime, PrivateNote, Opportunity.GetContacts());

                NewNote.OpportunityList = ACTFM.Opportunities.GetOpportunityAsOpportunityList(Opportunity);
                NewNote.ContactList = null;
            }

            NewNote.Update();

            return true;
        }

        public Opportunity ACTCreateOpportunity(Contact Contact,
                GroupList Groups, 
                 CompanyList Companies, 
                 string Name, 
                 int Probability, 
                 string Status, 
                 DateTime OpenDate, 
                 DateTime estCloseDate, 
                 bool MakeItPrivate, 
                 string Process, 
                 string Stage, 
                 double OppTotal, 
                 string[] ProductNames, 
                 string[] ProductIDs, 
                 string[] ProductQuantity, 
                 string[] ProductCost, 
                 string[] ProductPrice, 
                 string[] ProductDiscount, 
                 string RecordManager,
                 string Details,
                 string User1,
                 string User2,
                 string User3,
                 string User4,
                 string User5,
                 string User6,
                 string User7,
                 string User8,
                 string Reason,
                 string ReferredBy,
                 string Competitor )
        {
           // Passes default(DateTime), which is DateTime.MinValue, for the extra date parameter
           // between estCloseDate and MakeItPrivate. Every other argument goes through unchanged
           // and in the same order.
           return ACTCreateOpportunity(Contact, Groups, Companies, Name, Probability, Status, OpenDate, estCloseDate, default(DateTime), MakeItPrivate, Process, Stage,
                OppTotal, ProductNames, ProductIDs, ProductQuantity, ProductCost, ProductPrice, ProductDiscount, RecordManager,
                Details,User1,User2,User3,User4,User5,User6,User7,User8,Reason,ReferredBy,Competitor);
        }
    }
}
