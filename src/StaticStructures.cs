/*
 * Fixed lookup table from kit type byte to its label and ordering strings, which KitEntry's
 * constructor reads to fill KitTypeName and KitTypeOrder.
 */
using System.Collections.Generic;

namespace Kit_Studio_2018
{
    public class StaticStructures
    {
        /// <summary>
        /// Each value is {label, order, third code}, and each label starts with its key in hex, so
        /// 0x10 reads "10". The keys are 0x00-0x08, 0x10-0x11, 0x20-0x28, 0x30 and 0xFF, and any
        /// other byte makes KitEntry's indexer throw. The order strings are two digits, so string
        /// sorting matches numeric sorting: CL entries 00-09 come before the default entries 11-21
        /// and Unused 99.
        /// </summary>
        public static readonly SortedDictionary<byte, string[]> kitTypeNamePairs = new SortedDictionary<byte, string[]>()
        {
            { 0x0,  new string[] { "00 - Def. Player 1st",     "11", "000" } },
            { 0x1,  new string[] { "01 - Def. Player 2nd",     "12", "001" } },
            { 0x2,  new string[] { "02 - Def. Player 3rd",     "13", "013" } },
            { 0x3,  new string[] { "03 - Def. Player 4th",     "14", "014" } },
            { 0x4,  new string[] { "04 - Def. Player 5th",     "15", "015" } },
            { 0x5,  new string[] { "05 - Def. Player 6th",     "16", "016" } },
            { 0x6,  new string[] { "06 - Def. Player 7th",     "17", "017" } },
            { 0x7,  new string[] { "07 - Def. Player 8th",     "18", "018" } },
            { 0x8,  new string[] { "08 - Def. Player 9th",     "19", "019" } },
            { 0x10, new string[] { "10 - Def. Goalkeeper 1st", "20", "002" } },
            { 0x11, new string[] { "11 - Def. Goalkeeper 2nd", "21", "099" } },
            { 0x20, new string[] { "20 - CL Player 1st",       "00", "003" } },
            { 0x21, new string[] { "21 - CL Player 2nd",       "01", "004" } },
            { 0x22, new string[] { "22 - CL Player 3rd",       "02", "005" } },
            { 0x23, new string[] { "23 - CL Player 4th",       "03", "006" } },
            { 0x24, new string[] { "24 - CL Player 5th",       "04", "007" } },
            { 0x25, new string[] { "25 - CL Player 6th",       "05", "008" } },
            { 0x26, new string[] { "26 - CL Player 7th",       "06", "009" } },
            { 0x27, new string[] { "27 - CL Player 8th",       "07", "010" } },
            { 0x28, new string[] { "28 - CL Player 9th",       "08", "011" } },
            { 0x30, new string[] { "30 - CL Goalkeeper 1st",   "09", "012" } },
            { 0xFF, new string[] { "Unused",                   "99", "999" } }
        };
    }
}
