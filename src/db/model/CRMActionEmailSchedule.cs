/*
 * Stores and reads the email recipients attached to a scheduled action, one row each in
 * CRM_ACTION_EMAIL_SCHEDULE. A recipient is built with an email and a CRM id. Calling
 * save(idAction) then gives it a fresh ID, links it to the action and inserts the row.
 * loadContacts later reads back every row for one action id through
 * convertDataRowToCRMActionEmailSchedule. Errors in either path are logged and shown in a message
 * box rather than thrown, so callers still get the object or a list back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Reflection;
using System.Windows.Forms;
using CRMOutlook.model;
using System.ComponentModel;

namespace CRMOutlook.db.model
{
    class CRMActionEmailSchedule
    {
        private int _id;
        private int _idCRM;
        private int _idAction;
        private string _email;

        [Browsable(false)]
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

        public int Action
        {
            get { return _idAction; }
            set { _idAction = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public static readonly string _TNAME = "CRM_ACTION_EMAIL_SCHEDULE";
        /// <summary>
        /// ID_ACTION holds the ID of the owning CRM_ACTION_SCHEDULE row;
        /// CRMActionSchedule.saveContacts and deleteContacts both use it as the link.
        /// </summary>
        public static readonly string _STCREATE =
            "CREATE TABLE " + _TNAME + " (" +
            "ID INTEGER PRIMARY KEY ASC, " +
            "ID_ACTION INTEGER, " +
            "ID_CRM INTEGER, " +
            "C_EMAIL VARCHAR(400)" +
            ");";

        /// <summary>
        /// The defaults let convertDataRowToCRMActionEmailSchedule create an empty instance and
        /// fill it from the row; ID and Action stay 0 until save or the row mapping sets them.
        /// </summary>
        public CRMActionEmailSchedule(string email = "", int idCRM = 0)
        {
            this.Email = email;
            this.IDCRM = idCRM;
        }

        public CRMActionEmailSchedule save(int idAction)
        {
            try
            {
                Dictionary<String, String> values = new Dictionary<String, String>();
                // The ID is taken at save time, so each call to save gives this object a new ID
                // and inserts another row, even if it was saved before.
                this.ID = AddinHelper.getNextID(_TNAME);
                this.Action = idAction;
                values.Add("ID", this.ID.ToString());
                values.Add("ID_CRM", this.IDCRM.ToString());
                values.Add("C_EMAIL", this.Email);
                values.Add("ID_ACTION", this.Action.ToString());

                new SQLiteDatabase().Insert(_TNAME, values);
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            // Returns this even when the insert failed, so ID and Action can be set without a
            // matching row.
            return this;
        }

        public static List<CRMActionEmailSchedule> loadContacts(int ID)
        {
            List<CRMActionEmailSchedule> lst = new List<CRMActionEmailSchedule>();

            try
            {
                // The parameter is an action ID, not a recipient ID; an action with no recipients
                // yields an empty list.
                DataTable datTabela = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME + " WHERE ID_ACTION = " + ID);

                foreach (DataRow row in datTabela.Rows)
                {
                    lst.Add(convertDataRowToCRMActionEmailSchedule(row));
                }

            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            return lst;
        }

        private static CRMActionEmailSchedule convertDataRowToCRMActionEmailSchedule(DataRow row)
        {
            CRMActionEmailSchedule sch = new CRMActionEmailSchedule();

            // Values pass through ToString first, so a null column becomes an empty string and
            // Convert.ToInt32 throws FormatException, which loadContacts catches.
            sch.ID = Convert.ToInt32(row["ID"].ToString());
            sch.IDCRM = Convert.ToInt32(row["ID_CRM"].ToString());
            sch.Action = Convert.ToInt32(row["ID_ACTION"].ToString());
            sch.Email = row["C_EMAIL"].ToString();
            

            return sch;
        }
    }
}
