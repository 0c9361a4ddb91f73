/*
 * Reads and writes the RCRA data, submission-detail and SYS_NODE_LOG tables through one DBAdapter
 * opened by name. New rows are made by selecting on a key of -1 to get an empty table with the
 * right columns, filling a NewRow and writing the set back. Their keys come from GetNextID, which
 * bumps a counter row in SYS_IDENTITY_CODE. Most read and log methods call Close on the adapter in
 * a finally block. GetNextID, UpdateEXRCRAData, CreateSubmittedRecord and UpdateEXRCRADataStatus
 * do not, and hasSentRecord closes only on error or for flag -2. Text values placed inside SQL
 * literals pass through EscapeSql, and numeric keys are parsed first.
 */
using System;
using System.Data;
using Node.Lib.Data;

namespace Node.RCRA
{
    /// <summary>
    /// Summary description for RCRAClassDBHandler.
    /// </summary>
    public class RCRAClassDBHandler
    {
        /// <summary>
        /// The single adapter shared by every method. Each closing method reaches the same
        /// instance, and the next call uses it again.
        /// </summary>
        private DBAdapter db;
        /// <summary>
        /// Used as the result-table name in several queries and as the CODE_TABLE key that both
        /// CreateNewLog overloads pass to GetNextID.
        /// </summary>
        private const string logTableName = "SYS_NODE_LOG";

