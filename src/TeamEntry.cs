/*
 * Associates a team ID with its kit reference list; the list object is stored as passed, not
 * copied.
 */
using System.Collections.Generic;

namespace Kit_Studio_2018
{
    public class TeamEntry
    {
        public int           TeamId         { get; set; }
        public List<KitRef>  KitRefEntries  { get; set; }

        public TeamEntry(int teamId, List<KitRef> kitRefEntries)
        {
            TeamId         = teamId;
            KitRefEntries  = kitRefEntries;
        }
    }
}
