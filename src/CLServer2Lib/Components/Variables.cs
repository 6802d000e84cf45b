/*
 * Process-wide settings; Database reads MySqlConnStr on every query.
 */
namespace CLServer2Lib.Components
{
    public static class Variables
    {
        public static string SettingsFilePath;
        public static string MySqlConnStr = "";
    }
}
