/*
 * Counts skill rows and fetches one by 1-based position in id order.
 */
using System.Collections.Generic;
using CLServer2Lib.Components;

namespace CLServer2Lib.Subsystems.Skills
{
    public static class Skills
    {
        public static int Skills_GetNumberOfAllSkills()
        {
            return Database.Count("skills");
        }

        public static List<string> Skills_GetSkillAtIndex(int index)
        {
            var rows = Database.RowAt("SELECT puid, skillname, skillvalue FROM skills", index);
            // The row is copied into a list of puid, skill name and value, or the list is empty
            // when no row matches.
            return rows.Count == 1 ? new List<string>(rows[0]) : new List<string>();
        }
    }
}
