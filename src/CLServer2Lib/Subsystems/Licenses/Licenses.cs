/*
 * Counts license rows and returns every license as a puid and license pair in id order; a failed
 * query gives 0 and an empty list.
 */
using System.Collections.Generic;
using CLServer2Lib.Components;

namespace CLServer2Lib.Subsystems.Licenses
{
    public static class Licenses
    {
        public static int Licenses_GetNumberOfAllLicenses()
        {
            return Database.Count("licenses");
        }

        public static List<string[]> Licenses_GetAllLicenses()
        {
            return Database.Rows("SELECT puid, license FROM licenses ORDER BY id");
        }
    }
}
