/*
 * Plain data contracts for a serializer such as DataContractSerializer or
 * DataContractJsonSerializer, grouped by region. Each record class has a matching response wrapper
 * that pairs an int total with an items array. Only the members marked DataMember are read or
 * written. Where no Name is given, the property name is the wire key, so renaming a property
 * changes the payload it maps to. Members missing from a payload keep their defaults: null for
 * strings and arrays, 0 for ints, false for bools.
 */
namespace CRMOutlook.model
{

    using System.Runtime.Serialization;

    #region accounts

    /// <summary>
    /// Every field, identifiers and phone numbers included, is a string, so values keep whatever
    /// text the payload carries.
    /// </summary>
    [DataContract]
    public class account
    {
        [DataMember]
        public string cCompany { get; set; }

        [DataMember]
        public string email1 { get; set; }

        [DataMember]
        public string email2 { get; set; }
        [DataMember]
        public string fullName { get; set; }

        /// <summary>
        /// idCRM is a string here but an int in campaign, so copying one to the other needs a
        /// conversion.
        /// </summary>
        [DataMember]
        public string idCRM { get; set; }

        [DataMember]
        public string idCompany { get; set; }

        [DataMember]
        public string idERP { get; set; }

        [DataMember]
        public string pType { get; set; }

        [DataMember]
        public string phone1 { get; set; }

        [DataMember]
        public string phone2 { get; set; }

        [DataMember]
        public string tPhone1 { get; set; }

        [DataMember]
        public string tPhone2 { get; set; }
    }

    /// <summary>
    /// Nothing ties total to items.Length, so callers should not assume they are equal.
    /// </summary>
    [DataContract]
    public class accountsResponse
    {
        [DataMember]
        public int total { get; set; }
        [DataMember]
        public account[] items { get; set; }
    }

    /// <summary>
    /// One label and value pair per instance, keyed by idCRM, so a single account can be spread
    /// over several entries in the items array.
    /// </summary>
    [DataContract]
    public class accountDetail
    {
        [DataMember]
        public string idCRM { get; set; }
        [DataMember]
        public string cLabel { get; set; }
        [DataMember]
        public string cValue { get; set; }
    }

    [DataContract]
    public class accountsDetailsResponse
    {
        [DataMember]
        public int total { get; set; }
        [DataMember]
        public accountDetail[] items { get; set; }
    }

    #endregion accounts

    #region campaign

    [DataContract]
    public class campaign
    {
        /// <summary>
        /// A payload without idCRM gives 0, which looks the same as a real id of 0.
        /// </summary>
        [DataMember]
        public int idCRM { get; set; }

        [DataMember]
        public string cName { get; set; }
    }

    [DataContract]
    public class campaignsResponse
    {
        [DataMember]
        public int total { get; set; }

        [DataMember]
        public campaign[] items { get; set; }
    }
    #endregion campaign

    #region closetask

    /// <summary>
    /// idResult is an int, so a payload that omits it yields 0.
    /// </summary>
    [DataContract]
    public class closeTask
    {
        [DataMember]
        public int idResult { get; set; }
        [DataMember]
        public string cReason { get; set; }
    }

    [DataContract]
    public class closeTaskResponse
    {
        /// <summary>
        /// A payload that omits lOut reads as false, the same as an explicit false.
        /// </summary>
        [DataMember]
        public bool lOut { get; set; } 
    }
    #endregion closetask

    #region lead

    /// <summary>
    /// All five fields are strings, including the three phone numbers, so no numeric parsing
    /// happens on the way in.
    /// </summary>
    [DataContract]
    public class lead
    {
        [DataMember]
        public string cName { get; set; }

        [DataMember]
        public string cEmail { get; set; }

        [DataMember]
        public string cCelular { get; set; }

        [DataMember]
        public string cResidencial { get; set; }

        [DataMember]
        public string cComercial { get; set; } 
    }

    [DataContract]
    public class leadResponse
    {
        /// <summary>
        /// The whole result is one string, with no separate status or error code.
        /// </summary>
        [DataMember]
        public string cOut { get; set; } 
    }
    #endregion

    #region preference
    [DataContract]
    internal class preference
    {
        [DataMember]
        public int idPref { get; set; }

        [DataMember]
        public string cName { get; set; }

        [DataMember]
        public string cDesc { get; set; }
    }

    [DataContract]
    internal class preferencesResponse
    {
        [DataMember]
        public int total { get; set; }

