/*
 * Counts storage rows and fetches one by 1-based position in id order; the list holds at most one
 * puid, classname and value row.
 */
using System.Collections.Generic;
using CLServer2Lib.Components;

namespace CLServer2Lib.Subsystems.Storage
{
    public static class Storage
    {
        public static int Storage_GetNumberOfAllStorages()
        {
            return Database.Count("storage");
        }

        public static List<string[]> Storage_GetStorageAtIndex(int index)
        {
            return Database.RowAt("SELECT puid, classname, value FROM storage", index);
        }
    }
}
