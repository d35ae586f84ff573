/*
 * Creates an opportunity record from loosely checked input, links it to the given contacts, groups
 * and companies, and adds products, a note and field values. The stage is first looked up by name
 * among the active processes. Then the dates, status, name and text fields are normalized, and
 * creation is tried up to three times, each fallback inside the previous attempt's catch. Products
 * are added through up to three strategies, and instance-level skip flags carry over between calls
 * on the same object. Nearly every later step catches its own exception, so one failed field does
 * not stop the rest, and a final Update commits everything.
 */
namespace ACTFMFunctions {
    using Act.Data;
    using Act.Framework;
    using Act.Framework.ComponentModel;
    using Act.Framework.Contacts;
    using Act.Framework.Entities;
    using Act.Framework.Groups;
    using Act.Framework.Opportunities;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;


    public partial class ACTFMFunctions {


        /// <summary>
        /// Returns the saved opportunity, or null when the outer catch runs. The product arrays are
        /// parallel and matched by index to ProductNames, so a shorter array only loses values for
        /// the positions it lacks. Process and Stage are matched by name without regard to case,
        /// and Status is free text mapped to an OpportunityStatus below.
        /// </summary>
        public Act.Framework.Opportunities.Opportunity ACTCreateOpportunity(Act.Framework.Contacts.ContactList Contacts, Act.Framework.Groups.GroupList Groups, Act.Framework.Companies.CompanyList Companies, string Name, int Probability, string Status, System.DateTime OpenDate, System.DateTime estCloseDate, System.DateTime actCloseDate, bool MakeItPrivate, string Process, string Stage, double OppTotal, string[] ProductNames, string[] ProductIDs, string[] ProductQuantity, string[] ProductCost, string[] ProductPrice, string[] ProductDiscount, string RecordManager, string Details, string User1, string User2, string User3, string User4, string User5, string User6, string User7, string User8, string Reason, string ReferredBy, string Competitor)
        {
            try {
                Act.Framework.Opportunities.Opportunity opp = null;
                // The active processes are read once and used both for the stage lookup and for
                // the default stage. If there are none and no stage was found, procs[0] throws and
                // the method returns null.
                Act.Framework.Opportunities.Process[] procs = ACTFM.StageManager.ActiveProcesses;
                Act.Framework.Opportunities.Stage stage = null;
                // Non-short-circuit & is used, so both operands are always evaluated. There are
                // four outcomes. If both names are non-empty, the search stays inside the named
                // process. If Process is empty and Stage is not, the first stage with that name in
                // any process is used. If Process is null, the last match across all processes is
                // used. If Stage is null, no search runs and the default stage applies later.
                if (((Process != null) 
                            & (Stage != null))) {
                    if ((!string.IsNullOrEmpty(Process) 
                                & !string.IsNullOrEmpty(Stage))) {
                        int stopExpr = (procs.Length - 1);
                        int i = 0;
                        while ((i <= stopExpr)) {
                            // The loops have no break, so when the named process holds two stages
                            // with the same name, the later one wins. A later process with the
                            // same name also overrides an earlier one.
                            if ((procs[i].Name.ToUpper() == Process.ToUpper())) {
                                int stopExpr1 = (procs[i].Stages.Length - 1);
                                int j = 0;
                                while ((j <= stopExpr1)) {
                                    if ((procs[i].Stages[j].Name.ToUpper() == Stage.ToUpper())) {
                                        stage = procs[i].Stages[j];
                                    }
                                    j = (j + 1);
                                }
                            }
                            i = (i + 1);
                        }
                    }
                    else if (!string.IsNullOrEmpty(Stage)) {
                        int stopExpr2 = (procs.Length - 1);
                        int p = 0;
                        while ((p <= stopExpr2)) {
                            int stopExpr3 = (procs[p].Stages.Length - 1);
                            int q = 0;
                            while ((q <= stopExpr3)) {
                                if ((procs[p].Stages[q].Name.ToUpper() == Stage.ToUpper())) {
                                    stage = procs[p].Stages[q];
                                    break;
                                }
                                q = (q + 1);
                            }
                            // Once the inner loop has found a stage, this stops the outer loop
                            // too, so the first process in array order wins. For example, if
                            // "Qualify" exists in processes A and B, A's stage is kept.
                            if ((stage != null)) {
                                break;
                            }
                            p = (p + 1);
                        }
                    }
                }
                else if ((Stage != null)) {
                    int stopExpr5 = (procs.Length - 1);
                    int s = 0;
                    while ((s <= stopExpr5)) {
                        int stopExpr6 = (procs[s].Stages.Length - 1);
                        int u = 0;
                        while ((u <= stopExpr6)) {
                            if ((procs[s].Stages[u].Name.ToUpper() == Stage.ToUpper())) {
                                stage = procs[s].Stages[u];
                            }
                            u = (u + 1);
                        }
                        s = (s + 1);
                    }
                }
                try {
                    estCloseDate.ToString("yyyy-MM-dd h:mm:ss tt");
                    // Any estimated close date before 1970 is replaced, including
                    // default(DateTime), whose year is 1. The new date is today at midnight local
                    // time plus 30 days.
                    if ((estCloseDate.Year < 1970)) {
                        estCloseDate = Microsoft.VisualBasic.DateAndTime.Now.Date.AddDays(30D);
                    }
                }
                catch (System.Exception) {
                    estCloseDate = Microsoft.VisualBasic.DateAndTime.Now.Date.AddDays(30D);
                }
                try {
                    actCloseDate.ToString("yyyy-MM-dd h:mm:ss tt");
                    if ((actCloseDate.Year < 1970)) {
                        // A pre-1970 actual close date becomes DateTime.MinValue (tick 0). That
                        // value still fails the Year > 1970 tests below and is later written as
                        // ActualCloseDate.
                        actCloseDate = new System.DateTime(0L);
                    }
                }
                catch (System.Exception) {
                    actCloseDate = new DateTime(0L);
                }
                try {
                    OpenDate.ToString("yyyy-MM-dd h:mm:ss tt");
                    if ((OpenDate.Year < 1970)) {
                        // A pre-1970 open date becomes today's date at midnight.
                        OpenDate = Microsoft.VisualBasic.DateAndTime.Now.Date;
                    }
                }
                catch (System.Exception) {
                    OpenDate = Microsoft.VisualBasic.DateAndTime.Now.Date;
                }
                try {
                    MakeItPrivate.ToString();
                }
                catch (System.Exception) {
                    MakeItPrivate = false;
                }
                try {
                    // A null Name makes ToString throw, and the catch supplies the default name.
                    // From here on Name is non-null, so its Length can be read safely.
                    Name.ToString();
                }
                catch (System.Exception) {
                    Name = "New Opportunity";
                }
                if ((object.ReferenceEquals(Status, null) == true)) {
                    Status = "Open";
                }
                Act.Framework.Opportunities.OpportunityStatus oppStatus;
                try {
                    // The keyword tests run in this order and the first that succeeds decides the
                    // status. Text that passes the "activ" test maps to Inactive. Unmatched text,
                    // or an exception from a test, gives Open.
                    if (Parser.IsInStr(Status, "open")) {
                        oppStatus = Act.Framework.Opportunities.OpportunityStatus.Open;
                    }
                    else if (Parser.IsInStr(Status, "won")) {
                        oppStatus = Act.Framework.Opportunities.OpportunityStatus.Won;
                    }
                    else if ((Parser.IsInStr(Status, "lost") | Parser.IsInStr(Status, "closed"))) {
                        oppStatus = Act.Framework.Opportunities.OpportunityStatus.Lost;
                    }
                    else if (Parser.IsInStr(Status, "activ")) {
                        oppStatus = Act.Framework.Opportunities.OpportunityStatus.Inactive;
                    }
                    else {
                        oppStatus = Act.Framework.Opportunities.OpportunityStatus.Open;
                    }
                }
                catch (System.Exception) {
                    oppStatus = Act.Framework.Opportunities.OpportunityStatus.Open;
                }
                Act.Framework.Users.User RManager = default(Act.Framework.Users.User);
                try {
                    // The record manager is looked up by the RecordManager text, and the current
                    // user is used when none is found. If GetUser throws, RManager stays null, and
                    // the note creation below then fails at RManager.ID and is skipped.
                    RManager = ACTFM.Users.GetUser(RecordManager);
                    if ((RManager == null)) {
                        RManager = ACTFM.CurrentUser;
                    }
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                // This fallback is the first stage of the first active process. It is used
                // whenever the name search found nothing or Stage was null.
                if ((null == stage)) {
                    stage = procs[0].Stages[0];
                }
                // Null text parameters become empty strings. This keeps the Length reads in the
                // truncation blocks and in the error dialog below from throwing.
                if ((object.ReferenceEquals(User1, null) == true)) {
                    User1 = "";
                }
                if ((object.ReferenceEquals(User2, null) == true)) {
                    User2 = "";
                }
                if ((object.ReferenceEquals(User3, null) == true)) {
                    User3 = "";
                }
                if ((object.ReferenceEquals(User4, null) == true)) {
                    User4 = "";
                }
                if ((object.ReferenceEquals(User5, null) == true)) {
                    User5 = "";
                }
                if ((object.ReferenceEquals(User6, null) == true)) {
                    User6 = "";
                }
                if ((object.ReferenceEquals(User7, null) == true)) {
                    User7 = "";
                }
                if ((object.ReferenceEquals(User8, null) == true)) {
                    User8 = "";
                }
                if ((object.ReferenceEquals(Details, null) == true)) {
                    Details = "";
                }
                if ((object.ReferenceEquals(Reason, null) == true)) {
                    Reason = "";
                }
                if ((object.ReferenceEquals(ReferredBy, null) == true)) {
                    ReferredBy = "";
                }
                if ((object.ReferenceEquals(Competitor, null) == true)) {
                    Competitor = "";
                }
                string descInfo = "";
                // Only names longer than 65 characters are split. Shorter names pass through
                // unchanged apart from the trailing-dash trim below.
                if ((Name.Length > 65)) {
                    try {
                        if (Parser.IsInStr(Strings.Mid(Name, 1, 66), "-")) {
                            // A long name is split at its first "-" when that dash is within the
                            // first 66 characters. Everything after the dash,
                            // plus a line break, becomes descInfo, which is later put in front of
                            // Details. For example, "Big Deal - phase two..." keeps "Big Deal " as
                            // the name and moves " phase two...\r\n" into descInfo.
                            descInfo = (Strings.Mid(Name, (Strings.InStr(Name, "-", CompareMethod.Binary) + 1), Strings.Len(Name)) + "\r\n");
                            // InStr is 1-based, so InStr - 1 is the length of the text before the
                            // dash, at most 65 characters.
                            Name = Strings.Mid(Name, 1, (Strings.InStr(Name, "-", CompareMethod.Binary) - 1));
                        }
                        else if (Parser.IsInStr(Strings.Mid(Name, 1, 66), ":")) {
                            // This is the same split as for "-", used only when the name has no
                            // dash within its first 66 characters. A colon is therefore never the
                            // split point when such a dash is also present.
                            descInfo = (Strings.Mid(Name, (Strings.InStr(Name, ":", CompareMethod.Binary) + 1), Strings.Len(Name)) + "\r\n");
                            Name = Strings.Mid(Name, 1, (Strings.InStr(Name, ":", CompareMethod.Binary) - 1));
                        }
                        else {
                            // With no separator the name is cut to 65 characters, and the
                            // cut-off tail, plus a line break, becomes descInfo.
                            descInfo = (Strings.Mid(Name, 66) + "\r\n");
                            Name = Strings.Mid(Name, 1, 65);
                        }
                    }
                    catch (System.Exception) {
                        // If the split throws, the name is cut by this fallback. It keeps 65 minus
                        // the position of the first space in Parser.strrev's result over the first
                        // 65 characters. When no space is found, InStr returns 0 and all 65
                        // characters stay. descInfo keeps whatever value it had before the
                        // failure.
                        string reversedName = Parser.strrev(Strings.Mid(Name, 1, 65));
                        Name = Strings.Mid(Name, 1, (65 - Strings.InStr(reversedName, " ", CompareMethod.Binary)));
                    }
                }
                try {
                    // One trailing "-" is dropped, for example "Big Deal -" becomes "Big Deal ".
                    // For an empty Name, Len is 0 and Mid's start of 0 throws, which the empty
                    // catch absorbs.
                    if (Strings.Mid(Name, Strings.Len(Name), 1) == "-") {
                        Name = Strings.Mid(Name, 1, (Strings.Len(Name) - 1));
                    }
                }
                catch (System.Exception) {
                    // Empty Catch
                }
                if ((User1 != null)) {
                    try {
                        // Each text field is cut to the length that ACTGetFieldLength reports for
                        // the opportunity field. A reported length of zero or less leaves the
                        // value untouched. For example, a maximum of 50 reduces an 80-character
                        // value to its first 50 characters. A failed lookup leaves the value as
                        // is.
                        int max = this.ACTGetFieldLength("OPPORTUNITY FIELD 1", (EntityType.Opportunity));
                        if (((User1.Length > max) 
                                    && (max > 0))) {
                            User1 = Strings.Mid(User1, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                if ((User2 != null)) {
                    try {
                        int max = this.ACTGetFieldLength("OPPORTUNITY FIELD 2", (EntityType.Opportunity));
                        if (((User2.Length > max) 
                                    && (max > 0))) {
                            User2 = Strings.Mid(User2, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                if ((User3 != null)) {
                    try {
                        int max = this.ACTGetFieldLength("OPPORTUNITY FIELD 3", (EntityType.Opportunity));
                        if (((User3.Length > max) 
                                    && (max > 0))) {
                            User3 = Strings.Mid(User3, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                if ((User4 != null)) {
                    try {
                        int max = this.ACTGetFieldLength("OPPORTUNITY FIELD 4", (EntityType.Opportunity));
                        if (((User4.Length > max) 
                                    && (max > 0))) {
                            User4 = Strings.Mid(User4, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                if ((User5 != null)) {
                    try {
                        int max = this.ACTGetFieldLength("OPPORTUNITY FIELD 5", (EntityType.Opportunity));
                        if (((User5.Length > max) 
                                    && (max > 0))) {
                            User5 = Strings.Mid(User5, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                if ((User6 != null)) {
                    try {
                        int max = this.ACTGetFieldLength("OPPORTUNITY FIELD 6", (EntityType.Opportunity));
                        if (((User6.Length > max) 
                                    && (max > 0))) {
                            User6 = Strings.Mid(User6, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                if ((User7 != null)) {
                    try {
                        int max = this.ACTGetFieldLength("OPPORTUNITY FIELD 7", (EntityType.Opportunity));
                        if (((User7.Length > max) 
                                    && (max > 0))) {
                            User7 = Strings.Mid(User7, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                if ((User8 != null)) {
                    try {
                        int max = this.ACTGetFieldLength("OPPORTUNITY FIELD 8", (EntityType.Opportunity));
                        if (((User8.Length > max) 
                                    && (max > 0))) {
                            User8 = Strings.Mid(User8, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                // The same cap applies to the three named fields, looked up by their display names
                // "Referred By", "Reason" and "Competitor".
                if ((ReferredBy != null)) {
                    try {
                        int max = this.ACTGetFieldLength("Referred By", (EntityType.Opportunity));
                        if (((ReferredBy.Length > max) 
                                    && (max > 0))) {
                            ReferredBy = Strings.Mid(ReferredBy, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                if ((Reason != null)) {
                    try {
                        int max = this.ACTGetFieldLength("Reason", (EntityType.Opportunity));
                        if (((Reason.Length > max) 
                                    && (max > 0))) {
                            Reason = Strings.Mid(Reason, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                if ((Competitor != null)) {
                    try {
                        int max = this.ACTGetFieldLength("Competitor", (EntityType.Opportunity));
                        if (((Competitor.Length > max) 
                                    && (max > 0))) {
                            Competitor = Strings.Mid(Competitor, 1, max);
                        }
                    }
                    catch (System.Exception) {
                        // Empty Catch
                    }
                }
                try {
                    // The eight field descriptors are used only on the last creation attempt to
                    // convert the user values to each field's type. If any lookup here throws,
                    // creation is skipped entirely and the diagnostic dialogs below run with opp
                    // still null.
                    Act.Framework.ComponentModel.DBFieldDescriptor dbField1 = this.ACTGetDBFieldObject("OPPORTUNITY FIELD 1", "Opportunity", false, false);
                    Act.Framework.ComponentModel.DBFieldDescriptor dbField2 = this.ACTGetDBFieldObject("OPPORTUNITY FIELD 2", "Opportunity", false, false);
                    Act.Framework.ComponentModel.DBFieldDescriptor dbField3 = this.ACTGetDBFieldObject("OPPORTUNITY FIELD 3", "Opportunity", false, false);
                    Act.Framework.ComponentModel.DBFieldDescriptor dbField4 = this.ACTGetDBFieldObject("OPPORTUNITY FIELD 4", "Opportunity", false, false);
                    Act.Framework.ComponentModel.DBFieldDescriptor dbField5 = this.ACTGetDBFieldObject("OPPORTUNITY FIELD 5", "Opportunity", false, false);
                    Act.Framework.ComponentModel.DBFieldDescriptor dbField6 = this.ACTGetDBFieldObject("OPPORTUNITY FIELD 6", "Opportunity", false, false);
                    Act.Framework.ComponentModel.DBFieldDescriptor dbField7 = this.ACTGetDBFieldObject("OPPORTUNITY FIELD 7", "Opportunity", false, false);
                    Act.Framework.ComponentModel.DBFieldDescriptor dbField8 = this.ACTGetDBFieldObject("OPPORTUNITY FIELD 8", "Opportunity", false, false);
                    Act.Framework.Opportunities.OpportunityProduct[] oppProducts = null;
                    try {
                        oppProducts = new Act.Framework.Opportunities.OpportunityProduct[(ProductNames.Length)];
                        int stopExpr09 = (oppProducts.Length - 1);
                        int i = 0;
                        while ((i <= stopExpr09)) {
                            try {
                                oppProducts[i].Name = Parser.GetString(ProductNames[i]);
                                oppProducts[i].ItemNumber = Parser.GetString(ProductIDs[i]);
                                oppProducts[i].Cost = Parser.GetDecimal(ProductCost[i]);
                                oppProducts[i].Price = Parser.GetDecimal(ProductPrice[i]);
                                oppProducts[i].Quantity = Parser.GetDecimal(ProductQuantity[i]);
                                oppProducts[i].Discount = Parser.GetDecimal(ProductDiscount[i]);
                            }
                            catch (System.Exception) {
                            }
                            i = (i + 1);
                        }
                    }
                    catch (System.Exception) {
                        //do nothing
                    }
                    try {
                        if (estCloseDate.Year > 1970) {
                            if (actCloseDate.Year > 1970) {
                                // All four branches make the same call with the mapped oppStatus.
                                // The retry below passes status Open.
                                opp = ACTFM.Opportunities.CreateOpportunity(Name, oppStatus, stage, estCloseDate, MakeItPrivate);
                            }
                            else {
                                opp = ACTFM.Opportunities.CreateOpportunity(Name, oppStatus, stage, estCloseDate, MakeItPrivate);
                            }
                        }
                        else if (actCloseDate.Year > 1970) {
                            opp = ACTFM.Opportunities.CreateOpportunity(Name, oppStatus, stage, estCloseDate, MakeItPrivate);
                        }
                        else {
                            opp = ACTFM.Opportunities.CreateOpportunity(Name, oppStatus, stage, estCloseDate, MakeItPrivate);
                        }
                    }
                    catch (System.Exception) {
                        // Reached when creation with the mapped status throws. A Won, Lost or
                        // Inactive request is then retried as Open with the same name, stage, date
                        // and privacy.
                        try {
                            if (estCloseDate.Year > 1970) {
                                if (actCloseDate.Year > 1970) {
                                    opp = ACTFM.Opportunities.CreateOpportunity(Name, Act.Framework.Opportunities.OpportunityStatus.Open, stage, estCloseDate, MakeItPrivate);
                                }
                                else {
                                    opp = ACTFM.Opportunities.CreateOpportunity(Name, Act.Framework.Opportunities.OpportunityStatus.Open, stage, estCloseDate, MakeItPrivate);
                                }
                            }
                            else if (actCloseDate.Year > 1970) {
                                opp = ACTFM.Opportunities.CreateOpportunity(Name, Act.Framework.Opportunities.OpportunityStatus.Open, stage, estCloseDate, MakeItPrivate);
                            }
                            else {
                                opp = ACTFM.Opportunities.CreateOpportunity(Name, Act.Framework.Opportunities.OpportunityStatus.Open, stage, estCloseDate, MakeItPrivate);
                            }
                        }
                        catch (System.Exception) {
                            // This last attempt also uses the status mapped from the Status text.
                            // The typed user fields that follow are written only on this path.
                            opp = ACTFM.Opportunities.CreateOpportunity(Name, oppStatus, stage, estCloseDate, MakeItPrivate);
                            // On this last path the open date and total are saved along with the
                            // typed user fields. Both are written again later in the method.
                            opp.OpenDate = OpenDate;
                            opp.ProductTotal = Microsoft.VisualBasic.CompilerServices.Conversions.ToDecimal(OppTotal);
                            try {
                                // Each typed write has its own try, so a value that fails to
                                // convert for one field does not stop the other fields or the
                                // Update below.
                                opp.User1 = GetDataAsTypeForField(dbField1, User1);
                            }
                            catch (System.Exception) {
                            }
                            try {
                                opp.User2 = GetDataAsTypeForField(dbField2, User2);
                            }
                            catch (System.Exception) {
                            }
                            try {
                                opp.User3 = GetDataAsTypeForField(dbField3, User3);
                            }
                            catch (System.Exception) {
                            }
                            try {
                                opp.User4 = GetDataAsTypeForField(dbField4, User4);
                            }
                            catch (System.Exception) {
                            }
                            try {
                                opp.User5 = GetDataAsTypeForField(dbField5, User5);
                            }
                            catch (System.Exception) {
                            }
                            try {
                                opp.User6 = GetDataAsTypeForField(dbField6, User6);
                            }
                            catch (System.Exception) {
                            }
                            try {
                                opp.User7 = GetDataAsTypeForField(dbField7, User7);
                            }
                            catch (System.Exception) {
                            }
                            try {
                                opp.User8 = GetDataAsTypeForField(dbField8, User8);
                            }
                            catch (System.Exception) {
                            }
                            try {
                                opp.Update();
                            }
                            catch (System.Exception) {
                            }
                        }
                    }
                }
                catch (System.Exception ex3) {
                    // This dialog is modal, so execution waits until the user closes it. Every
                    // length shown is readable because Name and all twelve text fields were made
                    // non-null above.
                    Interaction.MsgBox(("Name.Length:  " + Name.Length.ToString()) + ((("\r\nUser1.Length:  " + User1.Length.ToString()) + ((("\r\nUser2.Length:  " + User2.Length.ToString()) + ((("\r\nUser3.Length:  " + User3.Length.ToString()) + ((("\r\nUser4.Length:  " + User4.Length.ToString()) + ((("\r\nUser5.Length:  " + User5.Length.ToString()) + ((("\r\nUser6.Length:  " + User6.Length.ToString()) + ((("\r\nUser7.Length:  " + User7.Length.ToString()) + ((("\r\nUser8.Length:  " + User8.Length.ToString()) + ((("\r\nReason.Length:  " + Reason.Length.ToString()) + ((("\r\nCompetitor.Length:  " + Competitor.Length.ToString()) + ("\r\nReferredBy.Length:  " + ReferredBy.Length.ToString()))))))))))))))))))))), Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
                    // After both dialogs, execution carries on with opp still null. Each later
                    // step then fails inside its own try, the final Update throws, and the method
                    // returns null.
                    Interaction.MsgBox(((("Error creating opportunity:  " + ex3.Message) + ("\r\n\r\n" + ex3.StackTrace))), Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
                }
                try {
                    // Products are added only when the opportunity reports none. This avoids
                    // adding a second copy when one of the create attempts already produced
                    // products.
                    int productCount = 0;
                    try {
                        // The product count is read twice. If both reads fail, productCount stays 0, and
                        // products are added as though none exist.
                        productCount = opp.GetProducts(null).Count;
                    }
                    catch (System.Exception) {
                        //do nothing
                    }
                    try {
                        if ((productCount == 0)) {
                            productCount = opp.GetProducts(null).Count;
                        }
                    }
                    catch (System.Exception) {
                        //Do nothing
                    }
                    // A null ProductNames skips product adding altogether. Otherwise one product
                    // is attempted per name, even if the other arrays are shorter.
                    if (((productCount == 0) 
                                && (object.ReferenceEquals(ProductNames, null) == false))) {
                        int stopExpr49 = (ProductNames.Length - 1);
                        int i = 0;
                        while ((i <= stopExpr49)) {
                            try {
                                // This default description counts from zero. Conversion.Str gives
                                // a leading space for non-negative numbers, for example " 3",
                                // which Trim removes, so the result is "Product 3".
                                string ProdDesc = ("Product " + Strings.Trim(Conversion.Str(i)));
                                string ProdID = "";
                                decimal ProdCost = default(decimal);
                                decimal ProdPrice = default(decimal);
                                decimal ProdQty = default(decimal);
                                decimal ProdDisc = default(decimal);
                                try {
                                    // A null name element throws here and an empty one fails the
                                    // test, so both keep the numbered default.
                                    if ((ProductNames[i].Length != 0)) {
                                        ProdDesc = ProductNames[i];
                                    }
                                }
                                catch (System.Exception) {
                                    ProdDesc = ("Product " + Strings.Trim(Conversion.Str(i)));
                                }
                                try {
                                    // A missing element, because the array is null or shorter than
                                    // ProductNames, throws and leaves the ID empty. For example,
                                    // two names with one ID give the second product "".
                                    ProdID = ProductIDs[i];
                                }
                                catch (System.Exception) {
                                    ProdID = "";
                                }
                                try {
                                    // A cost that does not convert to a decimal, or is missing,
                                    // becomes 0. Price, quantity and discount follow the same
                                    // rule.
                                    ProdCost = Microsoft.VisualBasic.CompilerServices.Conversions.ToDecimal(ProductCost[i]);
                                }
                                catch (System.Exception) {
                                    ProdCost = 0M;
                                }
                                try {
                                    ProdPrice = Microsoft.VisualBasic.CompilerServices.Conversions.ToDecimal(ProductPrice[i]);
                                }
                                catch (System.Exception) {
                                    ProdPrice = 0M;
                                }
                                try {
                                    ProdQty = Microsoft.VisualBasic.CompilerServices.Conversions.ToDecimal(ProductQuantity[i]);
                                }
                                catch (System.Exception) {
                                    ProdQty = 0M;
                                }
                                try {
                                    ProdDisc = Microsoft.VisualBasic.CompilerServices.Conversions.ToDecimal(ProductDiscount[i]);
                                }
                                catch (System.Exception) {
                                    ProdDisc = 0M;
                                }
                                // The three strategies below are tried in order, each only while
                                // productAdded is false and its own skip flag is clear. A flag is
                                // set only when the failure message passes the "not found" test.
                                // After that, its strategy is skipped for every later product and
                                // every later call on this instance.
                                bool productAdded = false;
                                if ((this.boolSkipAddProduct == false)) {
                                    try {
                                        Act.Framework.Opportunities.OpportunityProduct temp = ACTFM.Products.OpportunityProductManager.CreateCustomEntity();
                                        temp.Name = ProdDesc;
                                        // A ProdID that is not a GUID, including the empty
                                        // default, makes Guid.Parse throw. That product then falls
                                        // through to the next strategy, and the flag is set only
                                        // if the exception message passes the "not found" test.
                                        temp.ProductID = System.Guid.Parse(ProdID);
                                        temp.Cost = ProdCost;
                                        temp.Price = ProdPrice;
                                        temp.Quantity = ProdQty;
                                        temp.Discount = ProdDisc;
                                        opp.UpdateProducts(new Act.Framework.Opportunities.OpportunityProduct[] {
                                                                temp}, null);
                                        productAdded = true;
                                    }
                                    catch (System.Exception ep) {
                                        if (Parser.IsInStr(ep.Message, "not found")) {
                                            this.boolSkipAddProduct = true;
                                        }
                                    }
                                }
                                if (((this.boolSkipCustomSubEntityManager == false) 
                                            && (productAdded == false))) {
                                    try {
                                        System.Collections.Generic.List<Act.Framework.Opportunities.OpportunityProduct> products = new System.Collections.Generic.List<Act.Framework.Opportunities.OpportunityProduct>();
                                        // This strategy gets the entity from the custom sub-entity
                                        // manager named "OpportunityProduct". It stores the ID as
                                        // ItemNumber, so IDs that are not GUIDs still reach the
                                        // record.
                                        Act.Framework.Opportunities.OpportunityProduct temp = ACTFM.CustomEntities.GetSubEntityManager<Act.Framework.Opportunities.OpportunityProduct>("OpportunityProduct").CreateCustomEntity();
                                        temp.Name = ProdDesc;
                                        temp.Price = ProdPrice;
                                        temp.Quantity = ProdQty;
                                        temp.ItemNumber = ProdID;
                                        temp.Cost = ProdCost;
                                        temp.Discount = ProdDisc;
                                        products.Add(temp);
                                        opp.UpdateProducts(products.ToArray(), null);
                                        productAdded = true;
                                    }
                                    catch (System.Exception ep) {
                                        if (Parser.IsInStr(ep.Message, "not found")) {
                                            this.boolSkipCustomSubEntityManager = true;
                                        }
                                    }
                                }
                                if (((this.boolSkipOpportunityProductManager == false) 
                                            && (productAdded == false))) {
                                    try {
                                        // The last strategy saves the product itself with
                                        // temp.Update() instead of through opp.UpdateProducts. The
                                        // link to this opportunity is set first. If linking fails,
                                        // the save is still attempted, and productAdded is set
                                        // only when the save succeeds.
                                        Act.Framework.Opportunities.OpportunityProduct temp = ACTFM.Products.OpportunityProductManager.CreateCustomEntity();
                                        temp.Name = ProdDesc;
                                        temp.Price = ProdPrice;
                                        temp.Quantity = ProdQty;
                                        temp.ItemNumber = ProdID;
                                        temp.Cost = ProdCost;
                                        temp.Discount = ProdDisc;
                                        try {
                                            temp.SetOpportunities(ACTFM.Opportunities.GetOpportunityAsOpportunityList(opp));
                                        }
                                        catch (System.Exception) {
                                        }
                                        try {
                                            temp.Update();
                                            productAdded = true;
                                        }
                                        catch (System.Exception) {
                                        }
                                    }
                                    catch (System.Exception ep) {
                                        if (Parser.IsInStr(ep.Message, "not found")) {
                                            this.boolSkipOpportunityProductManager = true;
                                        }
                                    }
                                }
                            }
                            catch (System.Exception) {
                                //Do Nothing
                            }
                            // The counter increment sits outside the per-product try, so a failure
                            // in one product never stops the loop from moving on.
                            i = (i + 1);
                        }
                    }
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    // The Details field gets the overflow from the name split first, then the
                    // caller's Details. This value replaces any Details text written earlier.
                    opp.OpportunityFields[Act.Framework.Opportunities.StandardOpportunityField.Details] = descInfo + Details;
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    // A note is created only when the combined text is not blank after trimming.
                    // For example, a 66-character name whose first dash is its last character
                    // leaves descInfo as just a line break. With empty Details, no note is
                    // created.
                    if ((0 < (descInfo.Trim() + Details.Trim()).Trim().Length)) {
                        Act.Framework.Notes.NoteType noteType = null;
                        Act.Framework.Notes.NoteType[] noteTypes = ACTFM.Notes.GetNoteTypes();
                        int stopExpr27 = (noteTypes.Length - 1);
                        int i = 0;
                        while ((i <= stopExpr27)) {
                            // The note type is matched by the exact, case-sensitive name "Note".
                            // If several match, the last one is used, and if none match, noteType
                            // stays null.
                            if ((noteTypes[i].Name == "Note")) {
                                noteType = noteTypes[i];
                            }
                            i = (i + 1);
                        }
                        // The note is linked to the same contacts, groups and companies as the
                        // opportunity, plus the opportunity itself. RManager.ID is passed for both
                        // user arguments, so a null RManager makes this throw and no note is
                        // created.
                        ACTFM.Notes.CreateNote(noteType, (descInfo + Details), Microsoft.VisualBasic.DateAndTime.Now, MakeItPrivate, Contacts, Groups, Companies, ACTFM.Opportunities.GetOpportunityAsOpportunityList(opp), null, RManager.ID, RManager.ID);
                    }
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    // Probability is passed through as given. No range check is applied in this
                    // method.
                    opp.Probability = Probability;
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    // As in the Contact overload, the user fields are written as plain text on
                    // every path, over any typed values set by the last create attempt.
                    opp.User1 = User1;
                    opp.User2 = User2;
                    opp.User3 = User3;
                    opp.User4 = User4;
                    opp.User5 = User5;
                    opp.User6 = User6;
                    opp.User7 = User7;
                    opp.User8 = User8;
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    // The typed Reason property is tried first. If it throws, the value is written
                    // through SetData by field name. Competitor below follows the same pattern.
                    opp.Reason = Reason;
                }
                catch (System.Exception) {
                    try {
                        SetData(opp, "Reason", Reason, false, false, false);
                    }
                    catch (System.Exception) {
                    }
                }
                try {
                    opp.Competitor = Competitor;
                }
                catch (System.Exception) {
                    try {
                        SetData(opp, "Competitor", Competitor, false, false, false);
                    }
                    catch (System.Exception) {
                    }
                }
                try {
                    // The ReferredBy text goes to the Source property. Its fallback writes to the
                    // field named "Referred By".
                    opp.Source = ReferredBy;
                }
                catch (System.Exception) {
                    try {
                        SetData(opp, "Referred By", ReferredBy, false, false, false);
                    }
                    catch (System.Exception) {
                    }
                }
                try {
                    // The contact IDs are linked with a null list of IDs to remove. If that
                    // throws, the same IDs are gathered with a loop and passed with an empty
                    // removal array. A null Contacts makes both attempts throw, so no contacts are
                    // linked.
                    opp.UpdateContacts(Contacts.Select(x => x.ID).ToArray(), null);
                }
                catch (System.Exception) {
                    try {
                        List<Guid> forConts = new List<Guid>();
                        int stopExpr19 = (Contacts.Count - 1);
                        int i = 0;
                        while ((i <= stopExpr19)) {
                            forConts.Add(Contacts[i].ID);
                            i = (i + 1);
                        }
                        opp.UpdateContacts(forConts.ToArray(), new Guid[] {
                                            });
                    }
                    catch (System.Exception) {
                    }
                }
                try {
                    // Companies use the same two-step linking as contacts. A null CompanyList
                    // leaves the opportunity without company links.
                    opp.UpdateCompanies(Companies.Select(x => x.ID).ToArray(), null);
                }
                catch (System.Exception) {
                    try {
                        List<Guid> forCompanies = new List<Guid>();
                        int stopExpr22 = (Companies.Count - 1);
                        int i = 0;
                        while ((i <= stopExpr22)) {
                            forCompanies.Add(Companies[i].ID);
                            i = (i + 1);
                        }
                        opp.UpdateCompanies(forCompanies.ToArray(), new Guid[] {
                                            });
                    }
                    catch (System.Exception) {
                    }
                }
                try {
                    // Groups use the same two-step linking. A null GroupList leaves the
                    // opportunity without group links.
                    opp.UpdateGroups(Groups.Select(x => x.ID).ToArray(), null);
                }
                catch (System.Exception) {
                    try {
                        List<Guid> forGroups = new List<Guid>();
                        int stopExpr25 = (Groups.Count - 1);
                        int i = 0;
                        while ((i <= stopExpr25)) {
                            forGroups.Add(Groups[i].ID);
                            i = (i + 1);
                        }
                        opp.UpdateGroups(forGroups.ToArray(), new Guid[] {
                                            });
                    }
                    catch (System.Exception) {
                    }
                }
                try {
                    // The manager resolved near the top is applied here. If that lookup threw,
                    // RManager is null at this point.
                    opp.SetRecordManager(RManager);
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    OppTotal.ToString("#,###");
                }
                catch (System.Exception) {
                    OppTotal = 0;
                }
                try {
                    // The double total is converted to a decimal. NaN, infinity or a value outside
                    // the decimal range makes Convert.ToDecimal throw, which leaves ProductTotal
                    // as it was.
                    opp.ProductTotal = Convert.ToDecimal(OppTotal);
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    OpenDate.ToString("yyyy-MM-dd h:mm:ss tt");
                }
                catch (System.Exception) {
                    OpenDate = DateTime.Now;
                }
                try {
                    opp.OpenDate = OpenDate;
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    opp.EstimatedCloseDate = estCloseDate;
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    opp.EstimatedCloseDate = estCloseDate;
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    // When the caller gave no usable actual close date, this writes
                    // DateTime.MinValue, the value chosen during normalization above.
                    opp.ActualCloseDate = actCloseDate;
                }
                catch (System.Exception) {
                    //Do Nothing
                }
                try {
                    // A final save commits the manager, total and dates set after the record was
                    // created. If it fails, the error goes on to the outer catch, and null is
                    // returned rather than a record that was not saved.
                    opp.Update();
                }
                catch (System.Exception) {
                    throw;
                }
                // Reached only after the final Update succeeds, so the returned record has been
                // saved.
                return opp;
            }
            catch (System.Exception) {
                //Do Nothing
            }
            // null is returned only when something throws outside the inner catches, for example
            // during the stage lookup, or when the final save fails.
            return null;
        }
    }
}
