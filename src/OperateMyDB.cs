/*
 * Runs the notes table's stored procedures on SQL Server, using the connection string from the
 * project resources. Each member opens its own connection, runs one procedure and closes the
 * connection in finally. Errors never reach the caller: the write methods return false, CountRow
 * returns -1, and GetData returns an empty table. ReadandPlay builds on GetData and
 * DeleteRowNumber and keeps lastPlay between calls, so a note comes due only once.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Remember_v
{
    class OperateMyDB
    {
        /// <summary>
        /// Adds a note through the "Ins" procedure, sending the text as NVarChar(500) and the time
        /// as DateTime. It returns true only if both the open and the execute succeed. A second
        /// Close on an already closed SqlConnection does nothing, so the close in finally is
        /// harmless after the one in try.
        /// </summary>
        public static bool InsertRow(string text, DateTime dt_rem)
        {
            SqlConnection con = new SqlConnection(Properties.Resources.ConnectionString);
            SqlCommand cmd = new SqlCommand("Ins", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@TextRemm", SqlDbType.NVarChar, 500)).Value = text;
            cmd.Parameters.Add(new SqlParameter("@DateITime", SqlDbType.DateTime, 8)).Value = dt_rem;
            try
            {
                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                con.Close();
            }
        }
        /// <summary>
        /// Removes the row whose NumberID equals index through "DelRowNum". The affected-row count
        /// is not checked, so a missing row still returns true.
        /// </summary>
        public static bool DeleteRowNumber(int index)
        {
            SqlConnection con = new SqlConnection(Properties.Resources.ConnectionString);
            SqlCommand cmd = new SqlCommand("DelRowNum", con);
            cmd.Parameters.Add(new SqlParameter("@NumberID", SqlDbType.Int, 8)).Value = index;
            cmd.CommandType = CommandType.StoredProcedure;
            try
            {
                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                con.Close();
            }
        }
        /// <summary>
        /// Overwrites the text and time of the row with NumberID number through "Update". It uses
        /// the same true/false rule, and a missing row also returns true.
        /// </summary>
        public static bool UpdateRow(int number, string text, DateTime dt_rem)
        {
            SqlConnection con = new SqlConnection(Properties.Resources.ConnectionString);
            SqlCommand cmd = new SqlCommand("Update", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@NumberID", SqlDbType.Int, 10)).Value = number;
            cmd.Parameters.Add(new SqlParameter("@TextRemm", SqlDbType.NVarChar, 500)).Value = text;
            cmd.Parameters.Add(new SqlParameter("@DateITime", SqlDbType.DateTime, 8)).Value = dt_rem;
            try
            {
                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                con.Close();
            }
        }
        /// <summary>
        /// Fills a new table from the "Read" procedure. CountRow runs first, so each read makes two
        /// round trips. When the count is 0 or -1, the table comes back with no columns at all.
        /// Callers loop up to Rows.Count, so they simply do nothing in that case.
        /// </summary>
        public static System.Data.DataTable GetData
        {
            get
            {
                System.Data.DataTable data = new System.Data.DataTable();
                if (CountRow > 0)
                {
                    SqlConnection con = new SqlConnection(Properties.Resources.ConnectionString);
                    SqlCommand cmd = new SqlCommand("Read", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    try
                    {
                        con.Open();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        sda.Fill(data);
                        con.Close();
                    }
                    catch { }
                    finally { con.Close(); }
                }
                return data;
            }
        }
        public static int CountRow
        {
            get
            {
                SqlConnection con = new SqlConnection(Properties.Resources.ConnectionString);
                SqlCommand cmd = new SqlCommand("Count", con);
                cmd.CommandType = CommandType.StoredProcedure;
                int rowCount = 0;
                try
                {
                    cmd.Connection.Open();
                    // The cast needs the procedure's first value to be an int. A null or any other
                    // type throws, and the catch turns that into -1.
                    rowCount = (int)cmd.ExecuteScalar();
                    cmd.Connection.Close();
                }
                catch { return -1; }
                finally { cmd.Connection.Close(); }
                return rowCount;
            }
        }

        /// <summary>
        /// The time of the previous ReadandPlay. It starts a second before the class is loaded, so
        /// the first call also takes the note due in its own second.
        /// </summary>
        private static DateTime lastPlay = DateTime.Now.AddSeconds(-1);

        /// <summary>
        /// Returns the text of the row that fell due since the previous call and deletes that row,
        /// so each note fires once, even when a timer tick misses the note's second.
        /// </summary>
        public static string ReadandPlay
        {
            get
            {
                // If two rows fall in the same window, both are deleted but only the later row's
                // text is kept and returned.
                string ret = string.Empty;
                DateTime now = DateTime.Now;
                DataTable dt = GetData;
                try
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DateTime dt_rem = (DateTime)dt.Rows[i]["DateITime"];
                        // The window is (lastPlay, now], so a row that lies exactly at lastPlay
                        // was taken last time. For example, with lastPlay at 10:00:00.0 and now at
                        // 10:00:01.2, a row at 10:00:01 fires. The next window then starts at
                        // 10:00:01.2.
                        if (dt_rem > lastPlay && dt_rem <= now)
                        {
                            ret = dt.Rows[i]["TextRemm"].ToString();
                            OperateMyDB.DeleteRowNumber((int)dt.Rows[i]["NumberID"]);
                        }
                    }
                    // This line is reached only if no row threw. After a failure, lastPlay stays
                    // put, and the next call covers the widened window again.
                    lastPlay = now;
                    return ret;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
    }
}
