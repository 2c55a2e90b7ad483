/*
 * Records scheduling outcomes for tasks in the SQLite table CRM_TASK_SCHEDULE, each row holding a
 * task ID, a result ID, the result's name and a reason. scheduleTask builds an entry with its ID
 * from AddinHelper.getNextID, and save inserts it directly through a new SQLiteDatabase.
 * loadSchedules reads every row back, and hasTaskSchedules only reports whether the table has any
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;

namespace CRMOutlook.db.model {
    class CRMTaskSchedule {
        public static readonly string _TNAME = "CRM_TASK_SCHEDULE";
        public static readonly string _STCREATE = "CREATE TABLE CRM_TASK_SCHEDULE " +
                "(ID INTEGER PRIMARY KEY ASC, ID_TASK INTEGER, ID_RESULT INTEGER, C_RESULT VARCHAR(6000), C_REASON VARCHAR(4000));";

        private int _id, _idTask, _idResult;
        private string _result, _reason;

        /// <summary>
        /// Browsable(false) keeps ID out of property grids and grid columns generated from this
        /// type.
        /// </summary>
        [Browsable(false)] 
        public int ID {
            get { return _id; }
            set { _id = value; }
        }

        public int Task {
            get { return _idTask; }
            set { _idTask = value; }
        }

        public int Result {
            get { return _idResult; }
            set { _idResult = value; }
        }

        public string ResultName {
            get { return _result; }
            set { _result = value; }
        }

        public string Reason {
            get { return _reason; }
            set { _reason = value; }
        }

        //MÉTODOS
        public CRMTaskSchedule save() {
            // Unlike CRMTaskResult.save, ID is part of the column map, so the ID chosen by
            // scheduleTask is written as the row key, and an insert with an ID already in the
            // table fails on the primary key. Reason and ResultName are both stripped of quotes,
            // so a null in either throws before the insert. Errors are logged and shown but not
            // rethrown, and this object is returned in every case.
            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Init.");
            try {
                Dictionary<String, String> data = new Dictionary<string, string>();
                data.Add("ID", ID.ToString());
                data.Add("ID_TASK", Task.ToString());
                data.Add("ID_RESULT", Result.ToString());
                data.Add("C_REASON", Reason.Replace("'", "").Replace("\"", ""));
                data.Add("C_RESULT", ResultName.Replace("'", "").Replace("\"", ""));

                new SQLiteDatabase().Insert(_TNAME, data);
            } catch (Exception e) {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + ((e.InnerException != null) ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "End.");
            return this;
        }

        /// <summary>
        /// Only builds the object; nothing is written until save is called on it.
        /// </summary>
        public static CRMTaskSchedule scheduleTask(int idTask, int idResult, string resultName, string reason) {
            return new CRMTaskSchedule { ID=AddinHelper.getNextID(_TNAME), Task = idTask, Result = idResult, Reason = reason, ResultName = resultName };
        }

        /// <summary>
        /// Reads every row with no filter or order. A failure is logged and shown, and the rows
        /// converted so far are returned.
        /// </summary>
        public static List<CRMTaskSchedule> loadSchedules() {
            List<CRMTaskSchedule> lt = new List<CRMTaskSchedule>();
            try {
                DataTable dt = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME);
                foreach (DataRow row in dt.Rows) {
                    lt.Add(convertDataRowToCRMTaskSchedule(row));
                }
            } catch (Exception e) {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + ((e.InnerException != null) ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "End.");
            return lt;
        }


        /// <summary>
        /// LIMIT 1 stops at the first row found. A failed query is logged and shown and returns
        /// false, so callers see an error the same way as an empty table.
        /// </summary>
        public static bool hasTaskSchedules() {
            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Init.");
            Boolean hasTaskSchedule = false;
            try {
                DataTable dt = new SQLiteDatabase().GetDataTable("SELECT ID FROM " + _TNAME + " LIMIT 1");
                hasTaskSchedule = (dt.Rows.Count > 0);
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "End.");
                return hasTaskSchedule;
            } catch (Exception e) {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + ((e.InnerException != null) ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "End.");
                return hasTaskSchedule;
            }
            
        }
        

        /// <summary>
        /// Integer columns go through Convert.ToInt32 on their text, so a NULL makes it throw
        /// inside loadSchedules' catch. NULL text columns become empty strings.
        /// </summary>
        private static CRMTaskSchedule convertDataRowToCRMTaskSchedule(DataRow row) {
            return new CRMTaskSchedule {
                ID = Convert.ToInt32(row["ID"].ToString()),
                Task = Convert.ToInt32(row["ID_TASK"].ToString()),
                Result = Convert.ToInt32(row["ID_RESULT"].ToString()),
                Reason = row["C_REASON"].ToString(),
                ResultName = row["C_RESULT"].ToString()
            };
        }
    }
}