        public RCRAClassDBHandler(string name)
        {
            db = new DBAdapter(name);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// O'Neil becomes O''Neil. Null stays null, and string concatenation turns it into empty
        /// text in the SQL.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns every log row whose status is 'Pending', which is the status both CreateNewLog
        /// overloads write.
        /// </summary>
        public DataTable GetIncompleteLog()
        {
            try
            {
                //select statement for incomplete logs
                string sql = "select * from SYS_NODE_LOG where status = 'Pending'";
                // The adapter fills this table; it comes back empty when no row matches.
                DataTable table = new DataTable();
                //releterived datatable
                db.GetDataTable(logTableName, sql, table);
                return table;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (db != null)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// Returns the transaction ID of the first detail row with the given key. When no row
        /// matches, Rows[0] throws IndexOutOfRangeException, which the catch rethrows after the
        /// finally closes the adapter.
        /// </summary>
        public string GetTransitionID(string id)
        {
            try
            {
                //select statement for the transition id
                string sql = "select EPA_TRANSITION_ID from EX_RCRA_SUB_DTL where SUB_DTL_ID = '" + EscapeSql(id) + "'";
                DataTable table = new DataTable();
                //releterived datatable
                db.GetDataTable(logTableName, sql, table);
                return table.Rows[0]["EPA_TRANSITION_ID"].ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (db != null)
                {
                    db.Close();
                }
            }
        }
        /// <summary>
        /// Returns true when any data row carries the given flag. The integer is compared as quoted
        /// text, so 1 matches RCRA_FLAG '1'. On success the adapter is closed only when the flag is
        /// -2; every other flag returns without calling Close.
        /// </summary>
        public bool hasSentRecord(int rcraFlag)
        {
            bool retrieveValue = false;
            try
            {
                //select statement for records with the given RCRA_FLAG
                string sql = "select * from EX_RCRA_DATA where RCRA_FLAG = '" + rcraFlag + "'";
                DataTable table = new DataTable();
                //releterived datatable
                db.GetDataTable("Count", sql, table);
                // Any non-zero count means at least one record with this flag exists.
                if (table.Rows.Count > 0)
                {
                    retrieveValue = true;
                }
            }
            catch (Exception e)
            {
                if (db != null)
                {
                    db.Close();
                }
                throw e;
            }
            finally
            {
                if (rcraFlag == -2 && db != null)
                {
                    db.Close();
                }
            }
            return retrieveValue;
        }

        /// <summary>
        /// Update Log
        /// </summary>
        /// <param name="logID">String</param>
        /// <param name="latestStatus">String</param>
        /// <param name="xmlFile">String</param>
        /// <param name="report">byte[]</param>
        /// <returns></returns>
        public bool UpdateLog(string logID, string latestStatus, string xmlFile, byte[] report)
        {
            // Empty and non-numeric IDs are rejected before any query. The parsed long is what
            // goes into the SQL, so only digits reach the statement.
            if (logID == null || logID.Equals(""))
            {
                return false;
            }
            long logNumber;
            if (!long.TryParse(logID, out logNumber))
            {
                return false;
            }
            try
            {
                string selectSql = "select * from SYS_NODE_LOG where SYS_NODE_LOG_ID = " + logNumber;
                DataSet dataSet = new DataSet();
                db.GetDataSet("Update_SYS_NODE_LOG", selectSql, dataSet);
                // No log row with this ID returns false without touching the detail table.
                if (dataSet.Tables["Update_SYS_NODE_LOG"].Rows.Count == 0)
                {
                    return false;
                }
                // Column 2 of the log row holds the transaction ID used to find the matching
                // submission detail row.
                selectSql = "SELECT * FROM EX_RCRA_SUB_DTL WHERE EPA_TRANSITION_ID = '" + EscapeSql(dataSet.Tables["Update_SYS_NODE_LOG"].Rows[0][2].ToString()) + "'";
                DataSet dataSet2 = new DataSet();
                db.GetDataSet("EX_RCRA_SUB_DTL", selectSql, dataSet2);
                // Both rows must exist: the log row is found by ID, and the detail row by the
                // transaction ID read from the log row. If no detail row matches, the method
                // returns false and neither row is changed.
                if (dataSet != null && dataSet.Tables.Contains("Update_SYS_NODE_LOG") && dataSet2.Tables["EX_RCRA_SUB_DTL"].Rows.Count > 0)
                {
                    DataRow dataRow = dataSet.Tables["Update_SYS_NODE_LOG"].Rows[0];
                    DataRow dataRow2 = dataSet2.Tables["EX_RCRA_SUB_DTL"].Rows[0];
                    // The same status goes to both tables so the log and the submission detail
                    // agree.
                    dataRow["STATUS"] = latestStatus; 
                    dataRow2["SUB_STATUS_CD"] = latestStatus;
                    // The error file and the report overwrite the stored values only when
                    // non-empty, so passing null or empty keeps what was there before.
                    if (xmlFile != null && xmlFile != "")
                    {
                        dataRow2["SUB_ERROR_FILE"] = xmlFile;     //uncommented changes for Defect ID 130 on 10/10/07  
                    }
                    if (report != null && report.Length > 0)
                    {
                        dataRow["ERROR_FILE"] = report;             //uncommented changes for Defect ID 130 on 10/10/07 
                    }
                    dataRow["UPDATED_DTTM"] = DateTime.Now;
                    dataRow["UPDATED_BY"] = "Node";
                    dataRow2["UPDATED_DTTM"] = DateTime.Now;
                    dataRow2["UPDATED_BY"] = "Admin";
                    // The log table is written before the detail table. If the second write
                    // throws, the log change stays and the exception is rethrown.
                    db.UpdateDataSet("Update_SYS_NODE_LOG", dataSet);
                    db.UpdateDataSet("EX_RCRA_SUB_DTL", dataSet2);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (db != null)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// Inserts a 'Pending' log row for the operation and transaction, storing the submitted
        /// file name and its bytes in ERROR_FILE. A zero or negative operation ID, or a null or
        /// empty transaction ID, returns false with no query.
        /// </summary>
        public bool CreateNewLog(int opLogID, string transID, string fileName, byte[] content)
        {
            if (opLogID <= 0 || transID == null || transID.Equals(""))
            {
                return false;
            }
            try
            {
                int id = -1;
                // Selecting by key -1 gives the table's columns for NewRow; the new row is
                // expected to be the only row when the set is written back.
                string sql = "select * from SYS_NODE_LOG where SYS_NODE_LOG_ID = -1";
                DataSet dataSet = new DataSet();
                db.GetDataSet(logTableName, sql, dataSet);
                if (dataSet != null && dataSet.Tables.Contains(logTableName))
                {
                    DataRow dataRow = dataSet.Tables[logTableName].NewRow();
                    // The sequence key is the table name, as in the two-argument overload, so both
                    // draw SYS_NODE_LOG_ID values from one SYS_IDENTITY_CODE row.
                    id = GetNextID(logTableName);
                    // GetNextID returns -1 when it has no counter row, cannot parse the counter,
                    // or does not update exactly one row. That becomes an exception here, which
                    // the catch rethrows after the finally closes the adapter.
                    if (id >= 0)
                    {
                        dataRow["SYS_NODE_LOG_ID"] = id;
                    }
                    else
                    {
                        throw new Exception("Sequence Number Generation Error");
                    }
                    dataRow["NODE_OPERATION_LOG_ID"] = opLogID;
                    dataRow["EPA_TRANSITION_ID"] = transID;
                    dataRow["SUBMITTED_FILE_NAME"] = fileName;
                    dataRow["STATUS"] = "Pending";
                    dataRow["EPA_SUBMISSION_DTTM"] = DateTime.Now;
                    // The submitted content goes into the ERROR_FILE column at creation. UpdateLog
                    // later overwrites that column only when it is given a non-empty report.
                    dataRow["ERROR_FILE"] = content;
                    dataRow["CREATED_DTTM"] = DateTime.Now;
                    dataRow["CREATED_BY"] = "Node";
                    dataRow["UPDATED_DTTM"] = DateTime.Now;
                    dataRow["UPDATED_BY"] = "Node";
                    dataSet.Tables[logTableName].Rows.Add(dataRow);
                    db.UpdateDataSet(logTableName, dataSet);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (db != null)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// The same insert without a file name or content; those columns are left unset on the new
        /// row.
        /// </summary>
        public bool CreateNewLog(int opLogID, string transID)
        {
            if (opLogID <= 0 || transID == null || transID.Equals(""))
            {
                return false;
            }
            try
            {
                int id = -1;
                string sql = "select * from SYS_NODE_LOG where SYS_NODE_LOG_ID = -1";
                DataSet dataSet = new DataSet();
                db.GetDataSet(logTableName, sql, dataSet);
                if (dataSet != null && dataSet.Tables.Contains(logTableName))
                {
                    DataRow dataRow = dataSet.Tables[logTableName].NewRow();
                    id = GetNextID(logTableName);
                    if (id >= 0)
                    {
                        dataRow["SYS_NODE_LOG_ID"] = id;
                    }
                    else
                    {
                        throw new Exception("Sequence Number Generation Error");
                    }
                    dataRow["NODE_OPERATION_LOG_ID"] = opLogID;
                    dataRow["EPA_TRANSITION_ID"] = transID;
                    dataRow["STATUS"] = "Pending";
                    dataRow["EPA_SUBMISSION_DTTM"] = DateTime.Now;
                    dataRow["CREATED_DTTM"] = DateTime.Now;
                    dataRow["CREATED_BY"] = "Node";
                    dataRow["UPDATED_DTTM"] = DateTime.Now;
                    dataRow["UPDATED_BY"] = "Node";
                    dataSet.Tables[logTableName].Rows.Add(dataRow);
                    db.UpdateDataSet(logTableName, dataSet);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (db != null)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// Reads the counter row for tableName, adds one, writes it back, and returns the new value
        /// only when the update reports exactly one row changed. For example, CUR_NUMBER 41 is
        /// stored and returned as 42. This method does not close the adapter, so a caller that goes
        /// on to write can use the same connection.
        /// </summary>
        public int GetNextID(string tableName)
        {
            int nextIDNumber = -1;
            try
            {
                DataTable dataTable = new DataTable();
                String sql = "SELECT CODE_ID, CODE_NAME, CODE_TABLE, CUR_NUMBER from SYS_IDENTITY_CODE where CODE_TABLE = '" + EscapeSql(tableName) + "'";
                db.GetDataTable("SYS_IDENTITY_CODE", sql, dataTable);
                // A DBNull counter passes this check because DBNull is not null. Its text is
                // empty, so the TryParse below fails and -1 is returned.
                if (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Rows[0]["CUR_NUMBER"] != null)
                {
                    int curNumber = 0;
                    if (int.TryParse(dataTable.Rows[0]["CUR_NUMBER"].ToString(), out curNumber))
                    {
                        curNumber++;
                        dataTable.Rows[0]["CUR_NUMBER"] = curNumber;
                        // Any update count other than 1 leaves the result at -1, even though the
                        // row was incremented in memory.
                        if (db.UpdateDataTable("SYS_IDENTITY_CODE", dataTable) == 1)
                        {
                            nextIDNumber = curNumber;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return nextIDNumber;
        }

        /// <summary>
        /// Lets callers close the adapter after methods that leave it unclosed.
        /// </summary>
        public void Close()
        {
            if (db != null)
            {
                db.Close();
            }
        }

        /// <summary>
        /// Returns rows still flagged '0' that have a non-empty HandlerID. Submit moves rows to
        /// flag '1' once they are sent, so rows that are skipped or fail stay in this result for
        /// the next run.
        /// </summary>
        public DataTable GetRCRADataForSubmit()
        {
            DataTable dataTable = new DataTable();
            try
            {
                string sql = "select SUBMISSION_ID,HandlerID,L_CountyName from EX_RCRA_DATA where RCRA_FLAG = '0' and HandlerID is not null and HandlerID <>''";
                db.GetDataTable("EX_RCRA_DATA", sql, dataTable);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (db != null)
                {
                    db.Close();
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Returns the first matching county's STATE followed by its EPA_FIPS_code. No match
        /// returns an empty string, and a null name throws at Trim.
        /// </summary>
        public string GetCountyCode(string CountyName)
        {
            DataTable dataTable = new DataTable();
            string countyCode = "";
            try
            {
                string sql = "select EPA_FIPS_code,NAME,STATE from GEN_COUNTY where NAME = '" + EscapeSql(CountyName.Trim()) + "'";
                db.GetDataTable("GEN_COUNTY", sql, dataTable);
                if (dataTable.Rows.Count > 0)
                {
                    // Indexes 2 and 0 follow the select list. For example, STATE "NY" and code
                    // "061" give "NY061".
                    countyCode = dataTable.Rows[0][2] + "" + dataTable.Rows[0][0];
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (db != null)
                {
                    db.Close();
                }
            }
            return countyCode;
        }

        //To update Submition ID's to state Sent
        public void UpdateEXRCRAData(System.Collections.Generic.List<string> SubmissionID, string Status,string TransID)
        {
            string sql;
            // IDs that do not parse as a long are skipped without notice. Each remaining ID gets
            // its own UPDATE with no enclosing transaction, so a failure partway leaves the
            // earlier rows already changed.
            foreach (string id in SubmissionID)
            {
                long submissionNumber;
                if (!long.TryParse(id, out submissionNumber))
                {
                    continue;
                }
                sql = "update EX_RCRA_DATA set RCRA_FLAG = '" + EscapeSql(Status) + "',Transition_ID='" + EscapeSql(TransID) + "' where SUBMISSION_ID = " + submissionNumber;
                db.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// Inserts a 'Pending' detail row for a submitted file and returns false when no key can be
        /// drawn or the write does not report exactly one row. Nothing here is caught.
        /// </summary>
        public bool CreateSubmittedRecord(string fileName, string transID, string startDate, string endDate, string filecontent)
        {
            string selectSql = "SELECT * FROM EX_RCRA_SUB_DTL WHERE SUB_DTL_ID = -1";
            DataSet dataSet = new DataSet();
            db.GetDataSet("EX_RCRA_SUB_DTL", selectSql, dataSet);
            DataRow dRow = dataSet.Tables["EX_RCRA_SUB_DTL"].NewRow();
            dRow["SUB_FILE_NAME"] = fileName;
            dRow["SUB_FILE"] = filecontent;                        //added for Defect ID 137 on 17/10/07 
            // The size is the character count of the XML text, not a byte count.
            dRow["SUB_FILE_SIZE"] = filecontent.Length;            //added for Defect ID 137 on 17/10/07 
            dRow["EPA_TRANSITION_ID"] = transID;
            // DateTime.Parse uses the current culture. A schedule date in another format throws
            // FormatException, which this method does not catch.
            dRow["SUB_START_DATE"] = DateTime.Parse(startDate);     //Convert into date failed at Server with 'value was not int the correct format'
            dRow["SUB_STATUS_CD"] = "Pending";
            dRow["SUB_END_DATE"] = DateTime.Parse(endDate);
            dRow["CREATED_DTTM"] = DateTime.Now;
            dRow["CREATED_BY"] = "Admin";
            dRow["UPDATED_DTTM"] = DateTime.Now;
            dRow["UPDATED_BY"] = "Admin";
            dRow["RCRA_FLAG"] = "1";
            // setting next valid sequence number to field SUB_DTL_ID
            int Nseq = GetNextID("EX_RCRA_SUB_DTL");
            // The key is drawn after the row is filled in; a failed draw returns false before
            // anything is written.
            if (Nseq < 0)
            {
                return false;
            }
            dRow["SUB_DTL_ID"] = Nseq;

            dataSet.Tables["EX_RCRA_SUB_DTL"].Rows.Add(dRow);
            int UpdateValue = db.UpdateDataSet("EX_RCRA_SUB_DTL", dataSet);
            if (UpdateValue != 1)
            {
                return false;
            }
            return true;
        }

        public void UpdateEXRCRADataStatus(string Status, string TransID)
        {
            string sql;
            // Sets the flag on every data row sharing the transaction ID, so all records sent in
            // one submission change together.
            sql = "update EX_RCRA_DATA set RCRA_FLAG = '" + EscapeSql(Status) + "' where Transition_ID = '" + EscapeSql(TransID) + "'";
            db.ExecuteNonQuery(sql);
        }
    } //end of class
}
