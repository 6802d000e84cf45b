/*
 * Integration tests run the parser's entry point and its generator against a seeded MySQL
 * database, then check the stats file it writes. WriteSettings writes Settings.xml and clears
 * leftover state. Seed empties the four tables and inserts rows. Start runs the entry point while
 * capturing console output. Each test seeds and writes settings before it reads anything, because
 * the code under test reads both the database and the settings file.
 */
using System;
using System.IO;
using CLServer2ParserWLib.Components.Generators;
using CLServer2ParserWLib.Components.XML;
using MySqlConnector;
using Xunit;

namespace CLServer2ParserWLib.Tests
{
    // Needs the gamesave_test database of db/setup.sh; never touches the shipped Settings.xml's gamesave.
    public class ParserTests
    {
        private static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "Settings.xml");
        private static readonly string StatsPath = Path.Combine(AppContext.BaseDirectory, "stats.sqf");

        private static void WriteSettings(string port)
        {
            File.WriteAllText(SettingsPath, "<Server><MySQL><Server>localhost</Server><Port>" + port + "</Port>" +
                "<User>gameuser</User><Password>CHANGE_ME</Password><Database>gamesave_test</Database></MySQL>" +
                "<StatsFilePath>" + AppContext.BaseDirectory + "</StatsFilePath><StatsFile>stats.sqf</StatsFile></Server>");
            // Cleared so a connection string from an earlier test does not carry over.
            Program.MySqlConnStr = "";
            // Removed so the assertions can only see a file written by this run.
            File.Delete(StatsPath);
        }

        private static void Seed(string inserts)
        {
            using (var conn = new MySqlConnection("server=localhost;user=gameuser;password=CHANGE_ME;database=gamesave_test"))
            {
                conn.Open();
                // TRUNCATE also resets the auto-increment ids, so id order follows insert order.
                new MySqlCommand("TRUNCATE banking; TRUNCATE licenses; TRUNCATE storage; TRUNCATE skills;" + inserts, conn).ExecuteNonQuery();
            }
        }

        private static string Start()
        {
            var output = new StringWriter();
            // Captures everything the entry point prints.
            Console.SetOut(output);
            // Passing null arguments works only because the entry point takes no parameters.
            typeof(Program).Assembly.EntryPoint.Invoke(null, null);
            return output.ToString();
        }

        [Fact]
        public void StartWritesEveryKindGroupedPerPuidAndCountsDown()
        {
            // Seeds duplicates on purpose: licence 111 car twice, storage 111 apple with 3 then 9,
            // skill 222 mining with 4 then 7.
            Seed("INSERT INTO banking (puid, balance) VALUES ('111', 5000), ('222', -20);" +
                 "INSERT INTO licenses (puid, license) VALUES ('111', 'car'), ('222', 'truck'), ('111', 'gun'), ('111', 'car');" +
                 "INSERT INTO storage (puid, classname, value) VALUES ('111', '\"apple\"', 3), ('222', '\"water\"', 1), ('111', '\"apple\"', 9), ('111', '\"bread\"', 2);" +
                 "INSERT INTO skills (puid, skillname, skillvalue) VALUES ('222', '\"mining\"', 4), ('111', '\"fishing\"', 2), ('222', '\"mining\"', 7);");
            WriteSettings("3306");

            Assert.EndsWith(" Sleeping 0 seconds", Start());
            // Each puid keeps the first value it got, so apple stays 3 and mining stays 4, and the
            // second car is dropped. Puids appear in order of first insert, which is why 222 comes
            // before 111 in the skills.
            Assert.Equal("RPM_Saving_S_Array = [\n" +
                         "\t[\"i4\", [\n\t\t[\"111\",5000],\n\t\t[\"222\",-20]\n\t]],\n" +
                         "\t[\"a22\", [\n\t\t[\"111\", [\n\t\t\t\"car\",\n\t\t\t\"gun\"\n\t\t]],\n\t\t[\"222\", [\n\t\t\t\"truck\"\n\t\t]]\n\t]],\n" +
                         "\t[\"a82\", [\n\t\t[\"111\",[\n\t\t\t[\"apple\",3],\n\t\t\t[\"bread\",2]\n\t\t]],\n\t\t[\"222\",[\n\t\t\t[\"water\",1]\n\t\t]]\n\t]],\n" +
                         "\t[\"RPM_SkillsArray\", [\n\t\t[\"222\",[\n\t\t\t[\"mining\",4]\n\t\t]],\n\t\t[\"111\",[\n\t\t\t[\"fishing\",2]\n\t\t]]\n\t]]\n" +
                         "];\n", File.ReadAllText(StatsPath));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<Server><MySQL>")]
        public void StartWithoutReadableSettingsEndsAfterBanner(string settings)
        {
            WriteSettings("3306");
            // With null there is no settings file at all; otherwise the file holds cut-off XML.
            File.Delete(SettingsPath);
            if (settings != null)
                File.WriteAllText(SettingsPath, settings);

            var output = Start();
            Assert.StartsWith(new string('-', 79) + "\nCLServer2Parser v1.0 (Stable)\n", output);
            Assert.DoesNotContain("Sleeping", output);
            // A missing or malformed file makes ReadXml report failure.
            Assert.False(new Reader().ReadXml());
            // The run stops before any stats file is written.
            Assert.False(File.Exists(StatsPath));
        }

        [Theory]
        [InlineData("3306")] // all four tables empty
        [InlineData("19")] // no database there: the error is logged and every kind counts 0
        public void NoRecordsLeaveOnlyTheBrackets(string port)
        {
            // Only truncates, leaving all four tables empty.
            Seed("");
            WriteSettings(port);

            Assert.True(new Reader().ReadXml());
            Assert.True(Stats.GenerateStatsFile());
            // With no rows of any kind, only the array's opening and closing lines remain, with an
            // empty line between them.
            Assert.Equal("RPM_Saving_S_Array = [\n\n];\n", File.ReadAllText(StatsPath));
        }
    }
}
