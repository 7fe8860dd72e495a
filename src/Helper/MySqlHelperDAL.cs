/*
 * Static helpers that run MySQL text queries and stored procedures, each call opening and
 * disposing its own connection built from ConfigHelper.Config.ServerConString. The four query and
 * procedure methods do not throw to their caller. They log the method, SQL or procedure name and
 * the exception through Common.WriteLog, then return a default: an empty DataTable or DataSet, or
 * -1. CheckDbConnection blocks until the server accepts a connection, then uses
 * GetDataTableByQuery to write image folder names into the shared ConfigHelper.Config object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using MySqlConnector;
using CalbeRa._5Service.BL;
namespace CalbeRa._5Service.Helper
{
    public class MySqlHelperDAL
    {
       

        /// <summary>
        /// Runs a text query and returns its rows. The type argument is only passed through to
        /// Common.WriteLog. On error the table comes back empty or partly filled, so the caller
        /// cannot tell a failure from a query that matched no rows.
        /// </summary>
        public static DataTable GetDataTableByQuery(string query, int type = 0)
        {
            DataTable dt = new DataTable();

            try
            {
                using (var con = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand cmd = new MySqlCommand(query, con))
                    {
                        cmd.CommandType = CommandType.Text;

                        using (var da = new MySqlDataAdapter(cmd))
                        {
                            // The adapter opens the closed connection itself for the fill and
                            // closes it afterwards, which is why there is no explicit Open here.
                            da.Fill(dt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetDataTable(" + query + "). Error=" + ex.ToString(), false, type);
            }
            return dt;
        }

        /// <summary>
        /// Fills a DataSet with one table for each result set the procedure returns. Unlike
        /// GetDataTableByQuery it returns a DataSet, despite its name.
        /// </summary>
        public static DataSet GetDataTableByProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            DataSet dt = new DataSet();

            try
            {
                using (var con = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand cmd = new MySqlCommand(ProcedureName, con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A null or empty dictionary runs the procedure with no parameters. Every
                        // value is bound as a string, whatever the procedure's declared parameter
                        // type.
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (var item in prams)
                            {
                                cmd.Parameters.AddWithValue(item.Key, item.Value);
                            }
                        }
                        using (var da = new MySqlDataAdapter(cmd))
                        {
                            da.Fill(dt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetDataTableByProcedure(" + ProcedureName + "). Error=" + ex.ToString(), false, type);
            }
            return dt;
        }

        public static int ExecuteProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            // Stays -1 if building the command, opening the connection or executing throws.
            // Otherwise it holds the count from ExecuteNonQuery.
            int Result = -1;
            try
            {
                using (var con = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand cmd = new MySqlCommand(ProcedureName, con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (var item in prams)
                            {
                                cmd.Parameters.AddWithValue(item.Key, item.Value);
                            }
                        }
                        if (con.State == ConnectionState.Closed)
                        {
                            con.Open();
                        }
                        Result = cmd.ExecuteNonQuery();
                        // The using block also disposes the connection, so this explicit Close
                        // only releases it a little earlier.
                        if (con.State == ConnectionState.Open)
                        {
                            con.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExecuteProcedure(" + ProcedureName + "). Error=" + ex.ToString(), false, type);
            }
            return Result;
        }

        /// <summary>
        /// Runs a text statement such as an insert or update and returns the ExecuteNonQuery count,
        /// or -1 after a logged failure.
        /// </summary>
        public static int ExecuteIUQuery(string Query, int type = 0)
        {
            int Result = -1;
            try
            {
                using (var con = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand cmd = new MySqlCommand(Query, con))
                    {
                        cmd.CommandType = CommandType.Text;
                        if (con.State == ConnectionState.Closed)
                        {
                            con.Open();
                        }
                        Result = cmd.ExecuteNonQuery();
                        if (con.State == ConnectionState.Open)
                        {
                            con.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExecuteIUQuery(" + Query + "). Error=" + ex.ToString(), false, type);
            }
            return Result;
        }

        /// <summary>
        /// Has no timeout. The calling thread waits as long as the server stays unreachable,
        /// retrying every two seconds.
        /// </summary>
        public static void CheckDbConnection()
        {
            while (true)
            {
                try
                {
                    using (var con = new MySqlConnection(ConfigHelper.Config.ServerConString))
                    {
                        con.Open();
                        con.Close();

                        // GetDataTableByQuery catches its own errors, so a failed lookup only
                        // gives an empty table. That leads to the warning below, not a retry.
                        DataTable dt = GetDataTableByQuery("select MTTTID,ShortDesc from mbelrototabletype where TypeID=39;");
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // Only IDs 1, 2 and 4 are mapped. Rows with any other ID are
                                // skipped. A null MTTTID makes Convert.ToInt32 throw, and the
                                // empty catch then turns that into a sleep and another full
                                // attempt.
                                switch (Convert.ToInt32(row["MTTTID"]))
                                {
                                    case 1:
                                        ConfigHelper.Config.LPICImage = Convert.ToString(row["ShortDesc"]);
                                        break;
                                    case 2:
                                        ConfigHelper.Config.ICSImage = Convert.ToString(row["ShortDesc"]);
                                        break;
                                    case 4:
                                        ConfigHelper.Config.ProfilerImage = Convert.ToString(row["ShortDesc"]);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            Common.WriteLog("(SetVariableValue) = Image folder name not found in mbelrototabletype", false, 0);
                        }

                        // Leaves the loop after the first successful open, even if no folder names
                        // were found.
                        break;
                    }
                }
                catch { }
                Thread.Sleep(2000);
            }
            // Reached only after a successful open and lookup attempt, because the loop has no
            // other exit.
            Common.WriteLog("Checking mysql connection....OK", true, 0);
        }
    }
}
