/*
 * Counts bank rows and fetches one by 1-based position in id order, as a puid and balance pair, or
 * an empty array when no row matches.
 */
using CLServer2Lib.Components;

namespace CLServer2Lib.Subsystems.Banking
{
    public static class Banking
    {
        public static int Banking_GetNumberOfBanks()
        {
            return Database.Count("banking");
        }

        public static string[] Banking_GetBankAtIndex(int index)
        {
            var rows = Database.RowAt("SELECT puid, balance FROM banking", index);
            return rows.Count == 1 ? rows[0] : new string[0];
        }
    }
}
