/*
 * Runs SQL against MySQL with the connection string in Variables and returns each row as an array
 * of strings. Count and RowAt build their queries on Rows. Any failure is logged and turns into an
 * empty list, so callers see zero rows rather than an exception.
 */
using System;
using System.Collections.Generic;
using MySqlConnector;
using NLog;

namespace CLServer2Lib.Components
{
    internal static class Database
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public static List<string[]> Rows(string sql)
        {
            var rows = new List<string[]>();
            try
            {
                // A new connection is opened for each query and disposed when the query ends.
                using (var conn = new MySqlConnection(Variables.MySqlConnStr))
                {
                    conn.Open();
                    using (var reader = new MySqlCommand(sql, conn).ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new string[reader.FieldCount];
                            for (var i = 0; i < row.Length; i++)
                                row[i] = Convert.ToString(reader.GetValue(i));
                            rows.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // Rows read before the failure are dropped, so a failed query never returns a
                // partial result.
                rows.Clear();
            }
            return rows;
        }

        public static int Count(string table)
        {
            var rows = Rows("SELECT COUNT(*) FROM " + table);
            // A failed query gives 0 rows, so the count falls back to 0.
            return rows.Count == 1 ? Convert.ToInt32(rows[0][0]) : 0;
        }

        public static List<string[]> RowAt(string sql, int index)
        {
            // Index is 1-based: index 1 gives OFFSET 0, the lowest id. The sql passed in must not
            // already end with ORDER BY or LIMIT.
            return Rows(sql + " ORDER BY id LIMIT 1 OFFSET " + (index - 1));
        }
    }
}
