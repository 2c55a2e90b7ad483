/*
 * Keeps name/value preferences in CRM_PREFERENCE, looked up by name. getPreference finds a
 * preference by its trimmed name. save uses that lookup to choose between updating the found row
 * by its ID and inserting a new one, so a name that the lookup finds is updated rather than added
 * again. convertValrelinPreference maps a preference object from CRMOutlook.model, reusing the
 * stored record when the name already exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Reflection;
using System.Windows.Forms;
using CRMOutlook.model;

namespace CRMOutlook.db.model
{
    class CRMPreference
    {
        private int _id;
        private string _name;
        private string _value;

        public static readonly string _TNAME = "CRM_PREFERENCE";
        /// <summary>
        /// PVALUE allows up to 4000 characters and PNAME up to 160.
        /// </summary>
        public static readonly string _STCREATE = 
            "CREATE TABLE " + _TNAME + " (" +
            "ID INTEGER PRIMARY KEY ASC, " +
            "PNAME VARCHAR(160), "+
            "PVALUE VARCHAR(4000)"+
            ");";

        public int ID
        { 
            get {return _id;}
            set { _id = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public CRMPreference save()
        {
            try
            {
                Dictionary<String, String> pref = new Dictionary<String, String>();
                pref.Add("PNAME", this.Name);
                pref.Add("PVALUE", this.Value);

                // If the lookup fails, getPreference shows an error and returns null, and save
                // then inserts a new row.
                CRMPreference cur = getPreference(this.Name);

                // The update uses cur.ID from the stored row, and the insert sends no ID at all,
                // so the ID on this object is never written.
                if (cur != null)
                {
                    //encontrou, dá update
                    new SQLiteDatabase().Update(_TNAME, pref, "ID = " + cur.ID);
                
                }
                else
                {
                    //não encontrou, salva novo
                    new SQLiteDatabase().Insert(_TNAME, pref);
                }
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            return this;
        }

        public static CRMPreference convertValrelinPreference(preference pref)
        {
            // A stored record keeps its ID and only gets its name and value overwritten; a new one
            // gets an ID from getNextID, which save does not write.
            CRMPreference crmPref = getPreference(pref.cName);

            if (crmPref == null) // se não encontrou na base local, cria o CRMPreference
            {
                crmPref = new CRMPreference();
                crmPref.ID = AddinHelper.getNextID(_TNAME);
            }

            crmPref.Name = pref.cName;
            crmPref.Value = pref.cDesc;
    
            return crmPref;
        }

        public static CRMPreference getPreference(string name){
            CRMPreference pref = null;

            try
            {
                // The name is trimmed and single quotes are doubled, e.g. user's view becomes
                // 'user''s view' in the query. A null name throws on Trim and ends in the catch
                // with a null result.
                DataTable datTabela = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME + " WHERE PNAME = '" + name.Trim().Replace("'", "''") +"'");

                // If several rows share the name, the last one returned wins.
                foreach (DataRow row in datTabela.Rows)
                {
                    pref = convertDataRowToCRMPreference(row);
                }
                return pref;
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("Erro ao recuperar o parâmetro "+name+":\n\n" + e.Message.ToString() + "\n\n");
                // On error pref is still null, so callers treat a failed lookup as not found.
                return pref;
            }
        }

        private static CRMPreference convertDataRowToCRMPreference(DataRow row)
        {
            CRMPreference pref = new CRMPreference();

            // The ID is parsed from text; a null column gives an empty string and a
            // FormatException, caught by getPreference.
            pref.ID = Convert.ToInt32(row["ID"].ToString());
            pref.Name = row["PNAME"].ToString();
            pref.Value = row["PVALUE"].ToString();            

            return pref;
        }
    }
}
