/*
 * One team's color record, holding team and real IDs, a name, a kit count and its KitEntry list,
 * all stored as passed.
 */
using System.Collections.Generic;

namespace Kit_Studio_2018
{
    public class UniColorEntry
    {
        public int             TeamId       { get; set; }
        public int             RealId       { get; set; }
        /// <summary>
        /// Set separately from KitEntries, so nothing here keeps it equal to the list's length.
        /// </summary>
        public byte            KitCount     { get; set; }

        public string          TeamName     { get; set; } 

        public List<KitEntry>  KitEntries   { get; set; }

        public UniColorEntry(int teamId, int realId, byte kitCount, string teamName, List<KitEntry> kitEntries)
        {
            TeamId = teamId;
            RealId = realId;
            KitCount = kitCount;

            TeamName = teamName;

            KitEntries = kitEntries;
        }
    }
}
