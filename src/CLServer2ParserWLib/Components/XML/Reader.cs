/*
 * Loads Settings.xml from the executable's directory and copies its values into static fields of
 * Program and Variables. Children of /Server/MySQL set the host, port, user, password and database
 * fields, and each is also appended, in document order, to the connection string that is finally
 * copied to Variables.MySqlConnStr. /Server/StatsFilePath and /Server/StatsFile name the output
 * that Stats writes. Any exception is logged and reported as false.
 */
using System;
using System.IO;
using System.Xml;
using CLServer2Lib.Components;
using NLog;

namespace CLServer2ParserWLib.Components.XML
{
    internal class Reader
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Must run once, before Stats.GenerateStatsFile, because that method reads the file
        /// location set here. Each key found also appends again to Program.MySqlConnStr, so a
        /// second call would repeat entries.
        /// </summary>
        public bool ReadXml()
        {
            try
            {
                var path = Path.Combine(Program.WorkingDir, "Settings.xml");
                if (path.Length >= 3 && File.Exists(path))
                {
                    Variables.SettingsFilePath = path;
                    // The file is opened only to check that it is non-empty. It is closed before
                    // XmlDocument loads it by path, and closed again at the bottom if the root
                    // element is missing, which has no effect on an already closed stream.
                    var fs = File.Open(path, FileMode.Open);
                    if (fs.Length >= 1)
                    {
                        fs.Close();
                        var doc = new XmlDocument();
                        // A null XmlResolver keeps Load from fetching external DTDs or entities
                        // that the file references.
                        doc.XmlResolver = null;
                        doc.Load(path);

                        var serverElement = doc.DocumentElement;

                        if (serverElement != null)
                        {
                            var mysqlNodes = serverElement.SelectNodes("/Server/MySQL");
                            if (mysqlNodes != null && mysqlNodes.Count >= 1 && mysqlNodes.Item(0).HasChildNodes)
                            {

                                var list = mysqlNodes.Item(0).ChildNodes;
                                if (list.Count >= 1)
                                {
                                    for (var i = 0; i < list.Count; i++)
                                    {
                                        var name = list.Item(i).Name;
                                        var value = list.Item(i).InnerText;
                                        // Values of one character or less are skipped, so that key
                                        // keeps its default field value and adds nothing to the
                                        // connection string. Child elements with other names are
                                        // ignored. For Server=db followed by Port=3306, the string
                                        // becomes server=db;port=3306;.
                                        if (value.Length > 1)
                                        {
                                            switch (name)
                                            {
                                                case "Server":
                                                    Program.MySqlConnStr = Program.MySqlConnStr + "server=" + value + ";";
                                                    Program.MySqlHost = value;
                                                    break;
                                                case "Port":
                                                    Program.MySqlConnStr = Program.MySqlConnStr + "port=" + value + ";";
                                                    // Convert.ToInt32 throws on a non-numeric port; the
                                                    // catch below logs the exception and ReadXml returns
                                                    // false.
                                                    Program.MySqlPort = Convert.ToInt32(value);
                                                    break;
                                                case "User":
                                                    Program.MySqlConnStr = Program.MySqlConnStr + "user=" + value + ";";
                                                    Program.MySqlUser = value;
                                                    break;
                                                case "Password":
                                                    Program.MySqlConnStr = Program.MySqlConnStr + "password=" + value + ";";
                                                    Program.MySqlPass = value;
                                                    break;
                                                case "Database":
                                                    Program.MySqlConnStr = Program.MySqlConnStr + "database=" + value + ";";
                                                    Program.MySqldb = value;
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            // Both stats settings are optional here; when a node is missing or
                            // empty, the matching Program field keeps its earlier value.
                            var statsFileLoc = serverElement.SelectNodes("/Server/StatsFilePath");
                            if(statsFileLoc != null && statsFileLoc.Count >= 1 && statsFileLoc.Item(0).InnerText.Length >= 1)
                            {
                                Program.StatsFilePath = statsFileLoc.Item(0).InnerText;
                            }
                            var statsFile = serverElement.SelectNodes("/Server/StatsFile");
                            if (statsFile == null)
                                return false;
                            if (statsFile.Count >= 1 && statsFile.Item(0).InnerText.Length >= 1)
                            {
                                Program.StatsFile = statsFile.Item(0).InnerText;
                            }

                            Variables.MySqlConnStr = Program.MySqlConnStr;
                            return true;
                        }
                    }
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return false;
        }
    }
}
