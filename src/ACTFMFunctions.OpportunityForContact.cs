/*
 * Builds a new opportunity through the Act framework session held in ACTFM from loosely typed
 * caller input, then links it to a contact, companies and groups, adds products and writes a note.
 * The input is normalized first. A sales stage is picked from the active processes, dates before
 * 1970 get defaults and the status text is mapped to an OpportunityStatus. Text fields are cut to
 * their field lengths, and a long name is split so that its tail moves into the details. Creation
 * is tried up to three times, and products are then added through whichever of three product
 * approaches works. Nearly every step swallows its own errors, so the method returns the saved
 * opportunity, or null when creation or the final save fails.
 */
using Act.Framework;
using Act.Framework.Opportunities;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Notes;
using Act.Framework.Users;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ACTFMFunctions;
using System.Linq.Expressions;

namespace ACTFMFunctions
{

    public partial class ACTFMFunctions
    {
        /// <summary>
        /// Returns the created and saved opportunity, or null. The product arrays are parallel:
        /// index i of ProductNames, ProductIDs, ProductCost, ProductPrice, ProductQuantity and
        /// ProductDiscount describes one product, and the length of ProductNames sets how many
        /// products are tried. Numeric product values arrive as strings and become 0 when they
        /// cannot be converted. RecordManager is passed to ACTFM.Users.GetUser. Status is matched
        /// by keyword rather than by exact value. Reason, ReferredBy and Competitor are optional
        /// and default to empty text.
        /// </summary>
        public Opportunity ACTCreateOpportunity(Contact Contact, GroupList Groups, CompanyList Companies, string Name, int Probability, string Status, DateTime OpenDate, DateTime estCloseDate, DateTime actCloseDate, bool MakeItPrivate, string processName, string stageName, double OppTotal, string[] ProductNames, string[] ProductIDs, string[] ProductQuantity, string[] ProductCost, string[] ProductPrice, string[] ProductDiscount, string RecordManager, string Details, string User1, string User2, string User3, string User4, string User5, string User6, string User7, string User8, string Reason = "", string ReferredBy = "", string Competitor = "")
        {
            try
            {
                // Holds the result; it shares the method's name only as a local. It stays null
                // until one of the CreateOpportunity calls succeeds, and every step after creation
                // reads it.
                Opportunity ACTCreateOpportunity = null;

                // Only active processes are candidates. Several fallbacks below take
                // Processes[0].Stages[0], so the session needs at least one active process that
                // has at least one stage. Otherwise the indexing throws, the exception reaches the
                // outermost catch, and the method returns null without creating anything.
                var Processes = ACTFM.StageManager.ActiveProcesses.ToList();
                Stage DefaultStage = null;
                Process DefaultProcess;
                // A lookup needs both names. If either is null, no stage is chosen here, and the
                // first stage of the first active process is used further down.
                if ((processName != null) & (stageName != null))
                {
                    // Matching ignores case by upper-casing both sides, so "sales process" finds a
                    // process named "Sales Process". When several match, the first in
                    // ActiveProcesses order wins.
                    DefaultProcess = Processes.Where((Process x) => x.Name.ToUpper() == processName.ToUpper()).FirstOrDefault();
                    if (DefaultProcess == null)
                    {
                        // An unknown process name does not stop creation. The opportunity goes to
                        // the first stage of the first active process, and stageName is then
                        // ignored entirely.
                        DefaultStage = Processes[0].Stages[0];
                    }
                    else
                    {
                        // The stage is looked up only inside the chosen process, again without
                        // regard to case, so a stage name that exists only in another process does
                        // not match.
                        DefaultStage = DefaultProcess.Stages.Where((Stage x) => x.Name.ToUpper() == stageName.ToUpper()).FirstOrDefault();
                        // An unknown stage falls back to the first stage of the matched process.
                        // If that process has no stages, DefaultStage stays null, and the fallback
                        // after the record manager lookup picks the first stage of the first
                        // active process.
                        if (DefaultStage == null & DefaultProcess.Stages.Length > 0)
                        {
                            DefaultStage = DefaultProcess.Stages[0];
                        }
                    }
                }
                // Scratch value shared by the three date defaults below. It is reassigned before
                // each use, so its default value never reaches the opportunity.
                DateTime today = default;
                try
                {
                    estCloseDate.ToString("yyyy-MM-dd h:mm:ss tt");
                    // Years before 1970 are treated as not given, which covers default(DateTime)
                    // and DateTime.MinValue. For example, an estCloseDate left at its default
                    // (year 1) becomes midnight today plus 30 days. This later goes to
                    // EstimatedCloseDate.
                    if (estCloseDate.Year < 1970)
                    {
                        today = DateAndTime.Now; today = today.Date;
                        estCloseDate = today.AddDays(30.0d);
                    }
                }
                catch (Exception)
                {
                    // Applies the same 30-day default when the formatting call above throws.
                    today = DateAndTime.Now; today = today.Date;
                    estCloseDate = today.AddDays(30.0d);
                }

                try
                {
                    actCloseDate.ToString("yyyy-MM-dd h:mm:ss tt");
                    // A missing actual close date becomes DateTime.MaxValue rather than a date
                    // near today. That value is what the method later writes to ActualCloseDate.
                    if (actCloseDate.Year < 1970 || actCloseDate == DateTime.MinValue)
                    {
                        actCloseDate = DateTime.MaxValue;
                    }
                }
                catch (Exception)
                {
                    actCloseDate = DateTime.MaxValue;
                }


                try
                {
                    OpenDate.ToString("yyyy-MM-dd h:mm:ss tt");
                    // A missing open date becomes midnight today with no offset, unlike the
                    // estimated close date, which is pushed 30 days ahead.
                    if (OpenDate.Year < 1970)
                    {
                        today = DateAndTime.Now;
                        OpenDate = today.Date;
                    }
                }
                catch
                {
                    today = DateAndTime.Now;

                    OpenDate = today.Date;
                }
                try
                {
                    MakeItPrivate.ToString();
                }
                catch
                {
                    MakeItPrivate = false;
                }
                try
                {
                    // Calling a method on a null string throws, so a null Name is replaced here
                    // with "New Opportunity". An empty string is kept and passes through to
                    // creation.
                    Name.ToString();
                }
                catch
                {
                    Name = "New Opportunity";
                }
                // A null status is read as open. Any other text goes through the keyword tests
                // below.
                if (Status is null)
                {
                    Status = "Open";
                }

                OpportunityStatus actStatus;
                try
                {
                    // Keywords are tested in the order open, won, lost or closed, activ. The first
                    // test that Parser.IsInStr passes decides the status, and text matching none
                    // of them, or an error thrown by the tests, gives Open.
                    if (Parser.IsInStr(Status, "open"))
                    {
                        actStatus = OpportunityStatus.Open;
                    }
                    else if (Parser.IsInStr(Status, "won"))
                    {
                        actStatus = OpportunityStatus.Won;
                    }
                    else if (Parser.IsInStr(Status, "lost") | Parser.IsInStr(Status, "closed"))
                    {
                        // Both "lost" and "closed" map to Lost. The single | evaluates both tests
                        // before deciding.
                        actStatus = OpportunityStatus.Lost;
                    }
                    else if (Parser.IsInStr(Status, "activ"))
                    {
                        // Checked last, so a status that also carries "open", "won", "lost" or
                        // "closed" never reaches Inactive.
                        actStatus = OpportunityStatus.Inactive;
                    }
                    else
                    {
                        actStatus = OpportunityStatus.Open;
                    }
                }
                catch
                {
                    actStatus = OpportunityStatus.Open;
                }

                // Starts as null, so a lookup that throws leaves no record manager at all instead
                // of falling back to the current user.
                User actRecordManager = null;
                try
                {
                    // When GetUser returns null, the signed-in user becomes the record manager. If
                    // GetUser throws, the assignment to CurrentUser is skipped and
                    // actRecordManager stays null, which the note step near the end depends on.
                    actRecordManager = ACTFM.Users.GetUser(RecordManager);
                    if (actRecordManager == null) actRecordManager = ACTFM.CurrentUser;
                }
                catch (Exception)
                {
                }
                // Final stage fallback for the cases still open: no process or stage name given,
                // or a matched process that has no stages.
                if (DefaultStage == null)
                {
                    DefaultStage = Processes[0].Stages[0];
                }
                // Null user fields, details and optional texts become empty strings. This lets the
                // length checks, concatenations and Trim calls below run on them without null
                // handling.
                if (User1 is null)
                    User1 = "";
                if (User2 is null)
                    User2 = "";
                if (User3 is null)
                    User3 = "";
                if (User4 is null)
                    User4 = "";
                if (User5 is null)
                    User5 = "";
                if (User6 is null)
                    User6 = "";
                if (User7 is null)
                    User7 = "";
                if (User8 is null)
                    User8 = "";
                if (Details is null)
                    Details = "";
                if (Reason is null)
                    Reason = "";
                if (ReferredBy is null)
                    ReferredBy = "";
                if (Competitor is null)
                    Competitor = "";

                // Receives the part of an over-long name that does not fit, followed by a line
                // break. It is put in front of Details, both for the details field and for the
                // note, and stays empty when the name fits.
                string FirstPartOfName = "";
                // Names of 65 characters or fewer are kept unchanged. Example without separators:
                // a 70-character name keeps characters 1 to 65, and characters 66 to 70 plus a
                // line break go to FirstPartOfName.
                if (Name.Length > 65)
                {
                    try
                    {
                        {
                            // Strings.Mid and Strings.InStr count from 1. The dash test looks only
                            // at the first 66 characters, so a dash further on falls through to
                            // the colon test and then to the plain cut.
                            if (Parser.IsInStr(Strings.Mid(Name, 1, 66), "-"))
                            {
                                // With a dash within the first 66 characters, everything after the
                                // first dash goes to the note and everything before it stays as
                                // the name. For example, "Acme - big renewal…" keeps "Acme " as
                                // the name. A later dash is not used, so the kept part is never
                                // over 65 characters.
                                FirstPartOfName = Strings.Mid(Name, Strings.InStr(Name, "-", CompareMethod.Binary) + 1, Strings.Len(Name)) + "\r\n";
                                // InStr returns the 1-based position of the first dash, and taking
                                // that position minus 1 characters keeps the text before it. The
                                // dash itself goes to neither part. For a dash at position 40,
                                // Name keeps characters 1 to 39 and the moved text starts at
                                // character 41.
                                Name = Strings.Mid(Name, 1, Strings.InStr(Name, "-", CompareMethod.Binary) - 1);
                            }
                            else if (Parser.IsInStr(Strings.Mid(Name, 1, 66), ":"))
                            {
                                // Splits the same way on the first colon. It runs only when no
                                // dash is in the first 66 characters, so a dash takes priority
                                // even when a colon comes earlier.
                                FirstPartOfName = Strings.Mid(Name, Strings.InStr(Name, ":", CompareMethod.Binary) + 1, Strings.Len(Name)) + "\r\n";
                                Name = Strings.Mid(Name, 1, Strings.InStr(Name, ":", CompareMethod.Binary) - 1);
                            }
                            else
                            {
                                // With no separator, the name is cut to 65 characters, and the
                                // text removed goes to the note.
                                FirstPartOfName = Strings.Mid(Name, 66) + "\r\n";
                                Name = Strings.Mid(Name, 1, 65);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // If a split throws, the name is cut at the last space within its first 65
                        // characters instead. Example: with that space at position 60, the
                        // reversed text has it at position 6, and Name keeps characters 1 to 59.
                        // With no space, InStr gives 0 and all 65 characters stay.
                        string TempName = Parser.strrev(Strings.Mid(Name, 1, 65));
                        Name = Strings.Mid(Name, 1, 65 - Strings.InStr(TempName, " ", CompareMethod.Binary));
                    }
                }

                try
                {
                    // Strips one trailing dash, so "Acme Corp-" becomes "Acme Corp". For an empty
                    // name, Mid is called with a start of 0 and throws, and the catch leaves the
                    // name empty.
                    if (Strings.Mid(Name, Strings.Len(Name), 1) == "-")
                    {
                        Name = Strings.Mid(Name, 1, Strings.Len(Name) - 1);
                    }
                }
                catch (Exception)
                {
                }

                if (User1 is object)
                {
                    try
                    {
                        // If the value is longer than the length ACTGetFieldLength returns, it is
                        // cut to that many characters. A returned length of 0 or less, or a lookup
                        // error, leaves the value unchanged. Example: a length of 50 and an
                        // 80-character User1 keep the first 50 characters.
                        int OpportunityUser1Length = ACTGetFieldLength("OPPORTUNITY FIELD 1", EntityType.Opportunity);
                        if (User1.Length > OpportunityUser1Length & OpportunityUser1Length > 0)
                        {
                            User1 = Strings.Mid(User1, 1, OpportunityUser1Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (User2 is object)
                {
                    try
                    {
                        int OpportunityUser2Length = ACTGetFieldLength("OPPORTUNITY FIELD 2", EntityType.Opportunity);
                        if (User2.Length > OpportunityUser2Length & OpportunityUser2Length > 0)
                        {
                            User2 = Strings.Mid(User2, 1, OpportunityUser2Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (User3 is object)
                {
                    try
                    {
                        int OpportunityUser3Length = ACTGetFieldLength("OPPORTUNITY FIELD 3", EntityType.Opportunity);
                        if (User3.Length > OpportunityUser3Length & OpportunityUser3Length > 0)
                        {
                            User3 = Strings.Mid(User3, 1, OpportunityUser3Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (User4 is object)
                {
                    try
                    {
                        int OpportunityUser4Length = ACTGetFieldLength("OPPORTUNITY FIELD 4", EntityType.Opportunity);
                        if (User4.Length > OpportunityUser4Length & OpportunityUser4Length > 0)
                        {
                            User4 = Strings.Mid(User4, 1, OpportunityUser4Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (User5 is object)
                {
                    try
                    {
                        int OpportunityUser5Length = ACTGetFieldLength("OPPORTUNITY FIELD 5", EntityType.Opportunity);
                        if (User5.Length > OpportunityUser5Length & OpportunityUser5Length > 0)
                        {
                            User5 = Strings.Mid(User5, 1, OpportunityUser5Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (User6 is object)
                {
                    try
                    {
                        int OpportunityUser6Length = ACTGetFieldLength("OPPORTUNITY FIELD 6", EntityType.Opportunity);
                        if (User6.Length > OpportunityUser6Length & OpportunityUser6Length > 0)
                        {
                            User6 = Strings.Mid(User6, 1, OpportunityUser6Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (User7 is object)
                {
                    try
                    {
                        int OpportunityUser7Length = ACTGetFieldLength("OPPORTUNITY FIELD 7", EntityType.Opportunity);
                        if (User7.Length > OpportunityUser7Length & OpportunityUser7Length > 0)
                        {
                            User7 = Strings.Mid(User7, 1, OpportunityUser7Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (User8 is object)
                {
                    try
                    {
                        // The length lookups use the names "OPPORTUNITY FIELD 1" to "OPPORTUNITY
                        // FIELD 8", while the typed writes further down use field objects named
                        // "User 1" to "User 8".
                        int OpportunityUser8Length = ACTGetFieldLength("OPPORTUNITY FIELD 8", EntityType.Opportunity);
                        if (User8.Length > OpportunityUser8Length & OpportunityUser8Length > 0)
                        {
                            User8 = Strings.Mid(User8, 1, OpportunityUser8Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (ReferredBy is object)
                {
                    try
                    {
                        // Referred By, Reason and Competitor are measured under their own field
                        // names and follow the same rule. A value is cut only when the returned
                        // length is positive and shorter than the value.
                        int OpportunityReferredByLength = ACTGetFieldLength("Referred By", EntityType.Opportunity);
                        if (ReferredBy.Length > OpportunityReferredByLength & OpportunityReferredByLength > 0)
                        {
                            ReferredBy = Strings.Mid(ReferredBy, 1, OpportunityReferredByLength);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (Reason is object)
                {
                    try
                    {
                        int OpportunityReasonLength = ACTGetFieldLength("Reason", EntityType.Opportunity);
                        if (Reason.Length > OpportunityReasonLength & OpportunityReasonLength > 0)
                        {
                            Reason = Strings.Mid(Reason, 1, OpportunityReasonLength);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (Competitor is object)
                {
                    try
                    {
                        int OpportunityCompetitorLength = ACTGetFieldLength("Competitor", EntityType.Opportunity);
                        if (Competitor.Length > OpportunityCompetitorLength & OpportunityCompetitorLength > 0)
                        {
                            Competitor = Strings.Mid(Competitor, 1, OpportunityCompetitorLength);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    // Looks up field objects for the eight user fields. GetDataAsTypeForField
                    // reads them only in the last-resort create path. An error in any of these
                    // lookups skips creation entirely and goes to the message box below.
                    var ACT_UDF1 = ACTGetDBFieldObject("User 1", "Opportunity", false, false);
                    var ACT_UDF2 = ACTGetDBFieldObject("User 2", "Opportunity", false, false);
                    var ACT_UDF3 = ACTGetDBFieldObject("User 3", "Opportunity", false, false);
                    var ACT_UDF4 = ACTGetDBFieldObject("User 4", "Opportunity", false, false);
                    var ACT_UDF5 = ACTGetDBFieldObject("User 5", "Opportunity", false, false);
                    var ACT_UDF6 = ACTGetDBFieldObject("User 6", "Opportunity", false, false);
                    var ACT_UDF7 = ACTGetDBFieldObject("User 7", "Opportunity", false, false);
                    var ACT_UDF8 = ACTGetDBFieldObject("User 8", "Opportunity", false, false);

                    OpportunityProduct[] OpportunityProducts = null;

                    // A null or empty ProductNames leaves the array null. Each index also reads
                    // the other five arrays at the same position, so a shorter parallel array
                    // makes that item throw, and the inner catch skips it. Values are read through
                    // Parser.GetString and Parser.GetDecimal.
                    if (ProductNames is object && ProductNames.Length > 0)
                    {
                        OpportunityProducts = new OpportunityProduct[ProductNames.Length];
                        for (int i = 0, loopTo = OpportunityProducts.Length - 1; i <= loopTo; i++)
                        {
                            try
                            {
                                {
                                    var withBlock1 = OpportunityProducts[i];
                                    withBlock1.Name = Parser.GetString(ProductNames[i]);
                                    withBlock1.ItemNumber = Parser.GetString(ProductIDs[i]);
                                    withBlock1.Cost = Parser.GetDecimal(ProductCost[i]);
                                    withBlock1.Price = Parser.GetDecimal(ProductPrice[i]);
                                    withBlock1.Quantity = Parser.GetDecimal(ProductQuantity[i]);
                                    withBlock1.Discount = Parser.GetDecimal(ProductDiscount[i]);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    try
                    {
                        // Every branch makes the same call with the parsed actStatus. The retry
                        // below passes status Open.
                        if (estCloseDate.Year > 1970)
                        {
                            if (actCloseDate.Year > 1970)
                            {
                                ACTCreateOpportunity = ACTFM.Opportunities.CreateOpportunity(Name, actStatus, DefaultStage, estCloseDate, MakeItPrivate);
                            }
                            else
                            {
                                ACTCreateOpportunity = ACTFM.Opportunities.CreateOpportunity(Name, actStatus, DefaultStage, estCloseDate, MakeItPrivate);
                            }
                        }
                        else if (actCloseDate.Year > 1970)
                        {
                            ACTCreateOpportunity = ACTFM.Opportunities.CreateOpportunity(Name, actStatus, DefaultStage, estCloseDate, MakeItPrivate);
                        }
                        else
                        {
                            ACTCreateOpportunity = ACTFM.Opportunities.CreateOpportunity(Name, actStatus, DefaultStage, estCloseDate, MakeItPrivate);
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            // Runs only if the first attempt threw. It passes
                            // OpportunityStatus.Open whatever status was parsed, with the same
                            // name, stage, estimated close date and privacy flag.
                            if (estCloseDate.Year > 1970)
                            {
                                if (actCloseDate.Year > 1970)
                                {
                                    ACTCreateOpportunity = ACTFM.Opportunities.CreateOpportunity(Name, OpportunityStatus.Open, DefaultStage, estCloseDate, MakeItPrivate);
                                }
                                else
                                {
                                    ACTCreateOpportunity = ACTFM.Opportunities.CreateOpportunity(Name, OpportunityStatus.Open, DefaultStage, estCloseDate, MakeItPrivate);
                                }
                            }
                            else if (actCloseDate.Year > 1970)
                            {
                                ACTCreateOpportunity = ACTFM.Opportunities.CreateOpportunity(Name, OpportunityStatus.Open, DefaultStage, estCloseDate, MakeItPrivate);
                            }
                            else
                            {
                                ACTCreateOpportunity = ACTFM.Opportunities.CreateOpportunity(Name, OpportunityStatus.Open, DefaultStage, estCloseDate, MakeItPrivate);
                            }
                        }
                        catch (Exception)
                        {
                            // The steps in this block run only when both earlier create attempts
                            // threw. That is the only path that sets the user fields by type.
                            ACTCreateOpportunity = ACTFM.Opportunities.CreateOpportunity(Name, actStatus, DefaultStage, estCloseDate, MakeItPrivate);

                            // UpdateContacts gets the contact's ID as the list to add. It is tried
                            // first with null as the second argument, then with an empty array. A
                            // null Contact throws on Contact.ID in both tries, so this step links
                            // no contact.
                            try
                            {
                                ACTCreateOpportunity.UpdateContacts(new[] { Contact.ID }, null);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    ACTCreateOpportunity.UpdateContacts(new[] { Contact.ID }, new Guid[] { });
                                }
                                catch (Exception)
                                {
                                }
                            }

                            try
                            {
                                // Companies.Select throws when Companies is null, and the loop
                                // fallback then fails too, so a null list links no companies. A
                                // non-null list is added first with null, then with an empty
                                // array, as the second argument.
                                ACTCreateOpportunity.UpdateCompanies(Companies.Select(x => x.ID).ToArray(), null);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    var TheseGuids = new List<Guid>();
                                    for (int i = 0, loopTo1 = Companies.Count - 1; i <= loopTo1; i++)
                                        TheseGuids.Add(Companies[i].ID);

                                    ACTCreateOpportunity.UpdateCompanies(TheseGuids.ToArray(), new Guid[] { });
                                }
                                catch (Exception)
                                {
                                }
                            }

                            try
                            {
                                // Groups follow the same two-step pattern as companies, with the
                                // same outcome for a null list.
                                ACTCreateOpportunity.UpdateGroups(Groups.Select(x => x.ID).ToArray(), null);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    var TheseGuids = new List<Guid>();
                                    for (int i = 0, loopTo2 = Groups.Count - 1; i <= loopTo2; i++)
                                        TheseGuids.Add(Groups[i].ID);

                                    ACTCreateOpportunity.UpdateGroups(TheseGuids.ToArray(), new Guid[] { });
                                }
                                catch (Exception)
                                {
                                }
                            }

                            {
                                // On this path, the open date and the product total are set before
                                // the text fields. ProductTotal takes OppTotal through
                                // Conversions.ToDecimal.
                                ACTCreateOpportunity.OpenDate = OpenDate;
                                ACTCreateOpportunity.ProductTotal = Conversions.ToDecimal(OppTotal);

                                try
                                {
                                    // Reason, Competitor and Source are first set as properties.
                                    // If a setter throws, SetData writes the same value under the
                                    // field names "Reason", "Competitor" and "Referred By".
                                    // ReferredBy is the value that goes to Source.
                                    ACTCreateOpportunity.Reason = Reason;
                                }
                                catch (Exception)
                                {
                                    try
                                    {
                                        SetData(ACTCreateOpportunity, "Reason", Reason, false, false, false);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                try
                                {
                                    ACTCreateOpportunity.Competitor = Competitor;
                                }
                                catch (Exception)
                                {
                                    try
                                    {
                                        SetData(ACTCreateOpportunity, "Competitor", Competitor, false, false, false);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                try
                                {
                                    ACTCreateOpportunity.Source = ReferredBy;
                                }
                                catch (Exception)
                                {
                                    try
                                    {
                                        SetData(ACTCreateOpportunity, "Referred By", ReferredBy, false, false, false);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                try
                                {
                                    // GetDataAsTypeForField converts the text according to the
                                    // field object ACT_UDF1 found earlier. A conversion or write
                                    // error leaves that user field unset on this path, and the
                                    // same pattern repeats for User2 to User8.
                                    ACTCreateOpportunity.User1 = GetDataAsTypeForField(ACT_UDF1, User1);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    ACTCreateOpportunity.User2 = GetDataAsTypeForField(ACT_UDF2, User2);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    ACTCreateOpportunity.User3 = GetDataAsTypeForField(ACT_UDF3, User3);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    ACTCreateOpportunity.User4 = GetDataAsTypeForField(ACT_UDF4, User4);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    ACTCreateOpportunity.User5 = GetDataAsTypeForField(ACT_UDF5, User5);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    ACTCreateOpportunity.User6 = GetDataAsTypeForField(ACT_UDF6, User6);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    ACTCreateOpportunity.User7 = GetDataAsTypeForField(ACT_UDF7, User7);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    ACTCreateOpportunity.User8 = GetDataAsTypeForField(ACT_UDF8, User8);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    // Saves the values set on this path. A failed save is ignored
                                    // here, and the final Update near the end is still attempted.
                                    ACTCreateOpportunity.Update();
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                }
                catch (Exception CreateOppExecErr)
                {
                    // Reached when the field lookups or all three create attempts fail. The modal
                    // OK box shows the message and stack trace. After it closes, the method
                    // continues with whatever ACTCreateOpportunity holds, and a null there leads
                    // to a null return further down.
                    Interaction.MsgBox("Error creating opportunity:  " + CreateOppExecErr.Message + "\r\n\r\n" + CreateOppExecErr.StackTrace, MsgBoxStyle.OkOnly);
                }

                try
                {
                    // Products are added only when the new opportunity has none. The count is read
                    // a second time if the first read gave 0 or threw. If both reads throw, the
                    // count stays 0 and the products are still tried.
                    int NumberOfProducts = 0;
                    try
                    {
                        NumberOfProducts = ACTCreateOpportunity.GetProducts(null).Count;
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        if (NumberOfProducts == 0)
                        {
                            NumberOfProducts = ACTCreateOpportunity.GetProducts(null).Count;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (NumberOfProducts == 0)
                    {
                        if (ProductNames is object && ProductNames.Length > 0)
                        {
                            for (int i = 0, loopTo4 = ProductNames.Length - 1; i <= loopTo4; i++)
                            {
                                try
                                {
                                    // The default name uses the 0-based index, so the first
                                    // product without a usable name is "Product 0". A null name
                                    // throws on Length and an empty one fails the length test, and
                                    // both keep the default.
                                    string OppProductName = "Product " + i.ToString();
                                    string OppProductItemNumber = "";
                                    decimal OppProductCost = default, OppProductPrice = default, OppProductQuantity = default, OppProductDiscount = default;

                                    // Name

                                    try
                                    {
                                        if (ProductNames[i].Length > 0)
                                        {
                                            OppProductName = ProductNames[i];
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        OppProductName = "Product " + i.ToString();
                                    }

                                    // ID

                                    try
                                    {
                                        // A missing ID, because ProductIDs is shorter, becomes an
                                        // empty item number. A null entry is kept as null.
                                        OppProductItemNumber = ProductIDs[i];
                                    }
                                    catch (Exception)
                                    {
                                        OppProductItemNumber = "";
                                    }

                                    // Cost

                                    try
                                    {
                                        // Conversions.ToDecimal parses the text using the current
                                        // culture. Text it cannot convert throws, and the value
                                        // becomes 0. Price, quantity and discount below follow the
                                        // same rule.
                                        OppProductCost = Conversions.ToDecimal(ProductCost[i]);
                                    }
                                    catch (Exception)
                                    {
                                        OppProductCost = 0m;
                                    }

                                    // Price

                                    try
                                    {
                                        OppProductPrice = Conversions.ToDecimal(ProductPrice[i]);
                                    }
                                    catch (Exception)
                                    {
                                        OppProductPrice = 0m;
                                    }

                                    // Quantity

                                    try
                                    {
                                        OppProductQuantity = Conversions.ToDecimal(ProductQuantity[i]);
                                    }
                                    catch (Exception)
                                    {
                                        OppProductQuantity = 0m;
                                    }

                                    // Discount

                                    try
                                    {
                                        OppProductDiscount = Conversions.ToDecimal(ProductDiscount[i]);
                                    }
                                    catch (Exception)
                                    {
                                        OppProductDiscount = 0m;
                                    }

                                    // Set once any approach stores the product, so the later
                                    // approaches are skipped for that item.
                                    bool blnProductCompleted = false;

                                    // First approach: a product entity whose ProductID is the item
                                    // number read as a GUID, added through UpdateProducts.
                                    // boolSkipAddProduct and the two other skip flags are class
                                    // members, not locals, so one "not found" disables that
                                    // approach for the remaining items and outlives this call.
                                    if (!boolSkipAddProduct)
                                    {
                                        try
                                        {
                                            // The product manager creates the entity, which is
                                            // filled from the values prepared above. It is then
                                            // sent to the opportunity as a one-item array, with
                                            // null as the second argument.
                                            var d = ACTFM.Products.OpportunityProductManager.CreateCustomEntity();
                                            d.Name = OppProductName;
                                            // Guid.Parse throws for an item number that is not a
                                            // GUID, and the next approach is then tried.
                                            d.ProductID = Guid.Parse(OppProductItemNumber);
                                            d.Cost = OppProductCost;
                                            d.Price = OppProductPrice;
                                            d.Quantity = OppProductQuantity;
                                            d.Discount = OppProductDiscount;
                                            ACTCreateOpportunity.UpdateProducts(new[] { d }, null);
                                            blnProductCompleted = true;
                                        }
                                        catch (Exception ErrAddingOppProd)
                                        {
                                            // Only an error whose message contains "not found", as
                                            // Parser.IsInStr reports it, disables this approach.
                                            // Other errors, such as an item number that is not a
                                            // GUID, leave it enabled for the next item.
                                            if (Parser.IsInStr(ErrAddingOppProd.Message, "not found"))
                                            {
                                                boolSkipAddProduct = true;
                                            }
                                        }
                                    }

                                    // Second approach: a product from the "OpportunityProduct"
                                    // sub-entity manager that carries the item number as text
                                    // instead of a ProductID. It runs only when the first approach
                                    // did not complete this item.
                                    if (!boolSkipCustomSubEntityManager && !blnProductCompleted)
                                    {
                                        try
                                        {
                                            var AddThisCustomEntity = new List<object>();
                                            var d = ACTFM.CustomEntities.GetSubEntityManager<OpportunityProduct>("OpportunityProduct").CreateCustomEntity();
                                            d.Name = OppProductName;
                                            d.Price = OppProductPrice;
                                            d.Quantity = OppProductQuantity;
                                            d.ItemNumber = OppProductItemNumber;
                                            d.Cost = OppProductCost;
                                            d.Discount = OppProductDiscount;
                                            AddThisCustomEntity.Add(d);
                                            // The object list is cast back to OpportunityProduct
                                            // before UpdateProducts. A failure here is handled
                                            // like any other, and only a "not found" message sets
                                            // the skip flag.
                                            ACTCreateOpportunity.UpdateProducts(AddThisCustomEntity.Cast<OpportunityProduct>().ToArray(), null);
                                            blnProductCompleted = true;
                                        }
                                        catch (Exception ErrAddingOppProd)
                                        {
                                            if (Parser.IsInStr(ErrAddingOppProd.Message, "not found"))
                                            {
                                                boolSkipCustomSubEntityManager = true;
                                            }
                                        }
                                    }

                                    // Third approach: the product is created on its own, linked to
                                    // the opportunity through SetOpportunities, and saved with its
                                    // own Update call instead of through UpdateProducts.
                                    if (!boolSkipOpportunityProductManager && !blnProductCompleted)
                                    {
                                        try
                                        {
                                            var d = ACTFM.Products.OpportunityProductManager.CreateCustomEntity();
                                            d.Name = OppProductName;
                                            d.Price = OppProductPrice;
                                            d.Quantity = OppProductQuantity;
                                            d.ItemNumber = OppProductItemNumber;
                                            d.Cost = OppProductCost;
                                            d.Discount = OppProductDiscount;
                                            try
                                            {
                                                // A failed link is ignored, and the save below is
                                                // still attempted.
                                                d.SetOpportunities(ACTFM.Opportunities.GetOpportunityAsOpportunityList(ACTCreateOpportunity));
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            try
                                            {
                                                // Only a successful save marks the item done. A save
                                                // error is swallowed here and never reaches the
                                                // catch that sets boolSkipOpportunityProductManager.
                                                d.Update();
                                                blnProductCompleted = true;
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        catch (Exception ErrAddingOppProd)
                                        {
                                            if (Parser.IsInStr(ErrAddingOppProd.Message, "not found"))
                                            {
                                                boolSkipOpportunityProductManager = true;
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                {
                    // These writes are not guarded. If ACTCreateOpportunity is null, the first one
                    // throws straight to the method's outer catch and null is returned. On every
                    // path they store the length-cut text, after any typed values set in the
                    // last-resort path.
                    ACTCreateOpportunity.User1 = User1;
                    ACTCreateOpportunity.User2 = User2;
                    ACTCreateOpportunity.User3 = User3;
                    ACTCreateOpportunity.User4 = User4;
                    ACTCreateOpportunity.User5 = User5;
                    ACTCreateOpportunity.User6 = User6;
                    ACTCreateOpportunity.User7 = User7;
                    ACTCreateOpportunity.User8 = User8;
                    try
                    {
                        // Writes the standard fields once more, by the field names "COMPETITOR",
                        // "REASON" and "REFERRED_BY". Each write is skipped silently if it throws.
                        ACTCreateOpportunity.OpportunityFields["COMPETITOR", FieldNameType.Name] = Competitor;
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        ACTCreateOpportunity.OpportunityFields["REASON", FieldNameType.Name] = Reason;
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        ACTCreateOpportunity.OpportunityFields["REFERRED_BY", FieldNameType.Name] = ReferredBy;
                    }
                    catch (Exception)
                    {
                    }

                    {
                        try
                        {
                            // actRecordManager is passed as it is, including null. Any error is
                            // ignored, and the record manager is then not set by this method.
                            ACTCreateOpportunity.SetRecordManager(actRecordManager);
                        }
                        catch (Exception)
                        {
                            // RECORDS MANAGER DOES NOT EXIST
                        }

                        try
                        {
                            OppTotal.ToString("#,###");
                        }
                        catch
                        {
                            OppTotal = 0.00d;
                        }
                        try
                        {
                            // The explicit cast throws OverflowException for NaN, infinity or
                            // values outside the decimal range. In that case ProductTotal keeps
                            // any value set earlier.
                            ACTCreateOpportunity.ProductTotal = (decimal)OppTotal;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            OpenDate.ToString("yyyy-MM-dd h:mm:ss tt");
                        }
                        catch (Exception)
                        {
                            OpenDate = DateAndTime.Now;
                        }
                        try
                        {
                            // Writes the open date normalized at the start, which is midnight
                            // today when none was given.
                            ACTCreateOpportunity.OpenDate = OpenDate;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // Probability is passed through without any range check.
                            ACTCreateOpportunity.Probability = Probability;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // The details field gets the moved name text first, then Details. For
                            // example, a moved part " renewal terms" plus a line break, followed
                            // by Details "Call back", gives those two lines in that order.
                            ACTCreateOpportunity.OpportunityFields[StandardOpportunityField.Details] = FirstPartOfName + Details;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // The note is skipped when both parts are empty or only white space.
                            if ((FirstPartOfName.Trim() + Details.Trim()).Trim().Length > 0)
                            {
                                NoteType TempNoteType = null;
                                {
                                    // The last note type named exactly "Note" wins. If there is
                                    // none, TempNoteType stays null and is passed as it is to
                                    // CreateNote.
                                    var withBlock2 = ACTFM.Notes.GetNoteTypes();
                                    for (int i = 0, loopTo3 = withBlock2.Length - 1; i <= loopTo3; i++)
                                    {
                                        if (withBlock2[i].Name == "Note")
                                        {
                                            TempNoteType = withBlock2[i];
                                        }
                                    }
                                }

                                // This uses actRecordManager.ID. A null record manager throws here,
                                // and no note is made.
                                ACTFM.Notes.CreateNote(TempNoteType, FirstPartOfName + Details, DateAndTime.Now, MakeItPrivate, ACTFM.Contacts.GetContactAsContactList(Contact), Groups, Companies, ACTFM.Opportunities.GetOpportunityAsOpportunityList(ACTCreateOpportunity), null, actRecordManager.ID, actRecordManager.ID);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // estCloseDate here is the caller's date, or the 30-day default set at
                            // the start.
                            ACTCreateOpportunity.EstimatedCloseDate = estCloseDate;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            ACTCreateOpportunity.EstimatedCloseDate = estCloseDate;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // DateTime.MaxValue is written when no actual close date was given.
                            ACTCreateOpportunity.ActualCloseDate = actCloseDate;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // The contact link is written again on every path, adding only the
                            // given contact and removing none, since the second array is empty. A
                            // null Contact throws on Contact.ID and the step is skipped.
                            var TheseGuids = new List<Guid>();
                            TheseGuids.Add(Contact.ID);
                            ACTCreateOpportunity.UpdateContacts(TheseGuids.ToArray(), new Guid[] { });
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            var TheseGuids = new List<Guid>();
                            // Unlike in the last-resort path, a null list is checked and skipped
                            // here rather than caught. Every company in the list is added.
                            if (Companies is object)
                            {
                                for (int i = 0, loopTo5 = Companies.Count - 1; i <= loopTo5; i++)
                                    TheseGuids.Add(Companies[i].ID);
                                ACTCreateOpportunity.UpdateCompanies(TheseGuids.ToArray(), new Guid[] { });
                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            var TheseGuids = new List<Guid>();
                            if (Groups is object)
                            {
                                for (int i = 0, loopTo6 = Groups.Count - 1; i <= loopTo6; i++)
                                    TheseGuids.Add(Groups[i].ID);
                                // Groups are linked the same way as companies, adding all given
                                // groups and removing none.
                                ACTCreateOpportunity.UpdateGroups(TheseGuids.ToArray(), new Guid[] { });
                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // This final save commits everything set since creation. If it
                            // fails, the error goes on to the outer catch, and null is returned
                            // rather than a record that was not saved.
                            ACTCreateOpportunity.Update();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }

                // Reached only after the final Update succeeded, so the returned record has been
                // saved.
                return ACTCreateOpportunity;
            }
            catch (Exception)
            {
            }

            // Any error that escaped the steps above ends here with null. That includes no active
            // process, a null opportunity after failed creation, or a failed final save.
            return null;
        }
    }
}
