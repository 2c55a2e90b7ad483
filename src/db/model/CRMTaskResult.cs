/*
 * Stores task results in the SQLite table CRM_TASK_RESULT, looked up by a campaign ID and action
 * ID pair. convertValrelinTaskResult builds a record from a CRMOutlook.model.taskResult, and save
 * inserts it straight through a new SQLiteDatabase rather than a DBManager. loadResults reads back
 * every row for one pair, and deleteTaskResult removes every row for a pair using the same filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace CRMOutlook.db.model {
    class CRMTaskResult {
        public static readonly string _TNAME = "CRM_TASK_RESULT";
        public static readonly string _STCREATE = "CREATE TABLE CRM_TASK_RESULT " +
                "(ID INTEGER PRIMARY KEY ASC, ID_CAMPAIGN INTEGER, ID_ACTION INTEGER, ID_RESULT INTEGER, ID_ACTION_RESULT INTEGER, C_DESC VARCHAR(6000) );";

        private int _id, _idCampaign, _idAction, _idResult, _idActionResult;
        private string _desc;


        public int ID {
            get { return _id; }
            set { _id = value; }
        }

        public int Campaign {
            get { return _idCampaign; }
            set { _idCampaign = value; }
        }

        public int Action {
            get { return _idAction; }
            set { _idAction = value; }
        }

        public int Result {
            get { return _idResult; }
            set { _idResult = value; }
        }

        public int ActionResult {
            get { return _idActionResult; }
            set { _idActionResult = value; }
        }

        public string Description {
            get { return _desc; }
            set { _desc = value; }
        }

        //MÉTODOS
        public CRMTaskResult save() {
            // Only Description is stripped of single and double quotes, and a null Description
            // throws before the insert. Errors are shown with a TaskResult prefix and logged but
            // not rethrown, so the caller gets this object back either way. Each call adds a row,
            // with no check for an existing one.
            try {
                Dictionary<String, String> data = new Dictionary<string, string>();
                data.Add("ID_CAMPAIGN", Campaign.ToString());
                data.Add("ID_ACTION", Action.ToString());
                data.Add("ID_RESULT", Result.ToString());
                data.Add("ID_ACTION_RESULT", ActionResult.ToString());
                data.Add("C_DESC", Description.Replace("'", "").Replace("\"", ""));

                // ID is not in the column map, so SQLite assigns the row ID itself and the ID set
                // by convertValrelinTaskResult is not stored.
                new SQLiteDatabase().Insert(_TNAME, data);
            } catch (Exception e) {
                MessageBox.Show("TaskResult: The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + ((e.InnerException!=null)? e.InnerException.ToString():""));
            }
            return this;
        }

        /// <summary>
        /// Both IDs must match. Failures are shown and logged, and the rows read so far are
        /// returned.
        /// </summary>
        public static List<CRMTaskResult> loadResults(int idCampaign, int idAction) {
            List<CRMTaskResult> lt = new List<CRMTaskResult>();
            try {
                String sql = "SELECT * FROM " + _TNAME;
                sql += " WHERE ID_CAMPAIGN = " + idCampaign;
                sql += " AND ID_ACTION = " + idAction;

                DataTable dt = new SQLiteDatabase().GetDataTable(sql);
                foreach (DataRow row in dt.Rows) {
                    lt.Add(convertDataRowToCRMTaskResult(row));
                }
            } catch (Exception e) {
                MessageBox.Show("TaskResult: The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + ((e.InnerException != null) ? e.InnerException.ToString() : ""));
            }
            return lt;
        }

        /// <summary>
        /// Campaign and Action come from idCampaing and idAction; ID is taken from
        /// AddinHelper.getNextID for this table.
        /// </summary>
        public static CRMTaskResult convertValrelinTaskResult(CRMOutlook.model.taskResult tr) {
            return new CRMTaskResult {
                ID = AddinHelper.getNextID(_TNAME),
                Campaign = tr.idCampaing,
                Action = tr.idAction,
                Result = tr.idResult,
                ActionResult = tr.idActionResult,
                Description = tr.cDesc
            };
        }

        /// <summary>
        /// A NULL in any integer column becomes an empty string and makes Convert.ToInt32 throw,
        /// which loadResults catches.
        /// </summary>
        private static CRMTaskResult convertDataRowToCRMTaskResult(DataRow row) {
            return new CRMTaskResult {
                ID = Convert.ToInt32(row["ID"].ToString()),
                Campaign = Convert.ToInt32(row["ID_CAMPAIGN"].ToString()),
                Action = Convert.ToInt32(row["ID_ACTION"].ToString()),
                Result = Convert.ToInt32(row["ID_RESULT"].ToString()),
                ActionResult = Convert.ToInt32(row["ID_ACTION_RESULT"].ToString()),
                Description = row["C_DESC"].ToString()
            };
        }

        /// <summary>
        /// Removes every row for the pair, matching the filter loadResults uses. There is no try
        /// block, so a failed delete reaches the caller.
        /// </summary>
        public static void deleteTaskResult(int idCampaign, int idAction) {
            string sql = " ID_CAMPAIGN = " + idCampaign+ " AND ID_ACTION = " + idAction;

            new SQLiteDatabase().Delete(_TNAME, sql);
        }
        
        
    }
}
