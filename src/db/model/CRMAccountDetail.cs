/*
 * Keeps labelled detail values for CRM accounts in a CRM_ACCOUNT_DETAIL table, where each row is
 * identified by ID_CRM plus label. convertValrelinAccountDetail turns a CRM detail record into an
 * object and reuses the stored row with the same label when the record is not new. save then
 * passes the DBManager an insert or an update. loadDetails and getDetailByLabel read rows back
 * through convertDataRowToCRMAccountDetail. Errors are logged and shown in a message box, but only
 * getDetailByLabel rethrows them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;

namespace CRMOutlook.db.model
{
    class CRMAccountDetail
    {
        public static readonly string _TNAME = "CRM_ACCOUNT_DETAIL";
        public static readonly string _STCREATE =
            "CREATE TABLE CRM_ACCOUNT_DETAIL " +
            "(ID INTEGER PRIMARY KEY ASC, " +
            "ID_CRM INTEGER, " +
            "CLABEL VARCHAR(160), " +
            "CVALUE VARCHAR(400));";
        /// <summary>
        /// _name maps to CLABEL and _value maps to CVALUE. These setters do no normalization, so
        /// null values can reach save, which stores them as "".
        /// </summary>
        int _id;
        int _idCRM;
        String _name;
        String _value;

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public int IDCRM
        {
            get { return _idCRM; }
            set { _idCRM = value; }
        }
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public String Value
        {
            get { return _value; }
            set { _value = value; }
        }
        /// <summary>
        /// An update is issued only when isNewAccount is false and a row with this label and ID_CRM
        /// exists. Otherwise an insert is issued, so true can store a second row under the same
        /// label. Errors are shown but not rethrown, and this is returned either way.
        /// </summary>
        public CRMAccountDetail save(Boolean isNewAccount, DBManager manager)
        {
            try
            {
                CRMAccountDetail cd = null;
                Dictionary<String, String> values = new Dictionary<string, string>();
                values.Add("ID_CRM", this.IDCRM + "");
                if (this.Name != null && this.Name.Length > 0)
                {
                    values.Add("CLABEL", this.Name.Replace("'", " "));
                }
                else
                {
                    values.Add("CLABEL", "");
                }
                if (this.Value != null && this.Value.Length > 0)
                {
                    values.Add("CVALUE", this.Value.Replace("'", " "));
                }
                else
                {
                    values.Add("CVALUE", "");
                }
                if (!isNewAccount)
                {
                    // A null Name makes getDetailByLabel return null without querying, which leads
                    // to an insert.
                    cd = getDetailByLabel(this.Name, this.IDCRM + "");
                }
                if (cd != null)
                    manager.addUpdateCommand(CRMAccountDetail._TNAME, values, "ID = " + cd.ID);
                else
                    manager.addInsertCommand(CRMAccountDetail._TNAME, values);
            }
            catch (Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
            }
            return this;
        }
        /// <summary>
        /// Returns all rows for the id, or an empty list when there are none. After a failure the
        /// error is shown and whatever was collected before it is returned.
        /// </summary>
        public static List<CRMAccountDetail> loadDetails(int idCRM)
        {
            List<CRMAccountDetail> accountsFound = new List<CRMAccountDetail>();
            try
            {
                DataTable results = new SQLiteDatabase().GetDataTable(
                    "SELECT * FROM " + _TNAME + " WHERE ID_CRM = " + idCRM);
                foreach (DataRow r in results.Rows)
                {
                    accountsFound.Add(convertDataRowToCRMAccountDetail(r));
                }
            }
            catch (Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
            }
            return accountsFound;
        }
        /// <summary>
        /// A new record gets its ID from getNextID when ID is 0, and otherwise uses the given ID.
        /// An existing record reuses the stored row with the same label and ID_CRM. When that row
        /// is missing, the result is a fresh object with ID 0, which save will insert.
        /// </summary>
        public static CRMAccountDetail convertValrelinAccountDetail(Boolean isNewRecord, CRMOutlook.model.accountDetail det, int ID)
        {
            CRMAccountDetail crmDetail = null;
            if (isNewRecord)
            {
                crmDetail = new CRMAccountDetail();
                if (ID == 0)
                {
                    crmDetail.ID = AddinHelper.getNextID(CRMAccountDetail._TNAME);
                }
                else
                {
                    crmDetail.ID = ID;
                }
            }
            else
            {
                crmDetail = getDetailByLabel(det.cLabel, det.idCRM);
            }
            if (crmDetail == null)
                crmDetail = new CRMAccountDetail();
            // A null CRM id is stored as -1, while getDetailByLabel converts the same null to 0,
            // so the lookup and the stored value differ for such records.
            if (det.idCRM != null)
                crmDetail.IDCRM = Convert.ToInt32(det.idCRM);
            else
                crmDetail.IDCRM = -1;
            if (det.cLabel != null)
            {
                crmDetail.Name = det.cLabel.Replace("'", " ");
            }
            else
            {
                crmDetail.Name = "";
            }
            if (det.cValue != null)
            {
                crmDetail.Value = det.cValue.Replace("'", " ");
            }
            else
            {
                crmDetail.Value = "";
            }
            return crmDetail;
        }
        /// <summary>
        /// A null label returns null without querying. Apostrophes are replaced to match the way
        /// save stored the label. If several rows share the label and ID_CRM, the loop keeps the
        /// last one.
        /// </summary>
        public static CRMAccountDetail getDetailByLabel(String label, String idCRM)
        {
            CRMAccountDetail accountFound = null;
            if (label != null)
            {
                label = label.Replace("'", " ");
            }
            else
            {
                return null;
            }
            try
            {
                String strSQL = "SELECT * FROM " + _TNAME + " WHERE CLABEL = '" + label + "' AND ID_CRM = " + Convert.ToInt32(idCRM);
                DataTable results = new SQLiteDatabase().GetDataTable(strSQL);
                foreach (DataRow r in results.Rows)
                {
                    accountFound = convertDataRowToCRMAccountDetail(r);
                }
                return accountFound;
            }
            catch (Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
                // A bare throw passes on the original exception with its stack trace after it has
                // been logged and shown.
                throw;
            }
        }
        /// <summary>
        /// The column names must match _STCREATE, and a NULL ID or ID_CRM makes Convert.ToInt32
        /// throw FormatException.
        /// </summary>
        static CRMAccountDetail convertDataRowToCRMAccountDetail(DataRow r)
        {
            CRMAccountDetail det = new CRMAccountDetail();
            det.ID = Convert.ToInt32(r["ID"].ToString());
            det.IDCRM = Convert.ToInt32(r["ID_CRM"].ToString());
            det.Name = r["CLABEL"].ToString();
            det.Value = r["CVALUE"].ToString();
            return det;
        }
    }
}
