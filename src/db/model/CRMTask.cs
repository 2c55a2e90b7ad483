/*
 * Keeps CRM tasks in the local SQLite table CRM_TASK and reads them back for display.
 * convertValrelinTask merges an incoming CRMOutlook.model.task into the stored task with the same
 * CRM ID, found through hasTaskByIDCRM. save then looks that ID up again to choose between a
 * delete, an update or an insert command on the DBManager it is given. loadTasks reads every row
 * through convertDataRowToCRMTask and can keep only the tasks starting today, after today or
 * before today.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace CRMOutlook.db.model {
    public class CRMTask {
        public static readonly string _TNAME = "CRM_TASK";
        /// <summary>
        /// DT_START, DT_END and HR_START are plain text; loadTasks parses DT_START with
        /// DateTime.Parse when filtering.
        /// </summary>
        public static readonly string _STCREATE = "CREATE TABLE CRM_TASK " +
                "(ID INTEGER PRIMARY KEY ASC, ID_CRM INTEGER, C_DESC VARCHAR(6000), DT_START VARCHAR(12), DT_END VARCHAR(12), " +
                "HR_START VARCHAR(20), ID_ACCOUNT INTEGER, ID_CAMPAING INTEGER, ID_ACTION INTEGER, ID_STATUS INTEGER(1), " +
                "C_ACCOUNT VARCHAR(400), C_CAMPAING VARCHAR(640), C_ACTION VARCHAR(1600), C_STATUS VARCHAR(100), C_OBJECTIVE VARCHAR(1600) );";


        private int _id, _idCRM, _accountID, _campaingID, _actionID, _statusID;
        private string _desc, _dtStart, _dtEnd, _hrStart, _accountName, _campaingName, _actionName, _statusName, _objective;

        /// <summary>
        /// Browsable(false) keeps the local row key out of property grids and grid columns
        /// generated from this type.
        /// </summary>
        [Browsable(false)]
        public int ID {
            get { return _id; }
            set { _id = value; }
        }

        public int IDCRM {
            get { return _idCRM; }
            set { _idCRM = value; }
        }

        public string Description {
            get { return _desc; }
            set { _desc = value; }
        }

        public string DateStart {
            get { return _dtStart; }
            set { _dtStart = value; }
        }

        public string DateEnd {
            get { return _dtEnd; }
            set { _dtEnd = value; }
        }

        public string HourStart {
            get { return _hrStart; }
            set { _hrStart = value; }
        }

        public string AccountName {
            get { return _accountName; }
            set { _accountName = value; }
        }

        public string CampaingName {
            get { return _campaingName; }
            set { _campaingName = value; }
        }

        public string ActionName {
            get { return _actionName; }
            set { _actionName = value; }
        }

        public string StatusName {
            get { return _statusName; }
            set { _statusName = value; }
        }

        public int AccountID {
            get { return _accountID; }
            set { _accountID = value; }
        }

        public int CampaingID {
            get { return _campaingID; }
            set { _campaingID = value; }
        }

        public int ActionID {
            get { return _actionID; }
            set { _actionID = value; }
        }

        public int StatusID {
            get { return _statusID; }
            set { _statusID = value; }
        }

        public string Objective {
            get { return _objective; }
            set { _objective = value; }
        }

        //Métodos
        public CRMTask save(DBManager manager) {
            // The column map leaves out ID, which is used only in the WHERE clauses below.
            // Description loses single and double quotes, and a null Description throws before any
            // command is added. Unlike CRMPublic.save, errors here are shown and logged but not
            // rethrown, so the caller gets this object back even when no command was added.
            try {
                Dictionary<String, String> data = new Dictionary<string, string>();
                data.Add("ID_CRM", IDCRM.ToString());
                data.Add("C_DESC", Description.Replace("'", "").Replace("\"", ""));
                data.Add("DT_START", DateStart);
                data.Add("DT_END", DateEnd);
                data.Add("HR_START", HourStart);
                data.Add("ID_ACCOUNT", AccountID.ToString());
                data.Add("ID_CAMPAING", CampaingID.ToString());
                data.Add("ID_ACTION", ActionID.ToString());
                data.Add("ID_STATUS", StatusID.ToString());
                data.Add("C_ACCOUNT", AccountName);
                data.Add("C_CAMPAING", CampaingName);
                data.Add("C_ACTION", ActionName);
                data.Add("C_STATUS", StatusName);
                data.Add("C_OBJECTIVE", Objective);

                // The choice turns on the row already stored for this IDCRM. If that stored row
                // has StatusID 3 it is deleted; otherwise it is updated in place by its ID with
                // this object's values. With no stored row a new one is inserted, even when this
                // object's own StatusID is 3. With several rows for one IDCRM, only the last one
                // returned is touched.
                CRMTask localTask = hasTaskByIDCRM(IDCRM.ToString());
                if (localTask != null) {
                    if (localTask.StatusID == 3) {
                        manager.addDeleteCommand(_TNAME, "ID = "+localTask.ID);
                    } else { 
                        manager.addUpdateCommand(_TNAME, data, "ID = "+localTask.ID);
                    }
                } else {
                    manager.addInsertCommand(_TNAME, data);
                }
            } catch (Exception e) {
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
                Addin.WriteLog("CRMTask", "save()", "ERROR: " + e.Message);
            }
            return this;

        }

        /// <summary>
        /// iStatus 0 or less returns every row unfiltered. 1, 2 and 3 filter on DateStart, and any
        /// higher value only parses it. A parse or conversion error is shown and logged, and the
        /// tasks gathered before it are still returned.
        /// </summary>
        public static List<CRMOutlook.db.model.CRMTask> loadTasks(int iStatus=0) {
            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Init.");
            List<CRMTask> lt = new List<CRMTask>();
            try {
                String sql = "SELECT * FROM " + _TNAME;
                
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "GetDataTable query: " + sql);
                DataTable dt = new SQLiteDatabase().GetDataTable(sql);
                foreach (DataRow row in dt.Rows) {
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Row: " + row.ToString());
                    CRMTask t = convertDataRowToCRMTask(row);
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Row ok.");

                    if (iStatus > 0) {
                        // 1 - Hoje, 2 - Agendados, 3 - Realizados
                        DateTime dts = DateTime.Parse(string.Format("{0:MM/dd/yy}", t.DateStart));
                        // The start is compared against midnight today. A start two days ahead
                        // gives 1, a start yesterday gives -1, and only a start parsed as exactly
                        // midnight today gives 0, so a same-day start carrying a later time of day
                        // counts as scheduled rather than today.
                        int compare = DateTime.Compare(dts, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));

                        //Task Today
                        if (iStatus == 1) {
                            if (compare != 0) {
                                continue;
                            }
                        }

                        //Task Scheduled
                        if (iStatus == 2) {
                            if (compare <= 0) {
                                continue;
                            }
                        }

                        //Task Executed
                        if (iStatus == 3) {
                            if (compare >= 0) {
                                continue;
                            }
                        }
                    }
                    
                    lt.Add(t);
                }
            } catch (Exception e) {
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
                Addin.WriteLog("CRMTask", "loadTasks()", "ERROR: " + e.Message);
            }
            return lt;
        }

        /// <summary>
        /// When a row with the task's CRM ID exists, that stored task is reused and its local ID
        /// kept, so the ID argument is used only for a task not yet stored. Every other field is
        /// then overwritten from t. A failed lookup propagates out of here, since hasTaskByIDCRM
        /// rethrows.
        /// </summary>
        public static CRMTask convertValrelinTask(CRMOutlook.model.task t, int ID) {
            CRMTask task = hasTaskByIDCRM(t.idTask.ToString());

            if (task == null) {
                task = new CRMTask();
                task.ID = ID;
            }

            task.IDCRM = t.idTask;
            task.Description = t.cDesc;
            task.DateStart = t.dtStart;
            task.DateEnd = t.dtEnd;
            task.HourStart = t.hrStart;
            task.AccountName = t.cAccount;
            task.CampaingName = t.cCampaing;
            task.ActionName = t.cAction;
            task.StatusName = t.cStatus;
            task.AccountID = t.idAccount;
            task.CampaingID = t.idCampaing;
            task.ActionID = t.idAction;
            task.StatusID = t.iStatus;
            task.Objective = t.cObjetive;

            return task;
        }

        /// <summary>
        /// Returns the last matching row if several share the CRM ID, or null when none match; a
        /// failed query is shown and thrown.
        /// </summary>
        public static CRMTask hasTaskByIDCRM(string idCRM) {
            CRMTask ctr = null;
            try {
                // The CRM ID is sent as a quoted literal with any single quote doubled.
                DataTable dt = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME + " WHERE ID_CRM = '" + idCRM.Replace("'", "''") + "'");

                foreach (DataRow row in dt.Rows) {
                    ctr = convertDataRowToCRMTask(row);
                }

                return ctr;
            } catch (Exception e) {
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
                Addin.WriteLog("CRMTasks", "hasTaskByIDCRM()", "ERROR: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Each integer column is parsed with Convert.ToInt32 from its text, so a NULL there throws
        /// a FormatException that reaches the calling method. Text columns turn NULL into an empty
        /// string.
        /// </summary>
        private static CRMTask convertDataRowToCRMTask(DataRow row) {
            return new CRMTask {
                ID = Convert.ToInt32(row["ID"].ToString()),
                IDCRM = Convert.ToInt32(row["ID_CRM"].ToString()),
                Description = row["C_DESC"].ToString(),
                DateStart = row["DT_START"].ToString(),
                DateEnd = row["DT_END"].ToString(),
                HourStart = row["HR_START"].ToString(),
                AccountID = Convert.ToInt32(row["ID_ACCOUNT"].ToString()),
                CampaingID = Convert.ToInt32(row["ID_CAMPAING"].ToString()),
                ActionID = Convert.ToInt32(row["ID_ACTION"].ToString()),
                StatusID = Convert.ToInt32(row["ID_STATUS"].ToString()),
                AccountName = row["C_ACCOUNT"].ToString(),
                CampaingName = row["C_CAMPAING"].ToString(),
                ActionName = row["C_ACTION"].ToString(),
                StatusName = row["C_STATUS"].ToString(),
                Objective = row["C_OBJECTIVE"].ToString()
            };
        }
    }
}
