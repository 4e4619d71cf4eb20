/*
 * Builds SQL text for a MySQL database and runs it through DBUtility.DbHelperMySQL. It covers the
 * ky_data records table, which is split into one range partition per day, and the ky_user,
 * ky_machine, ky_node and ky_branch tables that describe who and which machine produced each
 * record. Most string arguments pass through EscapeSql and are placed between single quotes, while
 * image bytes go in as MySqlParameter values. The partition helpers read partition names from
 * INFORMATION_SCHEMA as yyyyMMdd digits, and the delete and maintenance methods turn dates into
 * those names before altering ky_data. Other members check the local Windows services for the
 * database and Sphinx search, read their paths from the registry, and feed a SQL script to the
 * mysql client through a cmd shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using KyBll;
using Microsoft.Win32;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using static dorrelia.TortaTra.Framework.KYBLL.KYDataLayer1;
using MySql.Data.MySqlClient;

namespace dorrelia.TortaTra.Framework.KYBLL
{
    /// <summary>
    /// kydb数据库BLL
    /// </summary>
    public class ky_db_data
    {
        /// <summary>
        /// Null stays null; otherwise MySqlHelper.EscapeString escapes quotes and backslashes so
        /// the text can sit inside the single quotes that each caller writes around it. A null
        /// result concatenated into the SQL adds no characters, so that literal becomes ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Turns any field value into text first. Convert.ToString on a null object gives an empty
        /// string, so such a field is written as ''.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return EscapeSql(Convert.ToString(value));
        }

        /// <summary>
        /// 从Db中删除数据
        /// </summary>
        /// <param name="timeStart"></param>
        /// <param name="timeEnd"></param>
        /// <returns></returns>
        public static bool DeleteDataFromDB(string timeStart, string timeEnd)
        {
            try
            {
                List<string> sqlLine = new List<string>();
                // Both bounds are inclusive and are compared with kDate as escaped text, so they
                // must be in a form MySQL can compare with the column, such as yyyy-MM-dd
                // HH:mm:ss.
                string sql = "delete from ky_data where kDate>='" + EscapeSql(timeStart) + "' and kDate <='" + EscapeSql(timeEnd) + "';";
                sqlLine.Add(sql);
                // RESET MASTER runs in the same batch after the delete and makes MySQL discard its
                // binary log files.
                sql = "RESET MASTER;";
                sqlLine.Add(sql);
                // Any return above -1 counts as success, so a delete that matched no rows still
                // returns true.
                if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > -1)
                {
                    return true;
                }
                else
                    return false;
            }
            catch (System.Exception e)
            {
                // Any exception, including one from the second statement, is swallowed and
                // reported only as false.
                return false;
            }
        }
        /// <summary>
        /// Empties whole day partitions instead of deleting rows. Both dates move forward one day
        /// because partitions are created with VALUES LESS THAN TO_DAYS of the date in their name
        /// (see AddPartition and PartitionAll). When there is one partition per day, the partition
        /// named for day D+1 holds the rows of day D. Example: a range of days D to D+2 truncates
        /// the partitions for D+1, D+2 and D+3 where they exist. Only the date part counts, because
        /// the time of day never reaches the yyyyMMdd name.
        /// </summary>
        public static bool DeleteDataFromDbByDay(DateTime timeStart, DateTime timeEnd)
        {
            try
            {
                timeStart = timeStart.AddDays(1);
                timeEnd = timeEnd.AddDays(1);
                // A start later than the end is rejected before any database access.
                if (timeStart > timeEnd)
                {
                    return false;
                }
                // Names arrive without their p prefix, so each one compares directly with a
                // yyyyMMdd string.
                DataTable dtPartitions = ky_db_data.GetAllPartition();
                DateTime dtM = timeStart;
                List<string> sqlLine = new List<string>();
                while (dtM <= timeEnd)
                {
                    string pName = dtM.ToString("yyyyMMdd");
                    // Days with no matching partition are skipped, so TRUNCATE is never issued for
                    // a partition that is not there.
                    for (int i = 0; i < dtPartitions.Rows.Count; i++)
                    {
                        if (dtPartitions.Rows[i][0].ToString() == pName)
                        {
                            // TRUNCATE PARTITION removes the rows but keeps the partition and its
                            // bound, so later inserts for that day still have a place to go.
                            string sql = string.Format(@"alter table ky_data truncate partition p{0};", pName);
                            sqlLine.Add(sql);
                            break;
                        }
                    }
                    dtM = dtM.AddDays(1);
                }
                // When no day in the range has a partition, nothing runs and the result is still
                // true.
                if (sqlLine.Count > 0)
                {
                    // All truncates go in one ExecuteSqlTran call, and any return above -1 is
                    // success.
                    if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > -1)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 从数据库中删除数据
        /// </summary>
        /// <param name="timeStart"></param>
        /// <param name="timeEnd"></param>
        /// <returns></returns>
        public static bool DeleteDataFromDBWithPartition(string timeStart, string timeEnd)
        {
            // Only reads the partition list and returns a flag; no rows or partitions are changed
            // here.
            bool dropPartition = false;
            DataTable dtPartition = GetAllPartition();
            // The first 10 characters, yyyy-MM-dd, lose their dashes and become the integer
            // yyyyMMdd, the same shape as a partition name, so integer order is day order. Text
            // shorter than 10 characters, or not numeric once the dashes are removed, throws, and
            // nothing here catches it.
            int dtStart = int.Parse(timeStart.Substring(0, 10).Replace("-", ""));
            int dtEnd = int.Parse(timeEnd.Substring(0, 10).Replace("-", ""));
            string strPStart = "";
            string strPEnd = "";
            bool notBigger = false;
            bool notSmaller = false;
            // Partitions come in ordinal order, which for range partitions is ascending date.
            // notBigger is set at the first partition dated on or after the start, and notSmaller
            // at the first one on or after the end. At those points strPStart and strPEnd take the
            // name of the following and of the preceding partition.
            for (int i = 0; i < dtPartition.Rows.Count; i++)
            {
                // A partition name that is not all digits makes int.Parse throw.
                int pValue = int.Parse(dtPartition.Rows[i][0].ToString());
                if ((pValue >= dtStart) && (strPStart == ""))
                {
                    notBigger = true;
                    if (i + 1 < dtPartition.Rows.Count)
                    {
                        strPStart = string.Format("p{0}", dtPartition.Rows[i + 1][0]);
                    }
                }

                if ((pValue >= dtEnd) && (strPEnd == ""))
                {
                    notSmaller = true;
                    if (i - 1 >= 0)
                    {
                        strPEnd = string.Format("p{0}", dtPartition.Rows[i - 1][0]);
                    }
                }
            }
            // The result is true only when no partition reaches the start date while at least one
            // reaches the end date.
            if ((notBigger == false) && (notSmaller != false))
            {
                dropPartition = true;
            }
            return dropPartition;
        }
        /// <summary>
        /// 删除数据库中表的所有内容
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool TruncateTable(string tableName)
        {
            // The two statements run separately, not in one transaction. If TRUNCATE throws, RESET
            // MASTER is skipped and false is returned. ExecuteSql's return values are not checked,
            // so reaching the end means true.
            try
            {
                // tableName is placed in the SQL as given, without EscapeSql or quotes, so it must
                // be a bare table name.
                string sql = "TRUNCATE " + tableName + ";";
                DBUtility.DbHelperMySQL.ExecuteSql(sql);
                sql = "RESET MASTER;";
                DBUtility.DbHelperMySQL.ExecuteSql(sql);
                return true;

            }
            catch (System.Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// 将批量数据插入数据库中
        /// </summary>
        /// <param name="signs">钞票结构体数组</param>
        /// <returns></returns>
        public static bool InsertSignDataToDb(SignTypeL2[] signs)
        {
            try
            {
                DateTime timeNow = System.DateTime.Now;
                // A null or empty array returns false before any SQL is built.
                if (signs == null)
                {
                    return false;
                }
                if (signs.Length == 0)
                {
                    return false;
                }
                List<string> sqlLine = new List<string>();
                List<MySqlParameter[]> listParas = new List<MySqlParameter[]>();
                // One multi-row INSERT carries the whole array. Fields map to columns in order:
                // Date to kDate, Sign, Version, Currency, Value to kValue, True to kClassify,
                // MachineType, MachineMac to kMachineNumber, UserNum to kOperationNumber, NodeCode
                // to kNodeNumber, BranchCode to kBranchNumber, ErrorCode to kWrongNumber,
                // ImageType, BusinessType, and the image blob to kImageSNo.
                string sql = "insert into ky_data(kDate,kSign,kVersion,kCurrency,kValue,kClassify,kMachineType,kMachineNumber,kOperationNumber,kNodeNumber,kBranchNumber,kWrongNumber,kImageType,kBusinessType,kImageSNo)";
                // Each row binds its own MediumBlob parameter, named by its index. Three signs
                // give ?imgbindata0, ?imgbindata1 and ?imgbindata2, all in the one array passed
                // with the statement.
                MySqlParameter[] paraArray = new MySqlParameter[signs.Length];
                for (int i = 0; i < signs.Length; i++)
                {
                    paraArray[i] = new MySqlParameter();
                    paraArray[i].MySqlDbType = MySqlDbType.MediumBlob;
                    paraArray[i].ParameterName = "?imgbindata" + i.ToString();
                    // A sign whose imageData is null throws here, and the catch below turns that
                    // into false for the whole batch.
                    paraArray[i].Size = signs[i].imageData.Length;
                    paraArray[i].Value = signs[i].imageData;
                    // The first row opens the list with values( and every later row appends ,( so
                    // the text reads values(...),(...),(...).
                    if (i == 0)
                    {
                        // Date is written with an explicit yyyy-MM-dd HH:mm:ss format and Value
                        // goes in unquoted as its own text. Every other field is escaped and
                        // quoted.
                        sql += @"values('" + signs[i].Date.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + EscapeSqlValue(signs[i].Sign) + "', '"
                            + EscapeSqlValue(signs[i].Version) + "', '" + EscapeSqlValue(signs[i].Currency) + "', " + signs[i].Value + ", '"
                               + EscapeSqlValue(signs[i].True) + "', '" + EscapeSqlValue(signs[i].MachineType) + "', '" +
                                EscapeSqlValue(signs[i].MachineMac) + "', '" + EscapeSqlValue(signs[i].UserNum) + "', '" + EscapeSqlValue(signs[i].NodeCode) + "', '" + EscapeSqlValue(signs[i].BranchCode)
                                + "','" + EscapeSqlValue(signs[i].ErrorCode) + "','" + EscapeSqlValue(signs[i].ImageType) + "','" + EscapeSqlValue(signs[i].BusinessType) + "', ?imgbindata" + i.ToString() + ")";
                    }
                    else
                    {
                        sql += @",('" + signs[i].Date.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + EscapeSqlValue(signs[i].Sign) + "', '"
                            + EscapeSqlValue(signs[i].Version) + "', '" + EscapeSqlValue(signs[i].Currency) + "', " + signs[i].Value + ", '"
                               + EscapeSqlValue(signs[i].True) + "', '" + EscapeSqlValue(signs[i].MachineType) + "', '" +
                                EscapeSqlValue(signs[i].MachineMac) + "', '" + EscapeSqlValue(signs[i].UserNum) + "', '" + EscapeSqlValue(signs[i].NodeCode) + "', '" + EscapeSqlValue(signs[i].BranchCode)
                                + "','" + EscapeSqlValue(signs[i].ErrorCode) + "','" + EscapeSqlValue(signs[i].ImageType) + "','" + EscapeSqlValue(signs[i].BusinessType) + "', ?imgbindata" + i.ToString() + ")";
                    }
                }
                // The single statement and its parameter array are added at the same index, which
                // is how ExecuteSqlTran pairs them.
                sqlLine.Add(sql);
                listParas.Add(paraArray);
                // Success here needs a return above 0, stricter than the delete methods, which
                // accept 0.
                if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine, listParas) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
            catch (System.Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the same rows and columns as InsertSignDataToDb, but as one INSERT per sign, all
        /// handed over in a single ExecuteSqlTran call. Each statement has its own one-element
        /// parameter array, so every statement can reuse the name ?imgbindata without clashing.
        /// </summary>
        public static bool InsertSignDataToDbOld(SignTypeL2[] signs)
        {
            try
            {
                DateTime timeNow = System.DateTime.Now;
                if (signs == null)
                {
                    return false;
                }
                if (signs.Length == 0)
                {
                    return false;
                }
                List<string> sqlLine = new List<string>();
                List<MySqlParameter[]> listParas = new List<MySqlParameter[]>();
                for (int i = 0; i < signs.Length; i++)
                {
                    MySqlParameter[] paraArray = new MySqlParameter[1];
                    paraArray[0] = new MySqlParameter("?imgbindata", MySqlDbType.MediumBlob);
                    paraArray[0].Size = signs[i].imageData.Length;
                    paraArray[0].Value = signs[i].imageData;
                    string sql = "insert into ky_data(kDate,kSign,kVersion,kCurrency,kValue,kClassify,kMachineType,kMachineNumber,kOperationNumber,kNodeNumber,kBranchNumber,kWrongNumber,kImageType,kBusinessType,kImageSNo)";
                    sql += @"values('" + signs[i].Date.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + EscapeSqlValue(signs[i].Sign) + "', '"
                        + EscapeSqlValue(signs[i].Version) + "', '" + EscapeSqlValue(signs[i].Currency) + "', " + signs[i].Value + ", '"
                           + EscapeSqlValue(signs[i].True) + "', '" + EscapeSqlValue(signs[i].MachineType) + "', '" +
                            EscapeSqlValue(signs[i].MachineMac) + "', '" + EscapeSqlValue(signs[i].UserNum) + "', '" + EscapeSqlValue(signs[i].NodeCode) + "', '" + EscapeSqlValue(signs[i].BranchCode)
                            + "','" + EscapeSqlValue(signs[i].ErrorCode) + "','" + EscapeSqlValue(signs[i].ImageType) + "','" + EscapeSqlValue(signs[i].BusinessType) + "', ?imgbindata);";
                    sqlLine.Add(sql);
                    // sqlLine and listParas grow together, keeping statement i matched with the
                    // parameters of sign i.
                    listParas.Add(paraArray);
                }
                // As in the batched version, only a return above 0 is success.
                if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine, listParas) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
            catch (System.Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// 将批量数据插入数据库中且不含图片
        /// </summary>
        /// <param name="signs">钞票结构体数组</param>
        /// <returns></returns>
        public static bool InsertSignDataToDbWithNoImg(SignTypeL2[] signs)
        {
            // Same null and empty checks and row layout as InsertSignDataToDb, but kImageType and
            // kImageSNo are left out of the column list. No parameters are needed, and those two
            // columns take whatever the table supplies.
            try
            {
                if (signs == null)
                {
                    return false;
                }
                if (signs.Length == 0)
                {
                    return false;
                }
                List<string> sqlLine = new List<string>();
                // Thirteen columns, matched one for one with the thirteen values written below.
                string sql = "insert into ky_data(kDate,kSign,kVersion,kCurrency,kValue,kClassify,kMachineType,kMachineNumber,kOperationNumber,kNodeNumber,kBranchNumber,kWrongNumber,kBusinessType)";
                for (int i = 0; i < signs.Length; i++)
                {
                    if (i == 0)
                    {
                        sql += @"values('" + signs[i].Date.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + EscapeSqlValue(signs[i].Sign) + "', '"
                            + EscapeSqlValue(signs[i].Version) + "', '" + EscapeSqlValue(signs[i].Currency) + "', " + signs[i].Value + ", '"
                               + EscapeSqlValue(signs[i].True) + "', '" + EscapeSqlValue(signs[i].MachineType) + "', '" +
                                EscapeSqlValue(signs[i].MachineMac) + "', '" + EscapeSqlValue(signs[i].UserNum) + "', '" + EscapeSqlValue(signs[i].NodeCode) + "', '" + EscapeSqlValue(signs[i].BranchCode)
                                + "','" + EscapeSqlValue(signs[i].ErrorCode) + "','" + EscapeSqlValue(signs[i].BusinessType) + "')";
                    }
                    else
                    {
                        sql += @",('" + signs[i].Date.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + EscapeSqlValue(signs[i].Sign) + "', '"
                            + EscapeSqlValue(signs[i].Version) + "', '" + EscapeSqlValue(signs[i].Currency) + "', " + signs[i].Value + ", '"
                               + EscapeSqlValue(signs[i].True) + "', '" + EscapeSqlValue(signs[i].MachineType) + "', '" +
                                EscapeSqlValue(signs[i].MachineMac) + "', '" + EscapeSqlValue(signs[i].UserNum) + "', '" + EscapeSqlValue(signs[i].NodeCode) + "', '" + EscapeSqlValue(signs[i].BranchCode)
                                + "','" + EscapeSqlValue(signs[i].ErrorCode) + "','" + EscapeSqlValue(signs[i].BusinessType) + "')";
                    }
                }
                sqlLine.Add(sql);
                // Sent without parameters, and a return above 0 is success.
                if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > 0)
                {
                    return true;
                }
                else
                    return false;

            }
            catch (System.Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// 查询数据库中符合条件的数目
        /// </summary>
        /// <param name="sign"></param>
        /// <param name="userNum"></param>
        /// <param name="machineNum"></param>
        /// <param name="timeFrom"></param>
        /// <param name="timeEnd"></param>
        /// <param name="branchNumber"></param>
        /// <param name="nodeNumber"></param>
        /// <returns></returns>
        public static int QuerySignCnt(string sign, string userNum, string machineNum, string timeFrom, string timeEnd, string branchNumber, string nodeNumber)
        {
            // Counts rows within the same inclusive date bounds as the listing queries. Each
            // filter is added only when its argument is not the empty string. Null is not equal to
            // "", so a null filter still adds its clause with empty text between the quotes.
            string sql = @"SELECT count(*) FROM ky_data where kDate >='" + EscapeSql(timeFrom) + "' and kDate<='" + EscapeSql(timeEnd) + "' ";
            if (sign != "")
            {
                // The serial is always a substring match here, whatever its length.
                sql = sql + " and kSign like '%" + EscapeSql(sign) + "%' ";
            }
            if (userNum != "")
            {
                sql = sql + "and kOperationNumber = '" + EscapeSql(userNum) + "' ";
            }
            if (machineNum != "")
            {
                sql = sql + "and kMachineNumber = '" + EscapeSql(machineNum) + "' ";
            }
            if (branchNumber != "")
            {
                sql = sql + "and kBranchNumber ='" + EscapeSql(branchNumber) + "' ";
            }
            if (nodeNumber != "")
            {
                sql = sql + "and kNodeNumber ='" + EscapeSql(nodeNumber) + "' ";
            }
            sql += ";";
            // GetSingle gives the first column of the first row, and a null result is reported as
            // a count of 0.
            object recordsNum = DBUtility.DbHelperMySQL.GetSingle(sql);
            int totalCount = 0;
            if (recordsNum != null)
            {
                totalCount = Convert.ToInt32(recordsNum);
            }
            return totalCount;
        }

        /// <summary>
        /// Prepares a value for the Sphinx query text: it trims the value and turns each ? and /
        /// into a backtick. Example: " ab/c? " becomes "ab`c`". A null word throws.
        /// </summary>
        public static string replaceString(string word)
        {
            word = word.Trim();
            word = word.Replace("?", "`");
            word = word.Replace("/", "`");
            return word;
        }
        /// <summary>
        /// 使用SPHINX搜索特定的钞票数据
        /// </summary>
        /// <param name="sign"></param>
        /// <param name="userNum"></param>
        /// <param name="machineNum"></param>
        /// <param name="timeFrom"></param>
        /// <param name="timeEnd"></param>
        /// <param name="branchNumber"></param>
        /// <param name="nodeNumber"></param>
        /// <returns></returns>
        public static DataTable QuerySignSphinx(string sign, string userNum, string machineNum, string timeFrom, string timeEnd, string branchNumber, string nodeNumber, int page, int numShowPerPage, out int TotalCount, out int MatchCount)
        {
            string query = "";
            // Builds a Sphinx extended query in which each @field limits the following words to
            // that field. Filters are tested after Trim, so a blank-only argument is left out, and
            // a null argument throws. The serial is wrapped in the * wildcard so it can match part
            // of a longer value. Example: sign AB1 and machine M7 give "@kSign *AB1*
            // @kMachineNumber M7 ".
            if (sign.Trim() != "")
            {
                query = query + "@kSign *" + replaceString(sign) + "* ";
            }
            if (machineNum.Trim() != "")
            {
                query = query + " @kMachineNumber " + replaceString(machineNum) + " ";
            }
            if (userNum.Trim() != "")
            {
                query = query + " @kOperationNumber " + replaceString(userNum) + " ";
            }
            if (branchNumber.Trim() != "")
            {
                query = query + " @kBranchNumber " + replaceString(branchNumber) + " ";
            }
            if (nodeNumber.Trim() != "")
            {
                query = query + " @kNodeNumber " + replaceString(nodeNumber) + " ";
            }
            // The date range and paging go to SphinxDataAdapter.shinxSearch unchanged. That call
            // fills TotalCount and MatchCount and returns the page.
            return SphinxDataAdapter.shinxSearch(query, timeFrom, timeEnd, out TotalCount, out MatchCount, numShowPerPage, page);
        }
        /// <summary>
        /// 按钞票信息查询数据
        /// </summary>
        /// <param name="sign"></param>
        /// <param name="userNum"></param>
        /// <param name="machineNum"></param>
        /// <param name="timeFrom"></param>
        /// <param name="timeEnd"></param>
        /// <param name="branchNumber"></param>
        /// <param name="nodeNumber"></param>
        /// <param name="page"></param>
        /// <param name="numShowPerPage"></param>
        /// <returns></returns>
        public static DataTable QuerySign(string sign, string userNum, string machineNum, string timeFrom, string timeEnd, string branchNumber, string nodeNumber, int page, int numShowPerPage)
        {

            // Pages in two steps. This inner query orders the matching rows by kId and takes the
            // single kId at offset (page - 1) * numShowPerPage. The outer query then reads up to
            // numShowPerPage matching rows from that kId upward. Example: page 3 with 20 per page
            // skips 40 rows, so the 41st matching kId starts the page. page counts from 1.
            string sql = @"SELECT kId FROM ky_data where kDate >='" + EscapeSql(timeFrom) + "' and kDate<='" + EscapeSql(timeEnd) + "' ";
            if (sign != "")
            {
                // Matched as the outer query matches it, so the offset counts the rows shown.
                sql = sql + (sign.Length == 10 || sign.Length == 12 ? "and kSign = '" + EscapeSql(sign) + "' " : "and kSign like '%" + EscapeSql(sign) + "%' ");
            }
            if (userNum != "")
            {
                sql = sql + "and kOperationNumber = '" + EscapeSql(userNum) + "' ";
            }
            if (machineNum != "")
            {
                sql = sql + "and kMachineNumber = '" + EscapeSql(machineNum) + "' ";
            }
            if (branchNumber != "")
            {
                sql = sql + "and kBranchNumber ='" + EscapeSql(branchNumber) + "' ";
            }
            if (nodeNumber != "")
            {
                sql = sql + "and kNodeNumber ='" + EscapeSql(nodeNumber) + "' ";
            }
            // Ordering by kId here is what lets the outer kId >= test pick up exactly where the
            // skipped rows end.
            sql += " order by kId ";
            sql = sql + @"limit " + ((page - 1) * numShowPerPage).ToString(System.Globalization.CultureInfo.InvariantCulture) + ", 1";
            // The outer query repeats every filter, because rows after the anchor kId that do not
            // match must still be left out. When the page lies past the last match, the subquery
            // yields no row, kId >= NULL is never true, and the result is empty.
            string sql2 = @"SELECT kId,kDate,kMachineType,kCurrency,kVersion,kValue,kClassify,kSign,kImageSNo,kOperationNumber,kNodeNumber,kBranchNumber,kMachineNumber,kWrongNumber,kBusinessType,kImageType FROM ky_data where kId >= (" + sql + ") and kDate >='" + EscapeSql(timeFrom) + "' and kDate<='" + EscapeSql(timeEnd) + "' ";
            if (sign != "")
            {
                // A serial of 10 or 12 characters is matched exactly, in both queries. Other
                // lengths use LIKE in both.
                if (sign.Length == 10 || (sign.Length == 12))
                {
                    sql2 = sql2 + "and kSign = '" + EscapeSql(sign) + "' ";
                }
                else
                {
                    sql2 = sql2 + "and kSign like '%" + EscapeSql(sign) + "%' ";
                }

            }
            if (userNum != "")
            {
                sql2 = sql2 + "and kOperationNumber = '" + EscapeSql(userNum) + "' ";
            }
            if (machineNum != "")
            {
                sql2 = sql2 + "and kMachineNumber = '" + EscapeSql(machineNum) + "' ";
            }
            if (branchNumber != "")
            {
                sql2 = sql2 + "and kBranchNumber ='" + EscapeSql(branchNumber) + "' ";
            }
            if (nodeNumber != "")
            {
                sql2 = sql2 + "and kNodeNumber ='" + EscapeSql(nodeNumber) + "' ";
            }
            // The outer query takes at most one page of rows, again in kId order.
            sql2 += "order by kId limit " + numShowPerPage + ";";
            // Tables[0] is the only result set the query produces.
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql2).Tables[0];

            return dt;
        }
        /// <summary>
        /// 按日期查询出某段时间内所有机器的清分数据
        /// </summary>
        /// <param name="strDateFrom"></param>
        /// <param name="strDateTo"></param>
        /// <param name="DateDescending"></param>
        /// <returns></returns>
        public static System.Data.DataTable QuerySignByMachineAndDate(string strDateFrom, string strDateTo, bool DateDescending = false)
        {
            // Both bounds are inclusive. Rows are grouped by machine, and DateDescending reverses
            // only the date order inside each machine, while machines stay in ascending order.
            string sql = @"SELECT * FROM ky_data where kDate >='" + EscapeSql(strDateFrom) + "' and kDate<='" + EscapeSql(strDateTo) + "' ";
            if (!DateDescending)
            {
                sql += " order by kMachineNumber,kDate ";
            }
            else
            {
                sql += " order by kMachineNumber,kDate DESC ";
            }

            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// Export rows for an inclusive date range. The node is taken from the machine's record and
        /// the branch from that node's kBranchName, not from the row's own kNodeNumber or
        /// kBranchNumber. The LEFT JOINs keep rows whose machine, node or branch is not found, with
        /// NULL codes. Output is ordered by branch code, node code and machine number, all
        /// descending.
        /// </summary>
        public static System.Data.DataTable QueryDataToExportGZH(string strDateFrom, string strDateTo)
        {
            string sql = @"SELECT d.kDate,d.kSign,d.kVersion ,d.kCurrency,d.kValue,d.kClassify,d.kWrongNumber,d.kBusinessType,d.kMachineType,d.kMachineNumber,d.kImageSNo,d.kImageType,m.kNodeNumber,n.kNodeCode,b.kBranchCode FROM ky_data as d LEFT JOIN ky_machine as m on d.kMachineNumber=m.kMachineNumber LEFT JOIN ky_node as n on m.kNodeNumber=n.kNodeNumber LEFT JOIN ky_branch as b on n.kBranchName=b.kBranchName  where d.kDate >='" + EscapeSql(strDateFrom) + "' and d.kDate<='" + EscapeSql(strDateTo) + "' ";
            sql += "ORDER BY b.kBranchCode DESC, n.kNodeCode DESC,d.kMachineNumber DESC;";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        ///根据日期和网点查询导出钞票数据文件的数据 
        /// </summary>
        /// <param name="strDateFrom"></param>
        /// <param name="strDateTo"></param>
        /// <returns></returns>
        public static DataTable QueryKyDataByDate2WriteGH(string strDateFrom, string strDateTo)
        {
            // Unlike QueryDataToExportGZH, the node code here comes through the row's own
            // kNodeNumber. Both bounds are inclusive, and rows are ordered by node code, then
            // newest first.
            string sql = "select d.kMachineNumber,d.kDate,d.kSign,d.kCurrency,d.kValue,d.kVersion,d.kClassify,n.kNodeCode";
            sql += " from ky_data d left join ky_node n on d.kNodeNumber = n.kNodeNumber ";
            sql += " where d.kDate >= '" + EscapeSql(strDateFrom) + "' and d.kDate <= '" + EscapeSql(strDateTo) + "'";
            sql += " order by n.kNodeCode, d.kDate DESC";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }

        /// <summary>
        /// 创建新分区
        /// </summary>
        /// <returns></returns>
        public static int Partition()
        {
            // log_bin_trust_function_creators is a global server setting that lets routines be
            // created while binary logging is on. It is set before the stored procedure
            // Ky_Partition is called, and changing a global variable needs a privileged account.
            string sql = @"set global log_bin_trust_function_creators=TRUE;";
            DBUtility.DbHelperMySQL.ExecuteSql(sql);
            sql = @"CALL Ky_Partition();";
            // The count that ExecuteSql returns for the CALL is passed back as is.
            int rows = DBUtility.DbHelperMySQL.ExecuteSql(sql);

            return rows;
        }

        /// <summary>
        /// 统计数据结果
        /// </summary>
        /// <param name="dateTimeStart"></param>
        /// <param name="dateTimeEnd"></param>
        /// <param name="value"></param>
        /// <param name="statisticalModel"></param>
        /// <returns></returns>
        public static DataTable Statistics(string dateTimeStart, string dateTimeEnd, bool value, int statisticalModel)
        {
            // statisticalModel picks how deep the grouping goes: 0 by currency, 1 adds branch, 2
            // adds node, 3 adds machine. value true adds kValue to the grouping, giving one row
            // per face value. fCount counts rows and fSum adds their kValue. Example: in one
            // currency, two rows of 100 and one of 50 give (100, 2, 200) and (50, 1, 50) when
            // value is true, and (3, 250) when it is false. Any other model leaves str_sql empty,
            // and that empty text is what reaches Query.
            string str_sql = "";
            // Both bounds are escaped once here so every case can splice them in directly. Unlike
            // the listing queries, these bounds are exclusive (> and <).
            dateTimeStart = EscapeSql(dateTimeStart);
            dateTimeEnd = EscapeSql(dateTimeEnd);

            switch (statisticalModel)
            {
                case 0:
                    if (value)
                    {
                        str_sql = "select kCurrency,kValue,COUNT(*) AS fCount,SUM(kValue) AS fSum FROM ky_data where kDate >'" + dateTimeStart + "' and kDate<'" + dateTimeEnd + "' GROUP BY kCurrency,kValue ORDER BY kCurrency, kValue;";
                    }
                    else
                    {
                        str_sql = "select kCurrency,COUNT(*) AS fCount,SUM(kValue) AS fSum FROM ky_data where kDate >'" + dateTimeStart + "' and kDate<'" + dateTimeEnd + "' GROUP BY kCurrency ORDER BY kCurrency;";
                    }
                    break;
                case 1:
                    if (value)
                    {
                        // Branch names come through the row's own kBranchNumber.
                        str_sql = "select d.kCurrency,b.kBranchName,d.kBranchNumber,d.kValue,COUNT(d.kValue) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_Branch b on d.kBranchNumber=b.kBranchNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kValue ORDER BY d.kCurrency,d.kBranchNumber, d.kValue;";
                    }
                    else
                    {
                        str_sql = "select d.kCurrency,b.kBranchName,d.kBranchNumber,COUNT(d.kBranchNumber) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_Branch b on d.kBranchNumber=b.kBranchNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber;";
                    }
                    break;
                case 2:
                    if (value)
                    {
                        str_sql = "select d.kCurrency,b.kBranchName,d.kBranchNumber,n.kNodeName,d.kNodeNumber,d.kValue,COUNT(d.kValue) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_branch b on d.kBranchNumber=b.kBranchNumber left join ky_node n on d.kNodeNumber=n.kNodeNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kValue ORDER BY d.kCurrency,d.kBranchNumber,d.kNodeNumber, d.kValue;";
                    }
                    else
                    {
                        str_sql = "select d.kCurrency,b.kBranchName,d.kBranchNumber,n.kNodeName,d.kNodeNumber,COUNT(d.kBranchNumber) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_branch b on d.kBranchNumber=b.kBranchNumber left join ky_node n on d.kNodeNumber=n.kNodeNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kNodeNumber ORDER BY d.kCurrency,d.kBranchNumber,d.kNodeNumber;";
                    }
                    break;
                case 3:
                    if (value)
                    {
                        str_sql = "select d.kCurrency,b.kBranchName,d.kBranchNumber,n.kNodeName,d.kNodeNumber,d.kMachineNumber,d.kValue,COUNT(d.kValue) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_branch b on d.kBranchNumber=b.kBranchNumber left join ky_node n on d.kNodeNumber=n.kNodeNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kMachineNumber,d.kValue ORDER BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kMachineNumber, d.kValue;";
                    }
                    else
                    {
                        str_sql = "select d.kCurrency,b.kBranchName,d.kBranchNumber,n.kNodeName,d.kNodeNumber,d.kMachineNumber,COUNT(d.kBranchNumber) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_branch b on d.kBranchNumber=b.kBranchNumber left join ky_node n on d.kNodeNumber=n.kNodeNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kMachineNumber ORDER BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kMachineNumber;";
                    }
                    break;
                default:
                    break;
            }
            return DBUtility.DbHelperMySQL.Query(str_sql).Tables[0];
        }
        /// <summary>
        /// Uses the same models, value switch and exclusive date bounds as Statistics. In model 1
        /// the branch is found through the row's node and that node's kBranchName, while the
        /// grouping still uses the row's kBranchNumber. Models 0, 2 and 3 match Statistics except
        /// for column order.
        /// </summary>
        public static DataTable StatisticsFSN(string dateTimeStart, string dateTimeEnd, bool value, int statisticalModel)
        {
            string str_sql = "";
            dateTimeStart = EscapeSql(dateTimeStart);
            dateTimeEnd = EscapeSql(dateTimeEnd);

            switch (statisticalModel)
            {
                case 0:
                    if (value)
                    {
                        str_sql = "select kCurrency,kValue,COUNT(*) AS fCount,SUM(kValue) AS fSum FROM ky_data where kDate >'" + dateTimeStart + "' and kDate<'" + dateTimeEnd + "' GROUP BY kCurrency,kValue ORDER BY kCurrency, kValue;";
                    }
                    else
                    {
                        str_sql = "select kCurrency,COUNT(*) AS fCount,SUM(kValue) AS fSum FROM ky_data where kDate >'" + dateTimeStart + "' and kDate<'" + dateTimeEnd + "' GROUP BY kCurrency ORDER BY kCurrency;";
                    }
                    break;
                case 1:
                    if (value)
                    {
                        str_sql = "select d.kCurrency,d.kMachineNumber,b.kBranchNumber,b.kBranchName,d.kValue,COUNT(d.kValue) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_Node n on d.kNodeNumber=n.kNodeNumber left join ky_Branch b on b.kBranchName=n.kBranchName where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kValue ORDER BY d.kCurrency,d.kBranchNumber, d.kValue;";
                    }
                    else
                    {
                        str_sql = "select d.kCurrency,b.kBranchNumber,b.kBranchName,COUNT(d.kValue) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_Node n on d.kNodeNumber=n.kNodeNumber left join ky_Branch b on b.kBranchName=n.kBranchName where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber ORDER BY d.kCurrency,d.kBranchNumber;";
                    }
                    break;
                case 2:
                    if (value)
                    {
                        str_sql = "select d.kCurrency,d.kBranchNumber,b.kBranchName,d.kNodeNumber,n.kNodeName,d.kValue,COUNT(d.kValue) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_branch b on d.kBranchNumber=b.kBranchNumber left join ky_node n on d.kNodeNumber=n.kNodeNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kValue ORDER BY d.kCurrency,d.kBranchNumber,d.kNodeNumber, d.kValue;";
                    }
                    else
                    {
                        str_sql = "select d.kCurrency,d.kBranchNumber,b.kBranchName,d.kNodeNumber,n.kNodeName,COUNT(d.kValue) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_branch b on d.kBranchNumber=b.kBranchNumber left join ky_node n on d.kNodeNumber=n.kNodeNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kNodeNumber ORDER BY d.kCurrency,d.kBranchNumber,d.kNodeNumber;";
                    }
                    break;
                case 3:
                    if (value)
                    {
                        str_sql = "select d.kCurrency,d.kBranchNumber,b.kBranchName,d.kNodeNumber,n.kNodeName,d.kMachineNumber,d.kValue,COUNT(d.kValue) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_branch b on d.kBranchNumber=b.kBranchNumber left join ky_node n on d.kNodeNumber=n.kNodeNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kMachineNumber,d.kValue ORDER BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kMachineNumber, d.kValue;";
                    }
                    else
                    {
                        str_sql = "select d.kCurrency,d.kBranchNumber,b.kBranchName,d.kNodeNumber,n.kNodeName,d.kMachineNumber,COUNT(d.kValue) AS fCount,SUM(d.kValue) AS fSum FROM ky_data d left join ky_branch b on d.kBranchNumber=b.kBranchNumber left join ky_node n on d.kNodeNumber=n.kNodeNumber where d.kDate >'" + dateTimeStart + "' and d.kDate<'" + dateTimeEnd + "' GROUP BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kMachineNumber ORDER BY d.kCurrency,d.kBranchNumber,d.kNodeNumber,d.kMachineNumber;";
                    }
                    break;
                default:
                    break;
            }
            return DBUtility.DbHelperMySQL.Query(str_sql).Tables[0];
        }
        /// <summary>
        /// 连接数据库测试
        /// </summary>
        /// <returns></returns>
        public static bool ConnecttingTest()
        {
            // Counts ky_user rows. True needs both a working query and at least one user, so an
            // empty user table reports false. Exceptions from GetSingle are not caught here.
            string sql = "select count(*) from ky_user;";
            object recordsNum = DBUtility.DbHelperMySQL.GetSingle(sql);
            if ((recordsNum != null) && (Convert.ToInt32(recordsNum) > 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 取得所有操作员
        /// </summary>
        /// <returns></returns>
        public static DataSet GetAllUser(string privilege)
        {
            // The exact privilege text 系统管理员 (system administrator) sees every user. Any other
            // privilege gets the users holding that privilege plus all users whose privilege is
            // 普通用户 (ordinary user). UNION ALL keeps duplicates, so passing 普通用户 itself lists each
            // ordinary user twice.
            string sql = "";
            if (privilege == "系统管理员")
            {
                sql = "";
                sql = "select * from ky_user;";
                return DBUtility.DbHelperMySQL.Query(sql);
            }
            else
            {
                sql = "";
                sql = "select * from ky_user where kPrivilege='" + EscapeSql(privilege) + "' union all select * from ky_user where kPrivilege='普通用户' ;";
                return DBUtility.DbHelperMySQL.Query(sql);
            }
        }
        /// <summary>
        /// 取得所有可以用于登录清分程序的用户（必须是普通用户且启用）
        /// </summary>
        /// <returns></returns>
        public static DataTable GetUser()
        {
            // Returns ordinary users whose kStatus is 启用 (enabled), with only the number and
            // password columns.
            string sql = "select kUserNumber,kPassWord from ky_user where kPrivilege ='普通用户' and kStatus ='启用'";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// 取得所有可以用于查询的用户
        /// </summary>
        /// <returns></returns>
        public static DataTable GetQueryUser()
        {
            // Returns ordinary users whatever their status, unlike GetUser, which also requires
            // 启用.
            string sql = "select kUserNumber,kPassWord from ky_user where kPrivilege ='普通用户';";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }

        /// <summary>
        /// 判断操作员编号是否已经存在
        /// </summary>
        /// <param name="userNumber"></param>
        /// <returns></returns>
        public static DataTable ExistUserNumber(string userNumber)
        {
            // Any number of matching rows is returned, and callers test Rows.Count.
            string sql = "select * from ky_user where kUserNumber ='" + EscapeSql(userNumber) + "';";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// 查询操作员 dataTable
        /// </summary>
        /// <param name="UserNumber"></param>
        /// <returns></returns>
        public static DataTable GetUser(string UserNumber)
        {
            // Matches any privilege but only enabled users, so an unknown or disabled number gives
            // an empty table.
            string sql = "select kId,kUserNumber,kPassWord,kPrivilege,kUserName from ky_user where kUserNumber = '" + EscapeSql(UserNumber) + "' and kStatus = '启用';";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// 取得所有机器
        /// </summary>
        /// <returns></returns>
        public static DataSet GetAllMachine()
        {
            string sql = "";
            sql = "select * from ky_machine;";
            return DBUtility.DbHelperMySQL.Query(sql);
        }
        /// <summary>
        /// 取得所有机器
        /// </summary>
        /// <returns></returns>
        public static DataSet GetQueryMachine()
        {
            string sql = "";
            // Leaves out machines whose type is 网点服务器 (outlet server).
            sql = "select * from ky_machine where kMachineType !='网点服务器';";
            return DBUtility.DbHelperMySQL.Query(sql);
        }
        /// <summary>
        /// 取得所有机器
        /// </summary>
        /// <returns></returns>
        public static DataSet GetWorkMachine()
        {
            string sql = "";
            // Enabled machines with their node name. The LEFT JOIN keeps a machine whose node is
            // not found, with kNodeName NULL.
            sql = "select m.kId,m.kMachineType,m.kMachineNumber,m.kIpAddress,m.kStatus,m.kNodeNumber,n.kNodeName from ky_machine m LEFT JOIN ky_node n on m.kNodeNumber=n.kNodeNumber WHERE m.kStatus='启用';";
            return DBUtility.DbHelperMySQL.Query(sql);
        }
        /// <summary>
        /// 取得所有已启用的机器的机器编号及服务器IP
        /// </summary>
        /// <returns></returns>
        public static DataTable GetMachineNumIp()
        {
            // Applies the same type exclusion as GetQueryMachine, limited to enabled machines.
            string sql = "select kMachineNumber,kIpAddress,kNodeNumber from ky_machine where kStatus='启用' and kMachineType!='网点服务器';";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }

        /// <summary>
        /// 判断当前IP是否已被使用
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public static DataTable ExistIpAddress(string ipAddress)
        {
            // The IP is compared as exact text, and callers test Rows.Count.
            string sql = @"select * from ky_machine where kIpAddress='" + EscapeSql(ipAddress) + "';";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// 判断机器号码是否已经存在
        /// </summary>
        /// <param name="machineNum"></param>
        /// <returns></returns>
        public static int ExistMachineNumber(string machineNum)
        {
            // GetSingle returns the first column of the first matching row, not a count. That
            // value is unboxed to int, which needs it to be a boxed Int32, and no match gives 0.
            string sql = @"select * from ky_machine where kMachineNumber ='" + EscapeSql(machineNum) + "';";
            object recordsNum = DBUtility.DbHelperMySQL.GetSingle(sql);
            if (recordsNum != null)
            {
                return (int)recordsNum;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// 根据育碧数据库中原有的机器数据，找出这些机器，供数据迁移时使用
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllMachineFormKydata()
        {
            // Returns the distinct machine numbers that appear in the records, whether or not
            // ky_machine lists them.
            string sql = "select distinct kMachineNumber from ky_data;";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// 按网点ID查找机器
        /// </summary>
        /// <param name="nodeNumber"></param>
        /// <returns></returns>
        public static DataTable GetMachineWithNodeNumber(string nodeNumber)
        {
            string sql = "select * from ky_machine where kNodeNumber='" + EscapeSql(nodeNumber) + "';";
            DataTable dtMachine = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            return dtMachine;
        }

        /// <summary>
        /// 查询机器的网点编号
        /// </summary>
        /// <param name="machine"></param>
        /// <returns></returns>
        public static string GetNodeNumberWithMachine(string machine)
        {
            // Returns the first matching machine's kNodeNumber, or the empty string when none
            // matches.
            string sql = "select * from ky_machine where kMachineNumber='" + EscapeSql(machine) + "';";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            if (dt.Rows.Count > 0)
                return dt.Rows[0]["kNodeNumber"].ToString();
            return "";
        }
        /*************************与支行相关************/
        /// <summary>
        /// 读取支行基本信息 SELECT
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllBranch()
        {
            string sql = "";
            sql = "select *  from ky_branch;";
            DataTable dt=DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// 判断支行编号是否已经存在
        /// </summary>
        /// <param name="branchNumber"></param>
        /// <returns></returns>
        public static DataTable ExistBranchNumber(string branchNumber)
        {
            // Callers test Rows.Count.
            string sql = "select * from ky_branch where kBranchNumber='" + EscapeSql(branchNumber) + "';";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// 依次寻找相关的支行编号和网点编号
        /// </summary>
        /// <param name="BranchName"></param>
        /// <returns></returns>
        public static string GetBranchNumber(string BranchName)
        {
            // Returns null, not "", when no branch has that name; with several matches, the first
            // row wins.
            string sql = "select kBranchNumber from ky_branch where kBranchName ='" + EscapeSql(BranchName) + "';";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
                return null;
        }
        /// <summary>
        /// Returns only the branch number, column 1, found through the node's kBranchName. A node
        /// number with no row makes Rows[0] throw. A node whose branch name matches no branch
        /// yields DBNull, whose ToString is the empty string.
        /// </summary>
        public static string GetBranchAndNodeNumber(string NodeNumber)
        {
            string sql = "select n.kNodeNumber,b.kBranchNumber from ky_node n left join ky_branch b on n.kBranchName=b.kBranchName where n.kNodeNumber ='" + EscapeSql(NodeNumber) + "';";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];

            return dt.Rows[0][1].ToString();
        }
        /*************************单元(网点)相关************/
        /// <summary>
        /// 获取所有网点
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllNode()
        {
            string sql = "";
            sql = "select *  from ky_node;";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// 读取已启用的网点
        /// </summary>
        /// <returns></returns>
        public static DataTable GetWorkNode()
        {
            string sql = "";
            // Returns only nodes whose kStatus is 启用.
            sql = "select * from ky_node where kStatus='启用'";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// 判断网点编号是否已经存在
        /// </summary>
        /// <param name="nodeNumber"></param>
        /// <returns></returns>
        public static DataTable ExistNodeNumber(string nodeNumber)
        {
            string sql = "select * from ky_node where kNodeNumber='" + EscapeSql(nodeNumber) + "';";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// Checks the kNodeCode column instead of kNodeNumber, and callers test Rows.Count.
        /// </summary>
        public static DataTable ExistNodeCode(string nodeCode)
        {
            string sql = "select * from ky_node where kNodeCode='" + EscapeSql(nodeCode) + "';";
            return DBUtility.DbHelperMySQL.Query(sql).Tables[0];
        }
        /// <summary>
        /// 获得网点名字
        /// </summary>
        /// <param name="NodeNumber"></param>
        /// <returns></returns>
        public static string GetNodeName(string NodeNumber)
        {
            // Returns the empty string when the node is not found.
            string sql = "select kNodeName from ky_node where kNodeNumber ='" + EscapeSql(NodeNumber) + "';";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
                return "";
        }
        /// <summary>
        /// 由网点获取所属支行编号
        /// </summary>
        /// <param name="NodeNumber"></param>
        /// <returns></returns>
        public static string GetBranchNumberWithNodeNumber(string NodeNumber)
        {
            try
            {
                // The WHERE on n.kNodeNumber keeps only branches that joined to that node, so this
                // acts as an inner join. When nothing matches, Rows[0] throws and the catch
                // returns the empty string.
                string sql = "select b.kBranchNumber from ky_branch b left join ky_node n on n.kBranchName=b.kBranchName  where n.kNodeNumber ='" + EscapeSql(NodeNumber) + "';";
                DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
                return dt.Rows[0][0].ToString();
            }
            catch (Exception e)
            {
                return "";
            }
        }
        /// <summary>
        /// 通过支行名称，获得其下属网点
        /// </summary>
        /// <param name="branchName"></param>
        /// <returns></returns>
        public static DataTable GetNodeWithBranchName(string branchName)
        {
            // Nodes are tied to branches by name, not by number.
            string sql = "select * from ky_node where kBranchName='" + EscapeSql(branchName) + "';";
            DataTable dtNodeName = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            return dtNodeName;
        }
        /// <summary>
        /// 检查数据库引擎服务是否启动，如处于停止状态则启动
        /// </summary>
        public static void StartKYMySQL55()
        {
            // Targets the service named KYMySQL55 on the local host. Status is read once, and any
            // state other than Running leads to Start, followed by a fixed 10-second sleep rather
            // than a wait for Running. If the service does not exist, reading Status throws, so
            // ExistKYMySQL55 can check for it first.
            ServiceController MysqlSC = new ServiceController();//服务管理类
            MysqlSC.MachineName = Dns.GetHostName();
            MysqlSC.ServiceName = "KYMySQL55";

            if (MysqlSC.Status != ServiceControllerStatus.Running)
            {
                MysqlSC.Start();
                Thread.Sleep(10000);
            }
        }
        /// <summary>
        /// MySQL服务运行状态
        /// </summary>
        /// <returns></returns>
        public static bool KYMySQL55Status()
        {
            // Uses the same service lookup. Any state other than Running, including a pending
            // start, reports false.
            ServiceController MysqlSC = new ServiceController();//服务管理类
            MysqlSC.MachineName = Dns.GetHostName();
            MysqlSC.ServiceName = "KYMySQL55";
            if (MysqlSC.Status == ServiceControllerStatus.Running)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// MySQL服务是否存在
        /// </summary>
        /// <returns></returns>
        public static bool ExistKYMySQL55()
        {

            // Enumerates every service on the machine and compares names exactly, case included.
            ServiceController[] serviceNames = ServiceController.GetServices();
            foreach (ServiceController serviceName in serviceNames)
            {
                if (serviceName.ServiceName == "KYMySQL55")
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 获取数据表的最后一个分区
        /// </summary>
        /// <returns></returns>
        public static string GetPartition()
        {
            // Runs the same query as GetLastPartition, with an extra null check. REPLACE strips
            // every p in the name, leaving the yyyyMMdd digits of the last partition by position.
            // The schema name dorrelia is fixed in the query.
            string sql = @"select REPLACE(partition_name,'p','') from INFORMATION_SCHEMA.PARTITIONS where TABLE_SCHEMA='dorrelia' and table_name='ky_data' order by partition_ordinal_position DESC limit 1;";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return null;
        }
        /// <summary>
        /// SPHINX数据搜索服务是否存在
        /// </summary>
        /// <returns></returns>
        public static bool ExistSphinxSearch()
        {

            // Unlike ExistKYMySQL55, the service must also be Running to count.
            ServiceController[] serviceNames = ServiceController.GetServices();
            foreach (ServiceController serviceName in serviceNames)
            {
                if (serviceName.ServiceName == "SphinxSearch" && serviceName.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// SPHINX搜索程序路径
        /// </summary>
        /// <returns></returns>
        public static string GetSphinxDir()
        {
            string sphinxDir = "";
            // Reads the SphinxSearch service's ImagePath under ControlSet001 and keeps the text
            // before \bin\searchd.exe followed by a space, which is the folder above bin. Example:
            // X:\sphinx\bin\searchd.exe --config ... gives X:\sphinx. If the key, the value or
            // that marker is absent, IndexOf gives -1 and Substring throws, and nothing here
            // catches it.
            RegistryKey tempReg = Registry.LocalMachine.OpenSubKey("SYSTEM\\ControlSet001\\Services\\SphinxSearch");
            if (tempReg != null)
            {
                object strImagePath = tempReg.GetValue("ImagePath");
                if (strImagePath != null)
                {
                    sphinxDir = strImagePath.ToString();
                }
            }
            int pathEnd = sphinxDir.IndexOf(@"\bin\searchd.exe ");
            sphinxDir = sphinxDir.Substring(0, pathEnd);
            return sphinxDir;
        }
        /// <summary>
        /// 添加分区
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static bool AddPartition(DateTime dateTime)
        {
            // The partition is named p plus yyyyMMdd and holds rows dated before that day. MySQL
            // accepts a new range partition only if its bound is above every existing one, so
            // dates must be added in increasing order past the last partition.
            string pPartition = string.Format("p{0}", dateTime.ToString("yyyyMMdd"));
            string sql = string.Format("ALTER TABLE ky_data ADD PARTITION (PARTITION {0} VALUES LESS THAN (TO_DAYS ('{1}')))", pPartition, dateTime.ToString("yyyy-MM-dd"));
            List<string> sqlLine = new List<string>();
            sqlLine.Add(sql);
            // Any return above -1 counts as success.
            if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > -1)
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// 删除分区
        /// </summary>
        /// <param name="pName"></param>
        /// <returns></returns>
        public static bool DeletePartition(string pName)
        {
            // pName goes in as given and must include the p prefix, which GetAllPartition strips.
            // Dropping a partition also deletes every row in it.
            string sql = string.Format("ALTER TABLE ky_data DROP PARTITION {0}", pName);
            List<string> sqlLine = new List<string>();
            sqlLine.Add(sql);
            if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > -1)
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// 获取数据表的最后一个分区
        /// </summary>
        /// <returns></returns>
        public static string GetLastPartition()
        {
            // Returns null when the query returns no row.
            string sql = @"select REPLACE(partition_name,'p','') from INFORMATION_SCHEMA.PARTITIONS where TABLE_SCHEMA='dorrelia' and table_name='ky_data' order by partition_ordinal_position DESC limit 1;";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
                return null;
        }
        /// <summary>
        /// 获取数据表的第一个分区
        /// </summary>
        /// <returns></returns>
        public static string GetFirstPartition()
        {
            // Works like GetLastPartition but in ascending position, so it returns the oldest
            // partition.
            string sql = @"select REPLACE(partition_name,'p','') from INFORMATION_SCHEMA.PARTITIONS where TABLE_SCHEMA='dorrelia' and table_name='ky_data' order by partition_ordinal_position limit 1;";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
                return null;
        }
        /// <summary>
        /// 获取数据表的所有分区
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllPartition()
        {
            // Returns one row per partition, oldest first, each value being the yyyyMMdd digits
            // with the p removed. DeleteDataFromDbByDay, DeleteDataFromDBWithPartition and
            // PartitionAll all read this table.
            string sql = @"select REPLACE(partition_name,'p','') from INFORMATION_SCHEMA.PARTITIONS where TABLE_SCHEMA='dorrelia' and table_name='ky_data' order by partition_ordinal_position;";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// 创建分区
        /// </summary>
        /// <param name="saveDays"></param>
        /// <returns></returns>
        public static bool PartitionAll(int saveDays = 120)
        {
            // Keeps daily partitions from saveDays ago through a few days ahead, then drops older
            // ones, all in one ExecuteSqlTran call. The last partition's digits are joined with
            // the current time of day, so pTime and timeNow differ by a whole number of days. If
            // GetLastPartition returns null, only the time digits remain and ParseExact throws,
            // and nothing here catches it.
            List<string> sqlLine = new List<string>();
            DateTime timeNow = System.DateTime.Now;
            string strSeconds = timeNow.ToString("HHmmssfffffff");
            //分区字符串拼接秒字符串
            string iStr = string.Format("{0}{1}", GetLastPartition(), strSeconds);
            
            // Example: if the last partition is dated three days before today, days is exactly 3.
            DateTime pTime = DateTime.ParseExact(iStr, "yyyyMMddHHmmssfffffff", System.Globalization.DateTimeFormatInfo.CurrentInfo);

            int pntDate = int.Parse(timeNow.ToString("yyyyMMdd"));
            int pnt = int.Parse(GetLastPartition());

            double days = (double)(timeNow - pTime).TotalDays;
            // When the last partition is at least saveDays old, partitions are rebuilt from
            // saveDays ago, saveDays + 5 of them. With 120 they run from today - 120 to today + 4.
            if (days >= saveDays)
            {
                DateTime tempDate = timeNow.AddDays(-saveDays);
                for (int i = 0; i < saveDays + 5; i++)
                {
                    DateTime dtAdd = tempDate.AddDays(i);
                    string pPartition = string.Format("p{0}", dtAdd.ToString("yyyyMMdd"));
                    //添加分区
                    string sql = string.Format(@"ALTER TABLE ky_data ADD PARTITION (PARTITION {0} VALUES LESS THAN (TO_DAYS ('{1}')));", pPartition, dtAdd.ToString("yyyy-MM-dd"));
                    sqlLine.Add(sql);
                }
            }
            else if (days < saveDays && days >= 0)
            {
                // When the last partition is between 0 and saveDays days old, days + 5 partitions
                // follow it. Example: a last partition dated today - 3 gives 8 new ones, today - 2
                // through today + 5. With days = 0 the five new ones are today + 1 to today + 5.
                DateTime tempDate = pTime.AddDays(1);//起始日期
                for (int i = 0; i < days + 5; i++)
                {
                    DateTime dtAdd = tempDate.AddDays(i);
                    string pPartition = string.Format("p{0}", dtAdd.ToString("yyyyMMdd"));
                    //添加分区
                    string sql = string.Format(@"ALTER TABLE ky_data ADD PARTITION (PARTITION {0} VALUES LESS THAN (TO_DAYS ('{1}')));", pPartition, dtAdd.ToString("yyyy-MM-dd"));
                    sqlLine.Add(sql);
                }
            }
            else if (days > -5 && days < 0)
            {
                DateTime tempDate = pTime.AddDays(1);
                // When the last partition is one to four days ahead, 5 - |days| more are added, so
                // the newest ends at today + 5. Example: days = -2 adds 3, today + 3 to today + 5.
                // Five or more days ahead adds nothing.
                int daysAfter = (5 - (int)Math.Abs(days));//后5天

                for (int i = 0; i < daysAfter; i++)
                {
                    DateTime dtAdd = tempDate.AddDays(i);
                    string pPartition = string.Format("p{0}", dtAdd.ToString("yyyyMMdd"));
                    //添加分区
                    string sql = string.Format(@"ALTER TABLE ky_data ADD PARTITION (PARTITION {0} VALUES LESS THAN (TO_DAYS ('{1}')));", pPartition, dtAdd.ToString("yyyy-MM-dd"));
                    sqlLine.Add(sql);
                }
            }

            // The list is read before any queued ADD runs, so only existing partitions are checked
            // for dropping.
            DataTable dtPartitions = GetAllPartition();
            for (int i = 0; i < dtPartitions.Rows.Count; i++)
            {
                string iSt = string.Format("{0}{1}", dtPartitions.Rows[i][0].ToString(), strSeconds);
                DateTime pt = DateTime.ParseExact(iSt, "yyyyMMddHHmmssfffffff", System.Globalization.DateTimeFormatInfo.CurrentInfo);
                // Partitions come oldest first, so the loop stops at the first one no more than
                // saveDays old. Example: with 120, a partition dated today - 121 is dropped and
                // one dated today - 120 is kept.
                if ((((double)(timeNow - pt).TotalDays) <= saveDays))
                {
                    break;
                }
                else
                {
                    string delStr = string.Format("p{0}", pt.ToString("yyyyMMdd"));
                    string sql = string.Format("ALTER TABLE ky_data DROP PARTITION {0};", delStr);
                    sqlLine.Add(sql);
                }
            }
            // The ADD statements come before the DROP statements in the list. An empty list
            // returns true without a database call.
            if (sqlLine.Count > 0)
            {
                if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > -1)
                {
                    return true;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Lists the tables of the current database and compares each name exactly, case included,
        /// with tableName.
        /// </summary>
        public static bool TableIsExist(string tableName)
        {
            bool exist = false;
            string sql = "SHOW TABLES;";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i][0].ToString() == tableName)
                {
                    exist = true;
                }
            }
            return exist;
        }

        public static bool CreateDbVerTable()
        {
            List<string> sqlLine = new List<string>();
            // Drops any existing ky_dbversion and recreates it, with the DROP and CREATE sharing
            // one string. A second statement then inserts the single row kId 1, version V1.0.
            string sql = "DROP TABLE IF EXISTS `ky_dbversion`;CREATE TABLE `ky_dbversion` (`kId` int(10) NOT NULL AUTO_INCREMENT,`kVersion` varchar(10) NOT NULL,PRIMARY KEY (`kId`)) ENGINE=InnoDB AUTO_INCREMENT=2 DEFAULT CHARSET=utf8;";
            sqlLine.Add(sql);
            sql = "INSERT INTO `ky_dbversion` VALUES ('1', 'V1.0');";
            sqlLine.Add(sql);
            if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > -1)
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// 添加存储过程函数
        /// </summary>
        /// <returns></returns>
        public static bool AddFuncition(string sqlFile)
        {
            // Runs the script only when ky_dbversion does not exist, so that table marks a
            // database that has already been set up. When the table exists, the result is false
            // and nothing runs. The marker is created before the script runs, so if the script
            // then fails, later calls still see the marker and skip it.
            bool exist = false;

            if (!TableIsExist("ky_dbversion"))
            {
                if (CreateDbVerTable())
                {
                    string message = "0";
                    exist = ExecuteSqlFile(sqlFile, out message);
                }
            }
            else
            {
                exist = false;
            }

            return exist;
        }
        /// <summary>
        /// 执行外部脚本
        /// </summary>
        /// <param name="fileName">脚本名称</param>
        /// <returns></returns>
        public static bool ExecuteSqlFile(String fileName, out string message)
        {
            message = "";
            try
            {
                // A double quote would end the quoted file name, cmd expands %, and a line break
                // would end the command typed into the shell, so names containing any of them are
                // refused. A null name passes this check.
                if (fileName != null && fileName.IndexOfAny(new char[] { '"', '%', '\r', '\n' }) >= 0)
                {
                    return false;
                }
                string strImagePath = "";
                // The database service's ImagePath gives the folder that holds its executables.
                RegistryKey softKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\ControlSet001\\Services\\KYMySQL55");
                if (softKey != null)
                {
                    object value = softKey.GetValue("ImagePath");
                    if (value != null)
                    {
                        strImagePath = value.ToString();
                    }
                }
                // Keeps the text before mysqld, then starts one character before the first colon,
                // at the drive letter, which drops a leading quote. Example: "X:\mysql\bin\mysqld"
                // --defaults-file=... gives X:\mysql\bin\. An absent key or value leaves the path
                // empty, IndexOf gives -1, Substring throws, and the catch returns false.
                int pathEnd = strImagePath.IndexOf("mysqld");
                string path = strImagePath.Substring(0, pathEnd);

                int pos = path.IndexOf(":");
                path = path.Substring(pos - 1);
                System.Text.StringBuilder strCommand = new System.Text.StringBuilder();

                // The script reaches the mysql client through < redirection in cmd, against
                // database dorrelia on localhost port 3080. The client is found in the working
                // folder that StartCmd is given.
                strCommand.AppendFormat("mysql --host=localhost --default-character-set=utf8 --port=3080 --user=TortaTraSystem --password=YOUR_DB_PASSWORD dorrelia<\"{0}\"", fileName);
                string commandString = strCommand.ToString();

                // The result is true only when the client wrote no error text, which is returned
                // in message.
                StartCmd(path, commandString, out message);
                return message == "";
            }
            catch (System.Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// 执行cmd命令
        /// </summary>
        /// <param name="workingDirectory">工作路径</param>
        /// <param name="command">待执行的命令</param>
        /// <param name="message">命令行返回的消息</param>
        public static void StartCmd(string workingDirectory, string command, out string message)
        {
            // Runs command in a hidden cmd.exe whose working folder is workingDirectory.
            // Everything the session writes to standard error is returned in message, which is
            // empty when nothing was written.
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = @"cmd.exe";
            process.StartInfo.WorkingDirectory = workingDirectory;
            // UseShellExecute must be false for the standard streams to be redirected.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // The command is typed into a cmd shell and followed by exit so the shell ends. Stdout
            // is drained in the background and stderr read to the end before waiting, so the child
            // cannot block on a full pipe.
            process.BeginOutputReadLine();
            process.StandardInput.WriteLine(command);
            process.StandardInput.WriteLine(@"exit");
            message = process.StandardError.ReadToEnd();
            // Returns only after cmd has exited, and the exit line written above is what ends it.
            process.WaitForExit();
        }
        /// <summary>
        /// 迁移使用
        /// </summary>
        /// <returns></returns>
        public static DataTable GetMachineNodeBranch()
        {
            // Returns every machine with its node and the branch found through the node's
            // kBranchName. The LEFT JOINs keep machines whose node or branch is not found, with
            // NULLs.
            string sql = "select m.kIpAddress,m.kMachineNumber,m.kNodeNumber,b.kBranchNumber from ky_machine m left join ky_node n on m.kNodeNumber=n.kNodeNumber LEFT JOIN ky_branch b  on n.kBranchName=b.kBranchName; ";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// Returns the same columns as GetMachineNodeBranch for one machine number, and an unknown
        /// number gives an empty table.
        /// </summary>
        public static DataTable GetMachineData(string machine)
        {
            string sql = "select m.kIpAddress,m.kMachineNumber,m.kNodeNumber,b.kBranchNumber from ky_machine m left join ky_node n on m.kNodeNumber=n.kNodeNumber LEFT JOIN ky_branch b  on n.kBranchName=b.kBranchName where m.kMachineNumber='" + EscapeSql(machine) + "';";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// 单元加入分部字段
        /// </summary>
        /// <returns></returns>
        public static bool UpdateTableBranch()
        {
            // Adds the nullable kBranchCode column after kBranchNumber. MySQL rejects the ALTER
            // when the column already exists, and the outcome then depends on what ExecuteSqlTran
            // returns.
            string sql = "ALTER TABLE `ky_branch` ADD COLUMN `kBranchCode`  varchar(50) NULL AFTER `kBranchNumber`;";
            List<string> sqlLine = new List<string>();
            sqlLine.Add(sql);
            if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > -1)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// kid is an int, so it goes into the SQL unquoted.
        /// </summary>
        public static DataTable GetBranch(int kid)
        {
            string sql = "select * from ky_branch where kId =" + kid + ";";
            DataTable dt = DBUtility.DbHelperMySQL.Query(sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// Overwrites all four text fields of the row with this kId. Every string is escaped and
        /// quoted, while kid is unquoted. Any return above -1 counts as success.
        /// </summary>
        public static bool UpdateBranch(int kid, string branchName, string branchNumber, string branchCode, string status)
        {
            string sqlCommand = @"UPDATE ky_branch SET kBranchName='{0}',kBranchNumber='{1}',kBranchCode='{2}',kStatus='{3}' where kId={4}";
            string sql = string.Format(sqlCommand, EscapeSql(branchName), EscapeSql(branchNumber), EscapeSql(branchCode), EscapeSql(status), kid);
            List<string> sqlLine = new List<string>();
            sqlLine.Add(sql);
            if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > -1)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// kId is left out of the column list, so the table supplies it. The four values are
        /// escaped and quoted in column order, and any return above -1 counts as success.
        /// </summary>
        public static bool AddBranch(string branchName, string branchNumber, string branchCode, string status)
        {
            string sql = "INSERT INTO `ky_branch` (`kBranchName`, `kBranchNumber`, `kBranchCode`, `kStatus`) VALUES (";
            sql += string.Format(@"'{0}','{1}','{2}','{3}')", EscapeSql(branchName), EscapeSql(branchNumber), EscapeSql(branchCode), EscapeSql(status));
            List<string> sqlLine = new List<string>();
            sqlLine.Add(sql);
            if (DBUtility.DbHelperMySQL.ExecuteSqlTran(sqlLine) > -1)
            {
                return true;
            }
            else
                return false;
        }
    }
}