        [DataMember]
        public preference[] items { get; set; }
    }
    #endregion preference

    #region public
    /// <summary>
    /// The @ lets the keyword public serve as the class name; the contract name is public, without
    /// the @.
    /// </summary>
    [DataContract]
    public class @public
    {
        [DataMember]
        public string idCRM { get; set; }

        [DataMember]
        public string cName { get; set; }

        [DataMember]
        public string cEmail { get; set; }

        [DataMember]
        public bool isPublic { get; set; }

        /// <summary>
        /// idFather is an int, so a missing parent reads as 0.
        /// </summary>
        [DataMember]
        public int idFather { get; set; }
    }

    [DataContract]
    public class publicsResponse
    {
        [DataMember]
        public int total { get; set; }

        [DataMember]
        public @public[] items { get; set; }
    }
    #endregion public

    #region task
    /// <summary>
    /// A message header with nested per-recipient entries in ttOutlookActionEmail.
    /// </summary>
    [DataContract]
    public class action
    {
        [DataMember]
        public int iCamp { get; set; }

        [DataMember]
        public int iType { get; set; }

        [DataMember]
        public string cSubject { get; set; }

        [DataMember]
        public string cBody { get; set; }

        [DataMember]
        public string file { get; set; }

        /// <summary>
        /// The explicit Name pins the wire key, so it survives a rename of the property.
        /// </summary>
        [DataMember(Name = "ttOutlookActionEmail")]
        public mailAction[] ttOutlookActionEmail { get; set; }
    }

    [DataContract]
    public class mailAction
    {
        [DataMember]
        public string cID { get; set; }

        [DataMember]
        public string cEmail { get; set; }

        [DataMember]
        public string cMesage { get; set; }
    }

    /// <summary>
    /// Reuses the mailAction shape but under the key ttOutlookActionEmail2, so its payload does not
    /// share a key with the one sent in action.
    /// </summary>
    [DataContract]
    internal class mailActionResponse
    {
        [DataMember(Name = "ttOutlookActionEmail2")]
        public mailAction[] ttOutlookActionEmail2 { get; set; }
    }

    /// <summary>
    /// dtStart, dtEnd and hrStart are strings, so the serializer neither parses nor reformats dates
    /// or times.
    /// </summary>
    [DataContract]
    public class task
    {
        [DataMember]
        public string hrStart { get; set; }  
        [DataMember]
        public int idAccount { get; set; }

        /// <summary>
        /// idCampaing and cCampaing have no Name, so their spelling is the wire key, and changing
        /// it would stop them from matching the payload.
        /// </summary>
        [DataMember]
        public int idCampaing { get; set; }

        [DataMember]
        public string cAction { get; set; }

        [DataMember]
        public string cDesc { get; set; }

        [DataMember]
        public string cObjetive { get; set; }

        [DataMember]
        public string cAccount { get; set; }

        [DataMember]
        public string cStatus { get; set; }

        [DataMember]
        public int idAction { get; set; }

        [DataMember]
        public int idTask { get; set; }

        [DataMember]
        public int iStatus { get; set; }

        [DataMember]
        public string dtStart { get; set; }        

        [DataMember]
        public string dtEnd { get; set; }

        [DataMember]
        public string cCampaing { get; set; } 
    }

    [DataContract]
    public class tasksResponse
    {
        [DataMember]
        public int total { get; set; }

        [DataMember]
        public task[] items { get; set; }
    }

    /// <summary>
    /// Links a result to an action and a campaign through three int ids, each 0 when absent.
    /// </summary>
    [DataContract]
    public class taskResult
    {
        [DataMember]
        public int idActionResult { get; set; }

        [DataMember]
        public int idCampaing { get; set; }

        [DataMember]
        public int idResult { get; set; }

        [DataMember]
        public string cDesc { get; set; }

        [DataMember]
        public int idAction { get; set; }
    }

    [DataContract]
    public class taskResultsResponse
    {
        [DataMember]
        public int total { get; set; }

        [DataMember]
        public taskResult[] items { get; set; }
    }
    #endregion task

    #region valrelinMessage

    /// <summary>
    /// All four members are strings, code included, so codes are compared as text.
    /// </summary>
    [DataContract]
    public class valrelinMessage
    {
        [DataMember]
        public string detailedMessage { get; set; }

        [DataMember]
        public string code { get; set; }

        [DataMember]
        public string message { get; set; }

        [DataMember]
        public string type { get; set; }
    }

    #endregion valrelinMessage
}
