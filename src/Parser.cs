/*
 * Turns loosely typed values, such as data-reader cells that may be null or DBNull, into trimmed
 * strings, booleans, doubles, decimals and dates. It also adds helpers for case-insensitive text
 * search, digit extraction, duration parsing, path splitting, reflection access by member name, an
 * MD5 hex digest and a random integer. The numeric and date converters catch parse errors and
 * return zero or the default DateTime instead of throwing. GDate tries a fixed sequence of date
 * shapes: it uses GetDouble and JustNumbers to spot plain numbers, ParseDuration for "Now+"
 * offsets, and VB date conversion as a last resort. ParseDuration uses IsInStr to find unit words
 * and GetNumberBefore to read the number in front of each. The only static state is a compiled
 * digit regex that JustNumbersRegex reads.
 */
#pragma warning disable 105
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Data.Common;
using System.Linq;
using System.Security.Permissions;


namespace ACTFMFunctions;
public class Parser
{
    /// <summary>
    /// Matches each run of consecutive digits. It is built and compiled once and shared by every
    /// call to JustNumbersRegex.
    /// </summary>
    private static Regex MyNumbersRegex = new Regex(@"\d+", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

    /// <summary>
    /// Null and DBNull become the empty string, and anything else is ToString'd and trimmed, so " 5
    /// " gives "5". Many methods here route input through this so they never see null.
    /// </summary>
    public static string GetString(object valueIn)
    {
        if (valueIn is null || valueIn is DBNull)
        {
            return string.Empty;
        }

        return valueIn.ToString().Trim();
    }

    /// <summary>
    /// Builds the reverse one character at a time, using 1-based Mid positions counted down from
    /// the end. For "abc", x=0 takes position 3 "c", x=1 takes "b" and x=2 takes "a", giving "cba".
    /// An empty input skips the loop and returns "". JustTheExtension and JustTheFolder use this to
    /// find the last occurrence of a character with a forward InStr.
    /// </summary>
    public static string strrev(string Input)
    {

        string strtoreturn = "";

        int x = 0;
        while (x <= Input.Length - 1)
        {
            strtoreturn = strtoreturn + Strings.Mid(Input, Input.Length - x, 1);
            x += 1;
        }

        return strtoreturn;
    }

    public static bool IsInStr(string Haystack, string Needle)
    {
        // Delegates with a count of 1, which takes the plain containment branch.
        return IsInStr(Haystack, Needle, 1);
    }

    /// <summary>
    /// For counts below 2, InStr with text comparison returns a 1-based position or 0, and
    /// ToBoolean turns any nonzero value into true. That makes the test case-insensitive, and a
    /// null Haystack is handled through GetString.
    /// </summary>
    public static bool IsInStr(string Haystack, string Needle, int NumberOfInstances)
    {
        if (NumberOfInstances < 2)
            return Conversions.ToBoolean(Strings.InStr(Parser.GetString(Haystack), Needle, CompareMethod.Text));
        if (NumberOfInstances > 1)
        {
            // For counts of 2 or more, occurrences are counted by deleting every Needle and
            // dividing the removed length by the needle length. Replace is case-sensitive here,
            // unlike the single-count branch.
            string TempString = Haystack.Replace(Needle, "");
            // Example: Haystack "a-b-c" with Needle "-" loses 2 characters, and 2/1 = 2, so a
            // count of 2 gives true and a count of 3 gives false.
            if ((int)Math.Round((double)(Haystack.Length - TempString.Length) / (double)Needle.Length) >= NumberOfInstances)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Stops at the first needle found anywhere in the haystack, comparing case-insensitively. An
    /// empty Needle array never enters the loop and returns false.
    /// </summary>
    public static bool IsInStr(string Haystack, string[] Needle)
    {
        bool returnme = false;
        for (int x = 0; x <= Needle.Length - 1; x++)
        {
            returnme = Conversions.ToBoolean(Strings.InStr(Parser.GetString(Haystack), Needle[x], CompareMethod.Text));
            if (returnme == true)
                break;
        }

        return returnme;
    }

    /// <summary>
    /// Splits Needle on single spaces and requires every piece to appear somewhere in Haystack,
    /// case-insensitively and in any order. "red car" therefore matches "Car is red". The first
    /// missing piece ends the loop with false.
    /// </summary>
    internal static bool IsInStrLoose(string Haystack, string Needle)
    {
        string[] splits = Needle.Split(' ');
        bool allFound = true;
        for (int x = 0; x <= splits.Length - 1; x++)
        {
            if (!Conversions.ToBoolean(Strings.InStr(Parser.GetString(Haystack), splits[x], CompareMethod.Text)))
            {
                allFound = false;
                break;
            }
        }

        return allFound;
    }

    /// <summary>
    /// Compares the upper-cased text, untrimmed, against two fixed word sets. Null, DBNull and any
    /// unlisted text such as "2", "on" or " yes" give false, so false is also the answer for
    /// unrecognised input.
    /// </summary>
    public static bool GetBool(object valueIn)
    {

        if (valueIn is null || valueIn is DBNull)
        {
            return false;
        }

        switch (valueIn.ToString().ToUpper())
        {
            case "0":
            case "F":
            case "FALSE":
            case "N":
            case "NO":
                {
                    return false;
                }

            case "1":
            case "T":
            case "TRUE":
            case "Y":
            case "YES":
                {
                    return true;
                }

            default:
                {
                    return false;
                }
        }
    }

    /// <summary>
    /// Null, DBNull and blank text give 0. Other values go through double.Parse under the current
    /// culture, and a parse failure also gives 0, so "abc" and "0" cannot be told apart from the
    /// result.
    /// </summary>
    public static double GetDouble(object valueIn)
    {
        if (valueIn is null || valueIn is DBNull | Parser.GetString(valueIn) == "")
        {
            return 0d;
        }
        try
        {
            return double.Parse(valueIn.ToString());
        }
        catch (Exception)
        {
            return 0d;
        }
    }

    /// <summary>
    /// Follows the same rules as GetDouble but uses decimal.Parse. Its default number style does
    /// not accept exponents, so "1E3" gives 0 here while GetDouble gives 1000.
    /// </summary>
    public static decimal GetDecimal(object valueIn)
    {
        if (valueIn is null | valueIn is DBNull | Parser.GetString(valueIn) == "" || valueIn is null)
        {
            return new decimal(0);
        }
        try
        {
            return decimal.Parse(valueIn.ToString());
        }
        catch (Exception)
        {
            return new decimal(0);
        }
    }

    /// <summary>
    /// Tries the shapes in order, and the first one that produces a date wins. The order is:
    /// null/blank checks, DateTime pass-through, "Now+" offsets, plain numbers (Unix seconds, Unix
    /// milliseconds, 8 or 12 compact digits), "Now", T/Z timestamps, then separated text that
    /// reduces to 12, 14 or 16 characters. A failure in one stage is caught and control falls
    /// through to the next. Last comes a general VB conversion of the original Input. When
    /// everything fails the result is default(DateTime).
    /// </summary>
    internal static DateTime GDate(object Input)
    {
        
            try
            {

                if (Input is DBNull)
                {
                    return default;
                }

                if (Input is null)
                {
                    return default;
                }

                // Text that is only whitespace is treated like null and returns the default date.
                if (string.IsNullOrEmpty(Input.ToString().Trim()))
                {
                    return default;
                }
                           

                // A DateTime is returned as is, with no change to its Kind.
                if (Input is DateTime)
                {
                    return (DateTime)Input;
                }
                try
                {
                    string inputstr = Conversions.ToString(Input);
                    // Holds the numeric value of the whole text, or 0 when the text is not a
                    // number, because GetDouble returns 0 on failure.
                    decimal parsedNumber = Conversions.ToDecimal(GetDouble(inputstr));
                    if (Parser.IsInStr(inputstr, "Now+"))
                    {
                    // The test above ignores case, but this removal works on the upper-cased copy.
                    // So "now+2 hours" hands "2 HOURS" to ParseDuration, and the result is local
                    // Now plus two hours.
                    string inputstrmod = inputstr.ToUpper().Replace("NOW+", "");
                        return DateAndTime.Now.Add(ParseDuration(inputstrmod));
                    }
                    try
                    {
                        // The parsed value equals the digits-and-periods extract only when the
                        // text is a plain number. "1700000000" matches itself, but "2024-01-05"
                        // fails to parse (0) while its extract is 20240105, so it skips this
                        // block. An extract with no digits makes ToDecimal throw, and the catch
                        // below moves on.
                        if (decimal.Compare(parsedNumber, Conversions.ToDecimal(JustNumbers(inputstr, true))) == 0)
                        {
                            // Nine to eleven characters are read as seconds since the Unix epoch.
                            // For example, "1000000000" becomes 2001-09-09 01:46:40 before the
                            // shift to local time.
                            if (Strings.Len(inputstr) > 8 & Strings.Len(inputstr) < 12 & !Parser.IsInStr(inputstr, "/") & !Parser.IsInStr(inputstr, "-") & !Parser.IsInStr(inputstr, ":"))
                            {
                                DateTime tempdate = Conversions.ToDate("1970-01-01 00:00:00");
                                tempdate = tempdate.AddSeconds(Conversions.ToDouble(parsedNumber));
                                // The epoch value comes back from ToDate with an unspecified Kind,
                                // and ToLocalTime treats that as UTC. This is how the UTC to local
                                // shift happens.
                                return tempdate.ToLocalTime();
                            }

                            // Text of 13 digits is read as milliseconds since the Unix epoch,
                            // with the same UTC to local shift.
                            if (Strings.Len(inputstr) == 13 && !Parser.IsInStr(inputstr, "-") && !Parser.IsInStr(inputstr, ":"))
                            {
                                DateTime tempdate = Conversions.ToDate("1970-01-01 00:00:00");
                                tempdate = tempdate.AddMilliseconds(Conversions.ToDouble(parsedNumber));
                                return tempdate.ToLocalTime();
                            }

                            // Eight digits are tried as yyyyMMdd, then MMddyyyy, then ddMMyyyy,
                            // and the first order that passes the range check is used. The range
                            // check is year 1901–2099, month 1–12 and day 1–31.
                            if (Strings.Len(inputstr) == 8)
                            {
                                int year = Conversions.ToInteger(Strings.Mid(inputstr, 1, 4));
                                int month = Conversions.ToInteger(Strings.Mid(inputstr, 5, 2));
                                int day = Conversions.ToInteger(Strings.Mid(inputstr, 7, 2));
                                // "20240105" passes here as 5 January 2024. For "05012024" the
                                // year 0501 fails here, and the next order reads it as 1 May 2024.
                                if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                                {
                                    // The range check does not consult month lengths. So
                                    // "20240231" gets this far, ToDate throws, and the catch sends
                                    // the text on to the later stages.
                                    return Conversions.ToDate(year + "-" + month + "-" + day);
                                }

                                year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                                month = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                                day = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                                if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                                {
                                    return Conversions.ToDate(year + "-" + month + "-" + day);
                                }

                                year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                                month = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                                day = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                                // ddMMyyyy is reached only when MMddyyyy fails. "25012024" has
                                // month 25 in the second order, so this order reads it as 25
                                // January 2024.
                                if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                                {
                                    return Conversions.ToDate(year + "-" + month + "-" + day);
                                }
                            }

                            // Twelve digits use the same three orders, followed by HHmm.
                            if (Strings.Len(inputstr) == 12)
                            {
                                int year = Conversions.ToInteger(Strings.Mid(inputstr, 1, 4));
                                int month = Conversions.ToInteger(Strings.Mid(inputstr, 5, 2));
                                int day = Conversions.ToInteger(Strings.Mid(inputstr, 7, 2));
                                if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                                {
                                    // Example: "202401051430" becomes "2024-1-5 14:30". The hour
                                    // and minute text is passed through unchecked.
                                    return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2));
                                }

                                year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                                month = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                                day = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                                if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                                {
                                    return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2));
                                }

                                year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                                month = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                                day = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                                if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                                {
                                    return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2));
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Any text containing "now" in any case gets the current local time, but only
                    // after the numeric stage has not already returned.
                    if (Parser.IsInStr(inputstr, "Now"))
                    {
                        return DateAndTime.Now;
                    }
                    // Both letters are matched in any case and anywhere in the text. Only lengths
                    // 24 (yyyy-MM-ddTHH:mm:ss.fffZ) and 20 (the same without milliseconds) are
                    // read. The Z marks UTC, so the time is shifted to local time.
                    if (Parser.IsInStr(inputstr, "T") && Parser.IsInStr(inputstr, "Z"))
                    {
                        try
                        {
                            // Positions are 1-based: year 1–4, month 6–7, day 9–10, hour 12–13,
                            // minute 15–16, second 18–19, and milliseconds 21–23. So
                            // "2024-01-05T14:30:00.123Z" yields those fields.
                            if (inputstr.Length == 24)
                            {
                                int year = Conversions.ToInteger(Strings.Mid(inputstr, 1, 4));
                                int month = Conversions.ToInteger(Strings.Mid(inputstr, 6, 2));
                                int day = Conversions.ToInteger(Strings.Mid(inputstr, 9, 2));
                                int hour = Conversions.ToInteger(Strings.Mid(inputstr, 12, 2));
                                int minute = Conversions.ToInteger(Strings.Mid(inputstr, 15, 2));
                                int second = Conversions.ToInteger(Strings.Mid(inputstr, 18, 2));
                                int millisecond = Conversions.ToInteger(Strings.Mid(inputstr, 21, 3));
                                // The rebuilt text parses with an unspecified Kind, and
                                // ToLocalTime treats it as UTC. Other lengths, and failures, fall
                                // through to the final conversion, because the separated-digit
                                // branches below are else-if alternatives to this T/Z test.
                                return Conversions.ToDate(year.ToString("0000") + "-" + month.ToString("00") + "-" + day.ToString("00") + " " + hour.ToString("00") + ":" + minute.ToString("00") + ":" + second.ToString("00") + "." + millisecond.ToString("000")).ToLocalTime();
                            }

                            if (inputstr.Length == 20)
                            {
                                int year = Conversions.ToInteger(Strings.Mid(inputstr, 1, 4));
                                int month = Conversions.ToInteger(Strings.Mid(inputstr, 6, 2));
                                int day = Conversions.ToInteger(Strings.Mid(inputstr, 9, 2));
                                int hour = Conversions.ToInteger(Strings.Mid(inputstr, 12, 2));
                                int minute = Conversions.ToInteger(Strings.Mid(inputstr, 15, 2));
                                int second = Conversions.ToInteger(Strings.Mid(inputstr, 18, 2));
                                return Conversions.ToDate(year.ToString("0000") + "-" + month.ToString("00") + "-" + day.ToString("00") + " " + hour.ToString("00") + ":" + minute.ToString("00") + ":" + second.ToString("00")).ToLocalTime();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    else if (Strings.Len(inputstr.Replace("-", "").Replace("/", "").Replace(".", "").Replace(" ", "").Replace(":", "")) == 12 & Strings.Len(inputstr) > 12)
                    {
                        // Dashes, slashes, periods, spaces and colons are stripped. This branch
                        // runs only when at least one separator was present and 12 characters
                        // remain. "2024-01-05 14:30" becomes "202401051430" and then 5 January
                        // 2024 14:30.
                        inputstr = inputstr.Replace("-", "").Replace("/", "").Replace(".", "").Replace(" ", "").Replace(":", "");
                        int year = Conversions.ToInteger(Strings.Mid(inputstr, 1, 4));
                        int month = Conversions.ToInteger(Strings.Mid(inputstr, 5, 2));
                        int day = Conversions.ToInteger(Strings.Mid(inputstr, 7, 2));
                        if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                        {
                            return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2));
                        }

                        // "01/05/2024 14:30" reduces to "010520241430". Year 0105 fails the first
                        // order, so this one reads it as 5 January 2024, and MMdd wins over ddMM
                        // whenever both pass.
                        year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                        month = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                        day = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                        if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                        {
                            return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2));
                        }

                        year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                        month = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                        day = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                        if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                        {
                            return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2));
                        }
                    }

                    else if (Strings.Len(inputstr.Replace("-", "").Replace("/", "").Replace(".", "").Replace(" ", "").Replace(":", "")) == 14 & Strings.Len(inputstr) > 14)
                    {
                        // Fourteen stripped characters are read as date plus HHmm plus two more
                        // characters. "2024-01-05 02:30 PM" reduces to "202401050230PM", and those
                        // last two characters become a meridiem marker. "2024-01-05 14:30:45"
                        // reduces to "20240105143045", and they become seconds.
                        inputstr = inputstr.Replace("-", "").Replace("/", "").Replace(".", "").Replace(" ", "").Replace(":", "");
                        int year = Conversions.ToInteger(Strings.Mid(inputstr, 1, 4));
                        int month = Conversions.ToInteger(Strings.Mid(inputstr, 5, 2));
                        int day = Conversions.ToInteger(Strings.Mid(inputstr, 7, 2));
                        if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                        {
                            if (Strings.Mid(inputstr, 13, 2).ToUpper() == "AM" | Strings.Mid(inputstr, 13, 2) == "PM")
                            {
                                return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2) + " " + Strings.Mid(inputstr, 13, 2));
                            }
                            else
                            {
                                return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2) + ":" + Strings.Mid(inputstr, 13, 2));
                            }
                        }

                        year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                        month = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                        day = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                        if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                        {
                            if (Strings.Mid(inputstr, 13, 2).ToUpper() == "AM" | Strings.Mid(inputstr, 13, 2) == "PM")
                            {
                                return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2) + " " + Strings.Mid(inputstr, 13, 2));
                            }
                            else
                            {
                                return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2) + ":" + Strings.Mid(inputstr, 13, 2));
                            }
                        }

                        year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                        month = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                        day = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                        if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                        {
                            if (Strings.Mid(inputstr, 13, 2).ToUpper() == "AM" | Strings.Mid(inputstr, 13, 2) == "PM")
                            {
                                return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2) + " " + Strings.Mid(inputstr, 13, 2));
                            }
                            else
                            {
                                return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2) + ":" + Strings.Mid(inputstr, 13, 2));
                            }
                        }
                    }

                    else if (Strings.Len(inputstr.Replace("-", "").Replace("/", "").Replace(".", "").Replace(" ", "").Replace(":", "")) == 16 & Strings.Len(inputstr) > 16)
                    {
                        // Sixteen stripped characters carry seconds and a meridiem. "2024-01-05
                        // 02:30:45 PM" reduces to "20240105023045PM" and is rebuilt as "2024-1-5
                        // 02:30:45 PM".
                        inputstr = inputstr.Replace("-", "").Replace("/", "").Replace(".", "").Replace(" ", "").Replace(":", "");
                        int year = Conversions.ToInteger(Strings.Mid(inputstr, 1, 4));
                        int month = Conversions.ToInteger(Strings.Mid(inputstr, 5, 2));
                        int day = Conversions.ToInteger(Strings.Mid(inputstr, 7, 2));
                        if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                        {
                            return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2) + ":" + Strings.Mid(inputstr, 13, 2) + " " + Strings.Mid(inputstr, 15, 2));
                        }

                        year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                        month = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                        day = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                        if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                        {
                            return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2) + ":" + Strings.Mid(inputstr, 13, 2) + " " + Strings.Mid(inputstr, 15, 2));
                        }

                        year = Conversions.ToInteger(Strings.Mid(inputstr, 5, 4));
                        month = Conversions.ToInteger(Strings.Mid(inputstr, 3, 2));
                        day = Conversions.ToInteger(Strings.Mid(inputstr, 1, 2));
                        if (year > 1900 & year < 2100 & month > 0 & month < 13 & day > 0 & day < 32)
                        {
                            return Conversions.ToDate(year + "-" + month + "-" + day + " " + Strings.Mid(inputstr, 9, 2) + ":" + Strings.Mid(inputstr, 11, 2) + ":" + Strings.Mid(inputstr, 13, 2) + " " + Strings.Mid(inputstr, 15, 2));
                        }
                    }
                }
                catch (Exception)
                {
                }


                // Uses the original Input rather than the stripped inputstr, so VB's culture-aware
                // conversion sees the text as the caller gave it.
                try
                {
                    return Conversions.ToDate(Input);
                }
                catch (Exception)
                {
                    return default;
                }
            }
            catch (Exception)
            {
                // Catches anything thrown outside the inner stages, such as from ToString, and
                // returns the default date.
                return default;
            }
        


    }

    internal static Stream StringToStream(string Input)
    {
        // The MemoryStream wraps the UTF-8 bytes and starts at position 0. The caller owns and
        // disposes it.
        return new MemoryStream(StringToByteArray(Input));
    }

    internal static byte[] StringToByteArray(string Input)
    {
        // GetBytes on a string writes no byte-order mark.
        return System.Text.Encoding.UTF8.GetBytes(Input);
    }

    /// <summary>
    /// The regex captures a run of digits, periods and commas followed by exactly one space and
    /// then Needle, and takes the first match. "2 HOURS" with Needle "HOUR" gives 2. "2HOURS" does
    /// not match, the empty group goes to GetDouble, and the result is 0.
    /// </summary>
    internal static double GetNumberBefore(string Input, string Needle)
    {
        if (Parser.IsInStr(Input, Needle))
        {
            // Needle is placed into the pattern as is and matched case-sensitively. ParseDuration
            // keeps both sides upper case so this agrees with the IsInStr test above. Commas are
            // left for double.Parse to read under the current culture.
            return GetDouble(new Regex(@"([0-9.,]+\x20){1}" + Needle).Match(Input).Groups[1].ToString().Trim());
        }

        return 0d;
    }

    /// <summary>
    /// Each unit group (hours, minutes, seconds, days, weeks, months, years) is checked on its own
    /// and their amounts are summed. Within a group only the first alternative found in the text is
    /// used. A unit letter that appears without a number right in front of it adds zero. "2 HOURS
    /// 30 MIN" gives 2:30:00. In "1 MONTH" the H test succeeds but "1 H" is absent, so hours add 0
    /// and the result is 30 days.
    /// </summary>
    internal static TimeSpan ParseDuration(string Input)
    {    
        string upperInput = Strings.UCase(Input);

        TimeSpan returnme = default;
        // "HR" is tested first. "2 HOURS" lacks "HR" and is read by the "HOURS" branch.
        if (Parser.IsInStr(upperInput, "HR"))
        {
            returnme = returnme.Add(TimeSpan.FromHours(GetNumberBefore(upperInput, "HR")));
        }
        else if (Parser.IsInStr(upperInput, "HOURS"))
        {
            returnme = returnme.Add(TimeSpan.FromHours(GetNumberBefore(upperInput, "HOURS")));
        }
        else if (Parser.IsInStr(upperInput, "HOUR"))
        {
            returnme = returnme.Add(TimeSpan.FromHours(GetNumberBefore(upperInput, "HOUR")));
        }
        else if (Parser.IsInStr(upperInput, "H"))
        {
            returnme = returnme.Add(TimeSpan.FromHours(GetNumberBefore(upperInput, "H")));
        }

        if (Parser.IsInStr(upperInput, "MIN"))
        {
            returnme = returnme.Add(TimeSpan.FromMinutes(GetNumberBefore(upperInput, "MIN")));
        }
        else if (Parser.IsInStr(upperInput, "MINUTES"))
        {
            returnme = returnme.Add(TimeSpan.FromMinutes(GetNumberBefore(upperInput, "MINUTES")));
        }
        else if (Parser.IsInStr(upperInput, "M") & !Parser.IsInStr(upperInput, "MONTH"))
        {
            returnme = returnme.Add(TimeSpan.FromMinutes(GetNumberBefore(upperInput, "M")));
        }
        else if (Parser.IsInStr(upperInput, "MINS"))
        {
            returnme = returnme.Add(TimeSpan.FromMinutes(GetNumberBefore(upperInput, "MINS")));
        }

        // The test needs a space before S, so the S inside words like "HOURS" or "DAYS" does not
        // trigger it. The number is then read before "S", as in "30 SEC" giving 30 seconds.
        if (Parser.IsInStr(upperInput, " S"))
        {
            returnme = returnme.Add(TimeSpan.FromSeconds(GetNumberBefore(upperInput, "S")));
        }
        else if (Parser.IsInStr(upperInput, "SEC"))
        {
            returnme = returnme.Add(TimeSpan.FromSeconds(GetNumberBefore(upperInput, "SEC")));
        }
        else if (Parser.IsInStr(upperInput, "SECOND"))
        {
            returnme = returnme.Add(TimeSpan.FromSeconds(GetNumberBefore(upperInput, "SECOND")));
        }
        else if (Parser.IsInStr(upperInput, "SECONDS"))
        {
            returnme = returnme.Add(TimeSpan.FromSeconds(GetNumberBefore(upperInput, "SECONDS")));
        }


        // "3 DAYS" matches "D", and GetNumberBefore finds "3 D", giving three days.
        if (Parser.IsInStr(upperInput, "D"))
        {
            returnme = returnme.Add(TimeSpan.FromDays(GetNumberBefore(upperInput, "D")));
        }
        else if (Parser.IsInStr(upperInput, "DAY"))
        {
            returnme = returnme.Add(TimeSpan.FromDays(GetNumberBefore(upperInput, "DAY")));
        }
        else if (Parser.IsInStr(upperInput, "DAYS"))
        {
            returnme = returnme.Add(TimeSpan.FromDays(GetNumberBefore(upperInput, "DAYS")));
        }

        if (Parser.IsInStr(upperInput, "W"))
        {
            // Weeks are converted at a fixed seven days each.
            returnme = returnme.Add(TimeSpan.FromDays(GetNumberBefore(upperInput, "W") * 7d));
        }
        else if (Parser.IsInStr(upperInput, "WK"))
        {
            returnme = returnme.Add(TimeSpan.FromDays(GetNumberBefore(upperInput, "WK") * 7d));
        }
        else if (Parser.IsInStr(upperInput, "WEEK"))
        {
            returnme = returnme.Add(TimeSpan.FromDays(GetNumberBefore(upperInput, "WEEK") * 7d));
        }
        else if (Parser.IsInStr(upperInput, "WEEKS"))
        {
            returnme = returnme.Add(TimeSpan.FromDays(GetNumberBefore(upperInput, "WEEKS") * 7d));
        }

        if (Parser.IsInStr(upperInput, "MONTH"))
        {
            // Months are a fixed 30 days, not calendar months.
            returnme = returnme.Add(TimeSpan.FromDays(GetNumberBefore(upperInput, "MONTH") * 30d));
        }
        else if (Parser.IsInStr(upperInput, "MONTHS"))
        {
            returnme = returnme.Add(TimeSpan.FromDays(GetNumberBefore(upperInput, "MONTHS") * 30d));
        }

        TimeSpan oneYear;
        // One year is the tick span from the same date a year ago to now. That is 366 days when a
        // leap day falls within the past twelve months, and 365 otherwise.
        oneYear = TimeSpan.FromTicks(DateAndTime.Now.Ticks - DateAndTime.Now.AddYears(-1).Ticks);
        if (Parser.IsInStr(upperInput, "YEAR"))
        {
            // Fractional years scale the same span, so "0.5 YEAR" adds about half of it.
            returnme = returnme.Add(TimeSpan.FromTicks((long)(GetNumberBefore(upperInput, "YEAR") * oneYear.Ticks)));
        }
        else if (Parser.IsInStr(upperInput, "YEARS"))
        {
            returnme = returnme.Add(TimeSpan.FromTicks((long)(GetNumberBefore(upperInput, "YEARS") * oneYear.Ticks)));
        }


        return returnme;
    }

    /// <summary>
    /// Joins every digit run in order, dropping everything else, so "a1b22c" gives "122". Blank
    /// input, input without digits, or an exception all give "".
    /// </summary>
    internal static string JustNumbersRegex(object Input)
    {
        var stb = new StringBuilder();
        string strtoreturn = "";
        try
        {
            if ((Parser.GetString(Input).Trim().Length > 0) && MyNumbersRegex.IsMatch(Parser.GetString(Input)))
            {
                var matches = MyNumbersRegex.Matches(Conversions.ToString(Input));

                for (int i = 0, loopTo = matches.Count - 1; i <= loopTo; i++)
                {
                    stb.Append(matches[i].Value);
                }

                strtoreturn = stb.ToString();
            }
        }
        catch (Exception)
        {
        }

        return strtoreturn;

    }
        /// <summary>
        /// Filters character by character, and each allowed character is kept in its original
        /// order. Periods are kept anywhere when allowed. A "-" is kept under AllowNegatives only
        /// while nothing has been collected yet, so "12-3" gives "123". char.IsNumber also accepts
        /// Unicode numeric characters beyond 0–9. GDate uses the AllowPeriods form to compare
        /// against a parsed number.
        /// </summary>
        internal static string JustNumbers(object Input, bool AllowPeriods = false, bool AllowNegatives = false, bool AllowMathOperators = false)
    {
        string returnstr = "";

        if (Input is DBNull)
        {
            Input = "";
        }

        string inputstring = Parser.GetString(Input);

        for (int x = 0; x < inputstring.Length; x++)
        {
            char ch = inputstring[x];
            try
            {
                if (char.IsNumber(ch))
                {
                    returnstr += ch;
                }
            }
            catch
            {
            }
           

            try
            {
                if (AllowPeriods & ch.ToString() == ".")
                {
                    returnstr += ch;
                }
            }
            catch
            {
            }

            try
            {
                if (AllowNegatives && (ch.ToString() == "-") && (returnstr.Trim().Length == 0))
                {
                    returnstr += ch;
                }
            }
            catch
            {
            }

            try
            {
                if (AllowMathOperators && (ch.ToString() == "!" || ch.ToString() == "^" || ch.ToString() == "*" || ch.ToString() == "(" || ch.ToString() == ")" || ch.ToString() == "/" || ch.ToString() == "+" || ch.ToString() == "-"))
                {
                    returnstr += ch;
                }
            }
            catch
            {
            }
        }

        try
        {
            // A leading period gets a zero in front, so ".5" with periods allowed becomes "0.5".
            if (Strings.Mid(returnstr, 1, 1) == ".")
            {
                returnstr = "0" + returnstr;
            }
        }
        catch
        {
        }

        return returnstr;
    }

    private static string OnlyBackSlashes(string Input)
    {
        // Used by JustTheFilename so that forward and back slashes both count as separators.
        return Input.Replace("/", @"\");
    }
    /// <summary>
    /// Looks up an instance property by exact name, public or not, and falls back to a field of
    /// that name. Private members of a base class are not returned by lookups on the derived type.
    /// So when the result is still null, whether the name was missing or its value was null, the
    /// same lookup is repeated on the direct base type only. A null Item or a name found nowhere
    /// gives null.
    /// </summary>
    internal static object GetReflectedProperty(object Item, string PropertyName)
    {
        if (Item is null)
        {
            return null;
        }

        var mytype = Item.GetType();

        var propertyInfo = mytype.GetProperty(PropertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

        object returnprop = null;

        if (propertyInfo is not null)
        {
            returnprop = propertyInfo.GetValue(Item);
        }
        else
        {
            var fieldInfo = mytype.GetField(PropertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
            if (fieldInfo is not null)
            {
                returnprop = fieldInfo.GetValue(Item);
            }
        }

        if (returnprop is null)
        {
            propertyInfo = mytype.BaseType.GetProperty(PropertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
            if (propertyInfo is not null)
            {
                returnprop = propertyInfo.GetValue(Item);
            }
            else
            {
                var fieldInfo = mytype.BaseType.GetField(PropertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
                if (fieldInfo is not null)
                {
                    returnprop = fieldInfo.GetValue(Item);
                }
            }
        }

        return returnprop;
    }

    /// <summary>
    /// Fills one nonzero random byte per value in the range, sums them and takes the sum modulo the
    /// array length. For Min=1 and Max=3 there are three bytes, sum mod 3 is 0–2, and the result is
    /// 1–3. Min equal to Max gives one byte and always returns Min. The range is counted upward
    /// from Min using the absolute difference.
    /// </summary>
    internal static int GRand(int Min, int Max)
    {
        var b = new byte[System.Math.Abs(Max - Min) + 1];
        var rng = RandomNumberGenerator.Create();
        rng.GetNonZeroBytes(b);

        int mynum = 0;
        for (int x = 0, loopTo = b.Length - 1; x <= loopTo; x++)
            mynum += b[x];
        mynum %= b.Length;

        return (Min + mynum);
    }
    /// <summary>
    /// Uses the same lookup order as GetReflectedProperty, but the base type is tried only when the
    /// type itself has no member of that name, not when its value is null. A name found nowhere is
    /// ignored without error. Item must not be null, and SetValue throws when Value cannot be
    /// assigned to the member's type.
    /// </summary>
    internal static void SetReflectedProperty(object Item, string PropertyName, object Value)
    {

       
        var mytype = Item.GetType();

        var propertyInfo = mytype.GetProperty(PropertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

        bool DidIt = false;
        if (propertyInfo is not null)
        {
            propertyInfo.SetValue(Item, Value);
            DidIt = true;
        }
        else
        {
            var fieldInfo = mytype.GetField(PropertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
            if (fieldInfo is not null)
            {
                fieldInfo.SetValue(Item, Value);
                DidIt = true;
            }
        }

        if (DidIt == false)
        {
            propertyInfo = mytype.BaseType.GetProperty(PropertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
            if (propertyInfo is not null)
            {
                propertyInfo.SetValue(Item, Value);
            }
            else
            {
                var fieldInfo = mytype.BaseType.GetField(PropertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
                if (fieldInfo is not null)
                {
                    fieldInfo.SetValue(Item, Value);
                }
            }
        }
    }

    public static string MD5(string Seed)
    {

           
            // ASCII encoding replaces each non-ASCII character with "?", so two strings that
            // differ only in such characters hash alike.
            byte[] asc = System.Text.Encoding.ASCII.GetBytes(Seed);
            byte[] myhash = new MD5CryptoServiceProvider().ComputeHash(asc);

            StringBuilder sb = new StringBuilder(myhash.Length);
            for (int i = 0, loopTo = myhash.Length - 1; i <= loopTo; i++)
                sb.Append(myhash[i].ToString("x2"));

            return sb.ToString();
        
    }

    /// <summary>
    /// Reverses the path to find the last dot with a forward search, and returns the text after it
    /// without the dot. For "a/b.txt" the dot is 4th from the end, Mid starts at 7-(4-2)=5 with
    /// length 3, and the result is "txt". With no dot the length becomes -1, Mid throws, and the
    /// catch returns "", which also happens for a null path.
    /// </summary>
    internal static string JustTheExtension(string FullPath)
    {
        try
        {
            if (!string.IsNullOrEmpty(FullPath.Trim()))
            {
                int dotPosFromEnd = Strings.InStr(strrev(FullPath), ".");
                return Strings.Mid(FullPath, Strings.Len(FullPath) - (dotPosFromEnd - 2), dotPosFromEnd - 1);
            }

            return "";
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// Forward slashes are turned into backslashes first. For "C:/x/y.txt", the last backslash
    /// is 5th, so Mid starts at 6 and returns "y.txt". A name with no slash is returned whole.
    /// </summary>
    internal static string JustTheFilename(string FullPath)
    {
        if (!string.IsNullOrEmpty(Strings.Trim(OnlyBackSlashes(FullPath))))
        {
            FullPath = OnlyBackSlashes(FullPath);
            return Strings.Mid(FullPath, Strings.InStrRev(FullPath, @"\") + 1, Strings.Len(FullPath));
        }

        return "";
    }

    /// <summary>
    /// Only backslashes are searched, because forward slashes are not converted here. For
    /// "C:\x\y.txt" (length 10) the last backslash is 6th from the end, and Mid(1, 4) gives "C:\x"
    /// with no trailing separator. A path without a backslash is returned whole, because InStr
    /// returns 0.
    /// </summary>
    internal static string JustTheFolder(string FullPath)
    {
        if (!string.IsNullOrEmpty(Strings.Trim(FullPath)))
        {
            return Strings.Mid(FullPath, 1, Strings.Len(FullPath) - Strings.InStr(strrev(FullPath), @"\"));
        } 

        return "";
    }

}
