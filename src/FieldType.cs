/*
 * Gives each field data type a fixed number from 0 to 18 with no gaps, with members listed
 * alphabetically.
 */
using System;

namespace ACTFMFunctions
{
    public enum FieldType
    {
        Address = 18,
        AnnualEvent = 13,
        Calculated = 15,
        Character = 1,
        Currency = 8,
        Date = 10,
        DateTime = 12,
        Decimal = 9,
        Email = 16,
        InitialCaps = 2,
        Lowercase = 3,
        Memo = 5,
        Number = 7,
        Phone = 17,
        Picture = 14,
        Time = 11,
        Uppercase = 4,
        Url = 6,
        /// <summary>
        /// Being 0, YesNo is what an unset FieldType holds.
        /// </summary>
        YesNo = 0
    }
}
