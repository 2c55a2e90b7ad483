/*
 * Keeps CRM contact groups in the local SQLite table CRM_PUBLIC and rebuilds them as Outlook
 * distribution lists. A row with IS_PUBLIC set to 1 is a group, and rows whose ID_PUBLIC equals a
 * group's ID_CRM are its members. save hands one row to a DBManager. loadPublics and
 * loadPublicDetail read groups and members back through convertDataRowToCRMPublic. createDistLists
 * ties these together: for each group it deletes any same-named list in the Outlook Contacts
 * folder, then creates a new list and adds each member's e-mail as a recipient.
 */
using CRMOutlook.db.model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CRMOutlook.db.model {
    class CRMPublic {
        //Campos da tabela do CRMPublics
        static readonly string _TNAME = "CRM_PUBLIC";
        /// <summary>
        /// ID is the SQLite row key. ID_PUBLIC on a member row holds the ID_CRM of its group row,
        /// which is how loadPublicDetail finds members.
        /// </summary>
        public static readonly string _STCREATE = "CREATE TABLE CRM_PUBLIC " +
                "(ID INTEGER PRIMARY KEY ASC, ID_CRM INTEGER, ID_PUBLIC INTEGER, C_NAME VARCHAR(160), C_EMAIL VARCHAR(400), IS_PUBLIC INTEGER(1) );";



        private int _id, _idCRM, _idFather;
        private string _name, _email;
        private bool _isPublic;



        //Propriedades
        public int ID {
            get { return _id; }
            set { _id = value; }
        }

        public int IDCRM {
            get { return _idCRM; }
            set { _idCRM = value; }
        }

        public int PublicID {
            get { return _idFather; }
            set { _idFather = value; }
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public string Email {
            get { return _email; }
            set { _email = value; }
        }

        public bool Public {
            get { return _isPublic; }
            set { _isPublic = value; }
        }


        //Métodos
        public CRMPublic save(DBManager manager) {
            // The column map leaves out ID, so the database assigns the row key. Only Name loses
            // single and double quotes; Email goes in as given. Any failure, a null Name included,
            // is logged, shown in a message box and rethrown.
            try {
                Dictionary<String, String> data = new Dictionary<string, string>();
                data.Add("ID_CRM", IDCRM.ToString());
                data.Add("C_NAME", Name.Replace("'", "").Replace("\"", ""));
                data.Add("C_EMAIL", Email);
                data.Add("IS_PUBLIC", Public ? "1" : "0");
                data.Add("ID_PUBLIC", PublicID.ToString());

                // save only ever adds an insert, with no lookup of an existing row for the same
                // group or member.
                manager.addInsertCommand(_TNAME, data);
            } catch (Exception e) {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + ((e.InnerException != null) ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
                throw;
            }
            return this;
        }

        public static void dropTable() {
            AddinHelper.dropTable(_TNAME, _STCREATE);
        }

        /// <summary>
        /// Reads only group rows, sorted by C_NAME without regard to letter case. On a failure the
        /// error is logged and shown, not thrown, and the rows converted so far are returned, so
        /// callers get an empty or partial list instead of an exception.
        /// </summary>
        public static List<CRMOutlook.db.model.CRMPublic> loadPublics() {
            List<CRMPublic> lt = new List<CRMPublic>();
            try {
                DataTable dt = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME + " WHERE IS_PUBLIC = 1 ORDER BY C_NAME COLLATE NOCASE ");
                foreach (DataRow row in dt.Rows) {
                    lt.Add(convertDataRowToCRMPublic(row));
                }
            } catch (Exception e) {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + ((e.InnerException != null) ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            return lt;
        }

        /// <summary>
        /// Matches ID_PUBLIC whatever IS_PUBLIC holds. createDistLists passes a group's IDCRM, so a
        /// group with ID_CRM 7 gets every row whose ID_PUBLIC is 7. Errors are swallowed as in
        /// loadPublics.
        /// </summary>
        public static List<CRMPublic> loadPublicDetail(int idCRM) {
            List<CRMPublic> lt = new List<CRMPublic>();
            try {
                DataTable dt = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME + " WHERE ID_PUBLIC = " + idCRM.ToString() + " ORDER BY C_NAME COLLATE NOCASE");
                foreach (DataRow row in dt.Rows) {
                    lt.Add(convertDataRowToCRMPublic(row));
                }
            } catch (Exception e) {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + ((e.InnerException != null) ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            return lt;
        }

        /// <summary>
        /// Trims the name and doubles any single quote before placing it in the literal. It then
        /// reports whether any row, group or member, has exactly that C_NAME. A failed query is
        /// logged and shown and reads as false, the same as no match.
        /// </summary>
        public static bool isCRMPublic(string name) {
            try {
                DataTable dt = new SQLiteDatabase().GetDataTable("SELECT ID FROM " + _TNAME + " WHERE C_NAME = '" + name.Trim().Replace("'", "''") + "' LIMIT 1");
                return (dt.Rows.Count > 0);
            } catch (Exception e) {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + ((e.InnerException != null) ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
                return false;
            }
        }

        /// <summary>
        /// Builds a CRMPublic from a CRMOutlook.model.@public with the ID the caller gives;
        /// idFather becomes PublicID.
        /// </summary>
        public static CRMPublic convertValrelinPublic(CRMOutlook.model.@public pb, int ID) {
            return new CRMPublic {
                ID = ID,
                IDCRM = Convert.ToInt32(pb.idCRM),
                Name = pb.cName,
                Email = pb.cEmail,
                Public = pb.isPublic,
                PublicID = pb.idFather
            };
        }

        /// <summary>
        /// Every integer column goes through ToString and Convert.ToInt32, so a NULL, which becomes
        /// an empty string, throws a FormatException that the calling loader catches. IS_PUBLIC is
        /// false only for the exact text 0; 1, an empty value or any other text reads as true.
        /// </summary>
        private static CRMPublic convertDataRowToCRMPublic(DataRow row) {
            return new CRMPublic {
                ID = Convert.ToInt32(row["ID"].ToString()),
                IDCRM = Convert.ToInt32(row["ID_CRM"].ToString()),
                Name = row["C_NAME"].ToString(),
                Email = row["C_EMAIL"].ToString(),
                Public = ((row["IS_PUBLIC"].ToString() == "0") ? false : true),
                PublicID = Convert.ToInt32(row["ID_PUBLIC"].ToString())
            };
        }

        /// <summary>
        /// Any failure is logged with the full exception and rethrown, and groups handled before it
        /// stay as they were changed. If the failure strikes between deleting a list and saving its
        /// replacement, that group is left with no list. Because loadPublics and loadPublicDetail
        /// swallow their own errors, a database failure shows up as no groups processed or as a
        /// list saved with no members.
        /// </summary>
        public static void createDistLists() {
            try {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Init");
                List<CRMPublic> publics = loadPublics();

                // OfType is deferred, so DLList is a query over the Contacts folder items, not a
                // snapshot; each ToList below enumerates the folder again.
                var DLList = AddinHelper.Application.Session
                    .GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts)
                    .Items.OfType<Outlook.DistListItem>();

                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "LoadPublics() ok.");

                foreach (CRMPublic pub in publics) {
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "pub: " + pub.Name);
                    Outlook.DistListItem local_dl = null;

                    // Taking the list afresh for each group means lists deleted or saved for
                    // earlier groups are seen. If two groups share a name, the second pass deletes
                    // the list just made for the first. The deletions run over this copy rather
                    // than over the live folder items.
                    var listDL = DLList.ToList();
                    foreach (Outlook.DistListItem i_dl in listDL) {
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, i_dl.ToString());
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "DLName: " + i_dl.DLName);
                        // The match is on the exact, case-sensitive DLName; every list with that
                        // name is deleted.
                        if (i_dl.DLName == pub.Name) {
                            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Delete local pub");
                            local_dl = i_dl;
                        }

                        // local_dl is reset after each delete, so only the item that matched on
                        // this pass is deleted.
                        if (local_dl != null) {
                            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Delete local pub init");
                            local_dl.Delete();
                            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Delete local pub ok");
                            local_dl = null;
                        }
                    }

                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Create pub");
                    // A new list is created for every group, whether or not one was deleted. It
                    // only gets its name here and is saved once all members are added.
                    Outlook.DistListItem newDL = AddinHelper.Application
                        .CreateItem(Outlook.OlItemType.olDistributionListItem) as Outlook.DistListItem;
                    newDL.DLName = pub.Name;
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Create pub ok");

                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Load pub details");
                    List<CRMPublic> pub_detail = loadPublicDetail(pub.IDCRM);
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Load pub details ok");
                    foreach (CRMPublic pub_contact in pub_detail) {
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Create recipient");
                        // Each member's e-mail becomes a recipient, and AddMember is called
                        // whatever Resolve returns.
                        Outlook.Recipient recp = AddinHelper.Application.Session.CreateRecipient(pub_contact.Email);
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Create recipient ok");
                        recp.Resolve();
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Resolve ok");
                        newDL.AddMember(recp);
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "AddMember ok");
                    }


                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Save");
                    newDL.Save();
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Save ok");
                }
            } catch (Exception e) {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.ToString());
                throw e;
            }
        }
    }
}
