/*
 * Static helpers that run SQL text against MySQL. Each call opens and disposes its own connection
 * from the appSettings connection string, so no connection or transaction is shared between calls.
 * Query returns a DataSet, GetSingle returns a scalar, ExecuteSql runs one statement, and
 * ExecuteSqlTran runs a batch atomically.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace DBUtility
{
    /// <summary>
    /// MySQL 数据访问, 连接串为程序配置 appSettings 的 ConnectionString
    /// </summary>
    public abstract class DbHelperMySQL
    {
        /// <summary>
        /// The value is read once, when the class is first used, and is null if the key is missing.
        /// </summary>
        public static string connectionString = ConfigurationManager.AppSettings["ConnectionString"];

        public static DataSet Query(string SQLString)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                DataSet ds = new DataSet();
                // Fill opens and closes the connection by itself, so there is no Open call here;
                // the result table is named "ds".
                new MySqlDataAdapter(SQLString, connection).Fill(ds, "ds");
                return ds;
            }
        }

        //第一行第一列, 没有或为 DBNull 时返回 null
        public static object GetSingle(string SQLString)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand cmd = new MySqlCommand(SQLString, connection))
            {
                connection.Open();
                object obj = cmd.ExecuteScalar();
                // "No row" and a database NULL both come back as null, so callers cannot tell them
                // apart.
                return obj == null || obj == DBNull.Value ? null : obj;
            }
        }

        public static int ExecuteSql(string SQLString)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand cmd = new MySqlCommand(SQLString, connection))
            {
                connection.Open();
                // Returns the number of rows affected.
                return cmd.ExecuteNonQuery();
            }
        }

        public static int ExecuteSqlTran(List<string> SQLStringList)
        {
            // Runs the batch without any parameters.
            return ExecuteSqlTran(SQLStringList, null);
        }

        //一个事务内执行, 返回影响的总行数; 出错回滚并返回 -1
        public static int ExecuteSqlTran(List<string> SQLStringList, List<MySqlParameter[]> cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                MySqlTransaction tx = connection.BeginTransaction();
                try
                {
                    int count = 0;
                    for (int i = 0; i < SQLStringList.Count; i++)
                    {
                        using (MySqlCommand cmd = new MySqlCommand(SQLStringList[i], connection, tx))
                        {
                            // Parameter arrays are matched to statements by position. With 3
                            // statements and 2 arrays, the third statement runs without
                            // parameters.
                            if (cmdParms != null && i < cmdParms.Count)
                                cmd.Parameters.AddRange(cmdParms[i]);
                            count += cmd.ExecuteNonQuery();
                        }
                    }
                    // An empty list commits an empty transaction and returns 0.
                    tx.Commit();
                    return count;
                }
                catch (Exception)
                {
                    // Any exception undoes every earlier statement in the batch; the caller sees
                    // only -1, not which statement failed.
                    tx.Rollback();
                    return -1;
                }
            }
        }
    }
}
