/*
 * Builds one text file that assigns RPM_Saving_S_Array a nested bracket list with up to four
 * sections: banks, licenses, storages and skills. The data comes from the static count and lookup
 * calls of the Banking, Licenses, Storage and Skills subsystems. A section is appended to the sqf
 * string only when its count is at least one. Each section picks its closing text by checking
 * whether any later section has records, so the outer list never ends with a stray separator.
 * Licenses, storages and skills are first grouped by their first field, puid, before being
 * written. Any existing file at the target path is deleted first, and the whole string is written
 * in one pass at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CLServer2Lib.Subsystems.Banking;
using CLServer2Lib.Subsystems.Licenses;
using CLServer2Lib.Subsystems.Skills;
using CLServer2Lib.Subsystems.Storage;
using NLog;

namespace CLServer2ParserWLib.Components.Generators
{
    /// <summary>
    /// Holds no instance state. Its single static method is called from Program.Init only after
    /// Reader.ReadXml has filled Program.StatsFilePath and Program.StatsFile.
    /// </summary>
    internal class Stats
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        public static bool GenerateStatsFile()
        {
            // Joins the folder and file name read from Settings.xml with the platform separator.
            // If either setting was absent it is null, and string concatenation treats it as
            // empty.
            var path = Program.StatsFilePath + Path.DirectorySeparatorChar + Program.StatsFile;
							
            var file = new FileInfo(path);
            if (file.Exists)
            {
                // A failed delete is only logged and does not stop the run; File.Create below
                // opens the same path for overwriting regardless.
                try
                {
                    _logger.Info("Deleting statsfile");
                    file.Delete();
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
			
            var sqf = "RPM_Saving_S_Array = [\n";
            // All four counts are read up front because each section's closing text depends on
            // whether the sections after it have any records.
            var banknum = Banking.Banking_GetNumberOfBanks();
            var lnum = Licenses.Licenses_GetNumberOfAllLicenses();
            var snum = Storage.Storage_GetNumberOfAllStorages();
            var skillnum = Skills.Skills_GetNumberOfAllSkills();

            // One Stopwatch is shared by all sections, which is why each section that times itself
            // stops and resets it, so the next section's timing starts from zero.
            var stopWatch = new Stopwatch();
            //Dump banks
            if (banknum >= 1)
            {
                _logger.Info("Dumping banks");
                stopWatch.Start();

                var bankarr = "\t[\"i4\", [\n\t\t";
                // Bank indexes are 1-based, running from 1 to banknum inclusive. Field 0 is
                // written quoted and field 1 unquoted, so two banks give
                // ["p1",v1],\n\t\t["p2",v2]. The first entry has no leading tabs because the
                // header already supplied them, and only the last entry omits the comma.
                for (int j = 1; j <= banknum; j++)
                {
                    var record = Banking.Banking_GetBankAtIndex(j);
                    if (j == 1)
                        bankarr += "[";
                    else
                        bankarr += "\t\t[";
                    var puid = record[0];
                    bankarr += "\"" + puid + "\",";
                    var bnkvalue = record[1];
                    bankarr += bnkvalue;
                    if (j == banknum)
                        bankarr += "]";
                    else
                        bankarr += "],\n";
                }
                // The bank section closes with a comma only if a license, storage or skill section
                // will follow it.
                if (lnum >= 1 || snum >= 1 || skillnum >= 1)
                    bankarr += "\n\t]],\n";
                else
                    bankarr += "\n\t]]";

                sqf += bankarr;

                stopWatch.Stop();
                var milliseconds = (decimal)stopWatch.ElapsedMilliseconds;
                _logger.Info("Dumped " + banknum + " banks in " + (Math.Round(((milliseconds / 60) - 0.01m), 2, MidpointRounding.AwayFromZero)) + " seconds");
                stopWatch.Reset();
            }
            //Dump licenses
            if (lnum >= 1)
            {
                _logger.Info("Dumping licenses");

                stopWatch.Start();
                var lica = Licenses.Licenses_GetAllLicenses();
                var licarr = "";
                licarr += "\t[\"a22\", [\n";
                // list2Dpuid maps each distinct puid, in first-seen order, to the index of its
                // name list in list2Dlicnames; that index is stored as a string. Repeated names
                // for the same puid are dropped. For records (A,x),(B,y),(A,x),(A,z) this yields
                // [[A,"0"],[B,"1"]] and [[x,z],[y]].
                var list2Dlicnames = new List<List<string>>();
                var list2Dpuid = new List<string[]>();
                for (int i = 0; i < lnum; i++)
                {
                    var puid = lica[i][0];
                    var licname = lica[i][1];
                    var puidindx = -1;
                    // This is a linear scan over the groups seen so far, so the grouping cost
                    // grows with the number of records times the number of distinct puids.
                    for (int j = 0; j < list2Dpuid.Count; j++)
                        if (list2Dpuid[j][0] == puid)
                            puidindx = j;
                    if (puidindx == -1)
                    {
                        list2Dpuid.Add(new[] {puid, Convert.ToString(list2Dlicnames.Count)});
                        list2Dlicnames.Add(new List<string> { licname });
                    }
                    else
                    {
                        var list1Dlicnames = list2Dlicnames[Convert.ToInt32(list2Dpuid[puidindx][1])];
                        if (!list1Dlicnames.Contains(licname))
                            list1Dlicnames.Add(licname);
                    }
                }
                for (int i = 0; i < list2Dpuid.Count; i++)
                {
                    var puid = list2Dpuid[i][0];
                    var licnames = list2Dlicnames[Convert.ToInt32(list2Dpuid[i][1])];

                    // Every group is created holding one name, so this test passes for each group.
                    // Each puid becomes a quoted entry listing its quoted names one per line.
                    if (licnames.Count >= 1)
                    {
                        licarr = licarr + "\t\t[\"" + puid + "\", [\n\t\t\t";
                        for (int j = 0; j < licnames.Count; j++)
                        {
                            var licname = licnames[j];
                            licarr = licarr + "\"" + licname + "\"";
                            if (j != (licnames.Count - 1))
                                licarr += ",\n\t\t\t";
                        }
                        // Only the final group omits the trailing comma, matching the bank layout.
                        if (i == (list2Dpuid.Count - 1))
                            licarr += "\n\t\t]]";
                        else
                            licarr += "\n\t\t]],\n";
                    }
                }
                // The license section closes with a comma only when a storage or skill section
                // follows.
                if (snum >= 1 || skillnum >= 1)
                    licarr += "\n\t]],\n";
                else
                    licarr += "\n\t]]";

                sqf += licarr;

                stopWatch.Stop();
                var milliseconds = (decimal)stopWatch.ElapsedMilliseconds;
                _logger.Info("Dumped " + lnum + " license records in " + (Math.Round(((milliseconds / 60)), 2, MidpointRounding.AwayFromZero)) + " seconds!");
                stopWatch.Reset();
            }
            //Dump storages
            if (snum >= 1)
            {
                _logger.Info("Dumping storages");

                var storarr = "";
                storarr += "\t[\"a82\", [\n";
                // list3D holds one list per puid, each a list of {puid, classname, value} triples
                // in first-seen order. Element 0 of each inner list supplies the puid used for
                // matching.
                var list3D = new List<List<string[]>>();
                for (int i = 1; i <= snum; i++)
                {
                    var record = Storage.Storage_GetStorageAtIndex(i);
                    // Only records whose outer list has exactly one element are used; records of
                    // any other size are skipped without logging.
                    if (record.Count == 1)
                    {
                        var puid = record[0][0];
                        var classname = record[0][1];
                        var value = record[0][2];

                        // The empty-list branch and the unknown-puid branch below start a new
                        // group in the same way.
                        if (list3D.Count == 0)
                        {
                            var arrpuid = new List<string[]>();
                            var listitems = new[] { puid, classname, value };
                            arrpuid.Add(listitems);
                            list3D.Add(arrpuid);
                        }
                        else
                        {
                            var puidindx = -1;
                            for (int j = 0; j < list3D.Count; j++)
                            {
                                var tmppuid = list3D[j][0][0];
                                if (puid == tmppuid)
                                    puidindx = j;
                            }
                            if (puidindx == -1)
                            {
                                var arrpuid = new List<string[]>();
                                var listitems = new[] { puid, classname, value };
                                arrpuid.Add(listitems);
                                list3D.Add(arrpuid);
                            }
                            else
                            {
                                // Searches every group for an entry with the same puid and
                                // classname. Only one group holds this puid, so a match means the
                                // pair already exists; the new value is then discarded, and the
                                // first value seen for a pair is the one kept.
                                var duplicateindx = -1;
                                for (int j = 0; j < list3D.Count; j++)
                                {
                                    var arrpuid = list3D[j];
                                    for (int z = 0; z < arrpuid.Count; z++)
                                    {
                                        if (arrpuid[z][0] == puid && arrpuid[z][1] == classname)
                                            duplicateindx = z;
                                    }
                                }
                                if (duplicateindx == -1)
                                {
                                    list3D[puidindx].Add(new[] { puid, classname, value });
                                }
                            }
                        }
                    }
                }
                for (int i = 0; i < list3D.Count; i++)
                {
                    var arrpuid = list3D[i];
                    if (arrpuid.Count >= 1)
                    {
                        var puid = arrpuid[0][0];
                        storarr = storarr + "\t\t[\"" + puid + "\",[\n";
                        for (int j = 0; j < arrpuid.Count; j++)
                        {
                            var classname = arrpuid[j][1];
                            var value = arrpuid[j][2];
                            // classname and value are written without quotes, unlike puid, so they
                            // appear as raw text such as [a,3].
                            storarr = storarr + "\t\t\t[" + classname + "," + value;
                            if (j == arrpuid.Count - 1)
                                storarr += "]\n";
                            else
                                storarr += "],\n";
                        }
                        // This bracket ends the puid's item list; the ] or ], that follows ends
                        // the puid entry itself, so only the last group gets no comma.
                        storarr += "\t\t]";
                    }
                    if (i == list3D.Count - 1)
                        storarr += "]";
                    else
                        storarr += "],\n";
                }
                // The storage section closes with a comma only when a skills section follows.
                if (skillnum >= 1)
                    storarr += "\n\t]],\n";
                else
                    storarr += "\n\t]]";

                sqf += storarr;

                stopWatch.Stop();
                var milliseconds = (decimal)stopWatch.ElapsedMilliseconds;
                _logger.Info("Dumped " + snum + " storage records in " + (Math.Round(((milliseconds / 60)), 2, MidpointRounding.AwayFromZero)) + " seconds!");
                stopWatch.Reset();
            }
            //Dump skills
            if (skillnum >= 1)
            {
                _logger.Info("Dumping skills");
                stopWatch.Start();

                var sklarr = "";
                sklarr += "\t[\"RPM_SkillsArray\", [\n";
                var list3D = new List<List<string[]>>();
                // Uses the same 1-based indexing and grouping as storages, but a skill record is a
                // flat list that must have exactly three fields (puid, name, value); other sizes
                // are skipped.
                for (int i = 1; i <= skillnum; i++)
                {
                    var record = Skills.Skills_GetSkillAtIndex(i);
                    if (record.Count == 3)
                    {
                        var puid = record[0];
                        var skillname = record[1];
                        var skillvalue = record[2];

                        if (list3D.Count == 0)
                        {
                            var arrpuid = new List<string[]>();
                            var listitems = new[] {puid, skillname, skillvalue};
                            arrpuid.Add(listitems);
                            list3D.Add(arrpuid);
                        }
                        else
                        {
                            var puidindx = -1;
                            for (int j = 0; j < list3D.Count; j++)
                            {
                                var tmppuid = list3D[j][0][0];
                                if (puid == tmppuid)
                                    puidindx = j;
                            }
                            if (puidindx == -1)
                            {
                                var arrpuid = new List<string[]>();
                                var listitems = new[] { puid, skillname ,skillvalue};
                                arrpuid.Add(listitems);
                                list3D.Add(arrpuid);
                            }
                            else
                            {
                                var duplicateindx = -1;
                                for (int j = 0; j < list3D.Count; j++)
                                {
                                    var arrpuid = list3D[j];
                                    for (int z = 0; z < arrpuid.Count; z++)
                                    {
                                        // As with storages, a repeated puid and skill name pair
                                        // keeps the first value seen.
                                        if (arrpuid[z][0] == puid && arrpuid[z][1] == skillname)
                                            duplicateindx = z;
                                    }
                                }
                                if (duplicateindx == -1)
                                {
                                    list3D[puidindx].Add(new[] { puid, skillname ,skillvalue});
                                }
                            }
                        }
                    }
                }
                for (int i = 0; i < list3D.Count; i++)
                {
                    var arrpuid = list3D[i];
                    if (arrpuid.Count >= 1)
                    {
                        var puid = arrpuid[0][0];
                        sklarr = sklarr + "\t\t[\"" + puid + "\",[\n";
                        for (int j = 0; j < arrpuid.Count; j++)
                        {
                            var skillname = arrpuid[j][1];
                            var skillvalue = arrpuid[j][2];
                            sklarr = sklarr + "\t\t\t[" + skillname + "," + skillvalue;
                            if (j == arrpuid.Count - 1)
                                sklarr += "]\n";
                            else
                                sklarr += "],\n";
                        }
                        sklarr += "\t\t]";
                    }
                    if (i == list3D.Count - 1)
                        sklarr += "]";
                    else
                        sklarr += "],\n";

                }
                // Skills is the last section, so it always closes without a comma.
                sklarr += "\n\t]]";

                sqf += sklarr;

                stopWatch.Stop();
                var milliseconds = (decimal)stopWatch.ElapsedMilliseconds;
                _logger.Info("Dumped " + skillnum + " skills records in " + (Math.Round(((milliseconds / 60)), 2, MidpointRounding.AwayFromZero)) + " seconds!");
                stopWatch.Reset();
            }
            // Closes the outer list. If every count is zero, the file holds only the opening
            // assignment and this close.
            sqf += "\n];\n";
            // Creates or overwrites the file with a write buffer of 1024*1024*25 bytes. The using
            // block disposes the stream even if the write throws.
            using (var fs = File.Create(path, 1024*1024*25))
            {
                //Write to the file
                _logger.Info("Saving statsfile");
                stopWatch.Start();

                // GetBytes never emits the byte-order mark, so the file is UTF-8 text without one
                // even though the encoder is built with true.
                Byte[] info = new System.Text.UTF8Encoding(true).GetBytes(sqf);
                fs.Write(info, 0, info.Length);
                fs.Close();

                stopWatch.Stop();
                var milliseconds = (decimal)stopWatch.ElapsedMilliseconds;
                _logger.Info("Wrote statsfile in " + (Math.Round(((milliseconds / 60)), 2, MidpointRounding.AwayFromZero)) + " seconds!");
            }

            // Reaching this line always returns true. Exceptions from the subsystem calls or the
            // file write are not caught here and propagate to Program.Init.
            return true;
        }
    }
}
