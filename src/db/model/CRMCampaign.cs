/*
 * Keeps a local copy of CRM campaigns in CRM_CAMPAIGN. convertValrelinCampaign maps a campaign
 * object from CRMOutlook.model into a CRMCampaign, and save inserts it. loadCampaigns reads every
 * stored row back. Failures in save and loadCampaigns are logged and shown to the user rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using CRMOutlook.model;

namespace CRMOutlook.db.model
{
    class CRMCampaign
    {
        private int    _id;
        private int _idCRM;
        private string _name;

        public static readonly string _TNAME = "CRM_CAMPAIGN";
        /// <summary>
        /// ID_CRM is declared VARCHAR(50) while IDCRM is an int; convertDataRowToCRMCampaign parses
        /// it with Convert.ToInt32, so a non-numeric value there stops loadCampaigns with an error
        /// message.
        /// </summary>
        public static readonly string _STCREATE = 
            "CREATE TABLE " + _TNAME + " (" +
            "ID INTEGER PRIMARY KEY ASC, " +
            "ID_CRM VARCHAR(50), "+
            "C_NAME VARCHAR(640)"+
            ");";

        public int ID
        { 
            get {return _id;}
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

        /// <summary>
        /// Leaves ID out of the insert, so the database picks the key itself; the ID set by
        /// convertValrelinCampaign is not written. Each call adds a new row.
        /// </summary>
        public CRMCampaign save()
        {
            try
            {
                Dictionary<String, String> campaigns = new Dictionary<String, String>();
                campaigns.Add("ID_CRM", this.IDCRM.ToString());
                // Single quotes in the name become spaces, e.g. O'Brien Launch is stored as O
                // Brien Launch. A null Name throws here and is caught below with no row inserted.
                campaigns.Add("C_NAME", this.Name.Replace("'"," "));

                new SQLiteDatabase().Insert(_TNAME, campaigns);
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            // Returns this whether or not the insert succeeded.
            return this;
        }

        public static List<CRMCampaign> loadCampaigns()
        {
            List<CRMCampaign> lst = new List<CRMCampaign>();

            try
            {
                DataTable datTabela = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME);

                foreach (DataRow row in datTabela.Rows)
                {
                    lst.Add(convertDataRowToCRMCampaign(row));
                }

            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            // On error the list holds only the rows converted before the failure.
            return lst;
        }

        /// <summary>
        /// Maps a campaign received from the server to a local one.
        /// </summary>
        public static CRMCampaign convertValrelinCampaign(campaign camp)
        {
            CRMCampaign crmCamp = new CRMCampaign();

            // This ID lives only on the returned object; once the campaign is saved and reloaded,
            // ID comes from the database row and may differ.
            crmCamp.ID = AddinHelper.getNextID(_TNAME);
            crmCamp.IDCRM = camp.idCRM;
            crmCamp.Name = camp.cName;
    
            return crmCamp;
        }

        
        private static CRMCampaign convertDataRowToCRMCampaign(DataRow row)
        {
            CRMCampaign camp = new CRMCampaign();

            // Both IDs are parsed from text, so a null column gives an empty string and a
            // FormatException.
            camp.ID = Convert.ToInt32(row["ID"].ToString());
            camp.IDCRM = Convert.ToInt32(row["ID_CRM"].ToString());
            camp.Name = row["C_NAME"].ToString();            

            return camp;
        }
    }
}
