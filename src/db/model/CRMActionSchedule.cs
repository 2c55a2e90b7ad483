/*
 * Keeps scheduled email actions in CRM_ACTION_SCHEDULE, one row per action with campaign, type,
 * subject and attachment flag, and ties recipient rows in CRMActionEmailSchedule to them by ID.
 * scheduleTask builds an action with a new ID, and save inserts it. saveContacts stores each
 * recipient under that same ID, so the ID must be assigned before contacts are saved.
 * loadSchedules reads all actions, loadContacts turns one action's recipients into mailAction
 * objects, and deleteContacts removes them by ID_ACTION. Most methods log errors and show them
 * instead of throwing.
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
    class CRMActionSchedule
    {
        private int _id;
        private int _idCampaign;
        private int _iType;
        private bool _hasAttachment;
        private string _subject;

        /// <summary>
        /// As with the recipient class, ID is hidden from property-bound views.
        /// </summary>
        [Browsable(false)]        
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public int Campaign
        {
            get { return _idCampaign; }
            set { _idCampaign = value; }
        }

        public int Type
        {
            get { return _iType; }
            set { _iType = value; }
        }

        public bool HasAttachment
        {
            get { return _hasAttachment; }
            set { _hasAttachment = value; }
        }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public static readonly string _TNAME = "CRM_ACTION_SCHEDULE";
        /// <summary>
        /// HAS_ATTACHMENT holds 1 or 0 as written by save; convertDataRowToCRMActionSchedule reads
        /// it back as false only for "0".
        /// </summary>
        public static readonly string _STCREATE =
            "CREATE TABLE " + _TNAME + " (" +
            "ID INTEGER PRIMARY KEY ASC, " +
            "ID_CAMPAIGN INTEGER, " +
            "I_TYPE INTEGER(1), " +
            "HAS_ATTACHMENT INTEGER(1), " +
            "C_SUBJECT VARCHAR(1000)" +
            ");";

        public CRMActionSchedule save()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init.");   

            try
            {
                Dictionary<String, String> values = new Dictionary<String, String>();
                // save never assigns an ID itself; it must already be set, as scheduleTask does,
                // or an object made with new CRMActionSchedule() is inserted with ID 0.
                values.Add("ID", this.ID.ToString());
                values.Add("ID_CAMPAIGN", this.Campaign.ToString());
                values.Add("I_TYPE", this.Type.ToString());
                // Single and double quotes are removed from the subject, e.g. He said "Hi" isn't
                // is stored as He said Hi isnt. A null Subject throws here, the catch runs and no
                // row is inserted.
                values.Add("C_SUBJECT", this.Subject.Replace("'","").Replace("\"",""));
                values.Add("HAS_ATTACHMENT", (this.HasAttachment?1:0).ToString());

                new SQLiteDatabase().Insert(_TNAME, values);
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");   

            return this;
        }

        /// <summary>
        /// Builds an unsaved action; nothing is written until save. The ID fetched here is the one
        /// saveContacts later hands to each recipient.
        /// </summary>
        public static CRMActionSchedule scheduleTask(int iCamp, int iType, string subject, bool hasAttachment = false)
        {
            CRMActionSchedule sch = new CRMActionSchedule();

            sch.ID = AddinHelper.getNextID(_TNAME);
            sch.Campaign = iCamp;
            sch.Type = iType;
            sch.Subject = subject;
            sch.HasAttachment = hasAttachment;
    
            return sch;
        }

        public void saveContacts(List<CRMActionEmailSchedule> contacts)
        {
            // Each recipient's save inserts its own row with its own new ID and catches its own
            // errors, so one failure does not stop the loop; a null list throws, as there is no
            // try block here.
            foreach(CRMActionEmailSchedule cont in contacts){
                cont.save(this.ID);
            }            
        }

        public static List<CRMActionSchedule> loadSchedules()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init.");   
            
            List<CRMActionSchedule> lst = new List<CRMActionSchedule>();

            try
            {
                // There is no ORDER BY, so rows come in whatever order the database returns them.
                DataTable datTabela = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME);

                foreach (DataRow row in datTabela.Rows)
                {
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Row: " + row.ToString());   
                    lst.Add(convertDataRowToCRMActionSchedule(row));
                }

            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");   

            return lst;
        }

        public CRMOutlook.model.mailAction[] loadContacts()
        {
            // Only each recipient's email is copied into the mailAction; IDCRM and the recipient
            // ID are dropped. The array has one slot per stored row, e.g. three recipients give a
            // mailAction of length 3.
            List <CRMActionEmailSchedule> lst = CRMActionEmailSchedule.loadContacts(this.ID);
            CRMOutlook.model.mailAction[] act = new CRMOutlook.model.mailAction[lst.Count];
            int i = 0;
            foreach (CRMActionEmailSchedule em in lst)
            {

                CRMOutlook.model.mailAction actm = new CRMOutlook.model.mailAction();
                actm.cEmail = em.Email;
                act[i] = actm;
                i++;

            }
            return act;
        }

        public void deleteContacts()
        {
            // Removes every recipient row linked to this action, while the action row itself
            // stays. No try block, so database errors reach the caller.
            new SQLiteDatabase().Delete(CRMActionEmailSchedule._TNAME, "ID_ACTION = " + this.ID);
        }        

        public static bool hasActionSchedules()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init.");   

            bool found = false;

            try
            {
                // LIMIT 1 keeps the check to one row however many actions are stored; only
                // existence matters.
                DataTable datTabela = new SQLiteDatabase().GetDataTable("SELECT ID FROM " + _TNAME + " LIMIT 1");

                found = datTabela.Rows.Count > 0;

                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");   

                return found;

            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");   
                // found is still false here, so a failed query reads the same as an empty table.
                return found;
            }
        }

        private static CRMActionSchedule convertDataRowToCRMActionSchedule(DataRow row)
        {
            CRMActionSchedule sch = new CRMActionSchedule();

            // A null ID column becomes an empty string and throws FormatException, ending
            // loadSchedules in its catch block.
            sch.ID = Convert.ToInt32(row["ID"].ToString());
            sch.Campaign = Convert.ToInt32(row["ID_CAMPAIGN"].ToString());
            sch.Type = Convert.ToInt32(row["I_TYPE"].ToString());
            sch.Subject = row["C_SUBJECT"].ToString();
            // Any text other than "0" maps to true, including "1" and the empty string from a null
            // column.
            sch.HasAttachment = (row["HAS_ATTACHMENT"].ToString() == "0" ? false : true);

            return sch;
        }

    }
}
