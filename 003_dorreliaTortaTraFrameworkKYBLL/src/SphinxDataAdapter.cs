/*
 * Builds a SphinxSE query string from the search text, a date range and the page, then fetches the
 * joined data rows for that page. It then parses the match counts from the engine status, which
 * must be read on the same connection after the select.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;

namespace dorrelia.TortaTra.Framework.KYBLL
{
    /// <summary>
    /// Sphinx 全文检索: 扩展查询经 MariaDB 的 SphinxSE 表 ky_sphinx 交给 searchd, 取回这一页的 ky_data 记录,
    /// 计数取自 SHOW ENGINE SPHINX STATUS (total 与 total found)
    /// </summary>
    public class SphinxDataAdapter
    {
        public static DataTable shinxSearch(string query, string timeFrom, string timeEnd, out int TotalCount, out int MatchCount, int numShowPerPage, int page)
        {
            TotalCount = 0;
            MatchCount = 0;
            // Page counts from 1. For example, page 3 at 20 per page gives
            // offset=40;limit=20;maxmatches=60, so searchd keeps just enough matches to reach that
            // page.
            string sphinxQuery = string.Format("{0};mode=extended;sort=extended:@id asc;range=kDate,{1},{2};offset={3};limit={4};maxmatches={5}",
                query, UnixTime(timeFrom), UnixTime(timeEnd), (page - 1) * numShowPerPage, numShowPerPage, page * numShowPerPage);
            using (MySqlConnection connection = new MySqlConnection(DBUtility.DbHelperMySQL.connectionString))
            {
                connection.Open();
                MySqlCommand cmd = new MySqlCommand("SELECT d.* FROM ky_sphinx s JOIN ky_data d ON d.kId = s.id WHERE s.query = ?query ORDER BY d.kId", connection);
                // The whole option string goes in as one parameter, compared with the query column
                // of the SphinxSE table.
                cmd.Parameters.AddWithValue("?query", sphinxQuery);
                DataTable dt = new DataTable();
                new MySqlDataAdapter(cmd).Fill(dt);
                using (MySqlDataReader reader = new MySqlCommand("SHOW ENGINE SPHINX STATUS", connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // stats: "total: 2, total found: 2, time: 0, words: 1"
                        foreach (string item in reader.GetString(2).Split(','))
                        {
                            string[] pair = item.Split(':');
                            if (pair[0].Trim() == "total")
                                TotalCount = int.Parse(pair[1]);
                            else if (pair[0].Trim() == "total found")
                                MatchCount = int.Parse(pair[1]);
                        }
                    }
                }
                return dt;
            }
        }

        private static long UnixTime(string time)
        {
            // Text without an offset is parsed as local time and converted to UTC, then the
            // seconds since the Unix epoch are taken and truncated.
            return (long)(DateTime.Parse(time).ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
