/*
 * Console entry point that prints a banner and then, through Init, reads the settings and
 * generates the stats file once. If both steps succeed, it keeps the window open for a short
 * countdown before exiting. Its static fields act as the shared settings store: Reader fills the
 * MySQL and stats-file fields from Settings.xml, and Stats reads the stats path and file name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using CLServer2ParserWLib.Components.Generators;
using CLServer2ParserWLib.Components.XML;
using NLog;

namespace CLServer2ParserWLib
{
    internal class Program
    {
        internal const int BufferSize = 2048;
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The defaults apply only to the individual fields; the connection string starts empty and
        /// gains an entry only for each key found in Settings.xml. MySqlPort stays 0 unless a Port
        /// element is present.
        /// </summary>
        public static int MySqlPort;
        public static string MySqlHost = "localhost";
        public static string MySqlUser = "gameuser";
        public static string MySqlPass = "CHANGE_ME";
        public static string MySqldb = "gamesave";
        public static string MySqlConnStr = "";

        public static string StatsFilePath;
        public static string StatsFile;

        /// <summary>
        /// Settings.xml is looked up next to the running assembly, not in the process's current
        /// directory.
        /// </summary>
        public static string WorkingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Generation runs only if loading the settings succeeded, and a false from either step
        /// makes Init return false.
        /// </summary>
        private static bool Init()
        {
            var xmlreader = new Reader();
            if (xmlreader.ReadXml())
            {
                _logger.Info("Read Settings.xml");
                if (Stats.GenerateStatsFile())
                {
                    _logger.Info("Generated statsfile...");
                    return true;
                }
            }

            return false;
        }

        private static void Main()
        {
            Console.Write("-------------------------------------------------------------------------------\n" +
										"CLServer2Parser v1.0 (Stable)\n" +
										"Author: Example Author <author@studio.example>\n" +
										"Modified By: Example Maintainer <maintainer@mail.example>\n" +
										"Modified For: Example Community <http://www.community.example>\n" +

										"Original Commit Date: 2012-09-07 17:40:00\n" +
										"Release Date: 2012-09-07 17:40:00\n" +
										"(c) 2012 Example Studio\n" +
                    "http://www.studio.example/\n" +
                    "-------------------------------------------------------------------------------\n");
            
            // On failure Main returns at once with no pause. On success it waits 2.5 seconds, then
            // counts down from 5 to 0, six passes of about one second each, redrawing the banner
            // on every pass.
            if (Init())
            {
                Thread.Sleep(2500);
                for (int i = 5; i >= 0; i--)
                {
                    Console.Clear();
                    Console.WriteLine("-------------------------------------------------------------------------------\n" +
                                      "CLServer2Parser v1.0 (Stable)\n" +
                                        "Author: Example Author <author@studio.example>\n" +
                                        "Modified By: Example Maintainer <maintainer@mail.example>\n" +
                                        "Modified For: Example Community <http://www.community.example>\n" +

                                        "Original Commit Date: 2012-09-07 17:40:00\n" +
                                        "Release Date: 2012-09-07 17:40:00\n" +
                                        "(c) 2012 Example Studio\n" +
                                        "http://www.studio.example/\n" +
                                        "-------------------------------------------------------------------------------");
                    // Console.Write adds no newline, so the countdown stays on the last line until
                    // the next Clear.
                    Console.Write(GetDateString() + " Sleeping " + i + " seconds");
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Returns the local time as two-digit month/day/year and 24-hour hours:minutes:seconds,
        /// wrapped in parentheses.
        /// </summary>
        public static string GetDateString()
        {
            return (string.Format("({0:MM/dd/yy HH:mm:ss})", DateTime.Now));
        }
    }
}
