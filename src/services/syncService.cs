/*
 * Wraps a CRM REST service behind one class: each public call builds an authenticated JSON
 * request, sends it, and turns the reply into model objects. Both constructors compose a base URL
 * once from protocol and server, and every request appends an endpoint name to it. The
 * parameterless constructor also reads the login from stored configuration and pre-encodes it as a
 * Basic credential. Read calls (preferences, accounts, account details, publics, tasks, task
 * results, campaigns) and write calls (register action, register lead, close task) share the same
 * pattern of building the request, checking the status, deserializing the body and closing the
 * response. Server error bodies are turned into readable exception messages by one helper.
 */
#region Usings

using CRMOutlook;
using CRMOutlook.model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

#endregion Usings

namespace CRMOutlook.services
{
    /// <summary>
    /// Holds the connection settings for one server and exposes one method per REST endpoint; every
    /// method blocks until the response arrives or the ten-minute timeout expires.
    /// </summary>
    internal class syncService
    {
        #region Atributos

        /// <summary>
        /// Endereço padrão do serviço rest
        /// </summary>
        static private readonly string _RestURL = "{0}://{1}/dts/midatix-rest/resources/prg/crl/v1/outlook/";
        /// <summary>
        /// Base URL built from the template in a constructor and reused by every endpoint call;
        /// changing protocol or server later does not rebuild it.
        /// </summary>
        private string url;
        /// <summary>
        /// protocol and server feed both the base URL and the login-page probe; credential is the
        /// pre-encoded Basic value sent by the data calls, while user and pass are kept raw so
        /// isUserAuthenticated can re-encode them.
        /// </summary>
        private string protocol, server, credential, user, pass;

        /// <summary>
        /// Constantes para o http method utilizado na comunicação rest.
        /// </summary>
        static private readonly string HTTP_Method_GET = "GET";
        /// <summary>
        /// Only GET, POST and PUT are passed to getHttpWebRequest by the methods below.
        /// </summary>
        static private readonly string HTTP_Method_POST = "POST";
        static private readonly string HTTP_Method_PUT = "PUT";
        static private readonly string HTTP_Method_DELETE = "DELETE";

        /// <summary>
        /// Nomes dos endpoints utilizados para recuperar os dados no repositorio da base do CRM.
        /// </summary>
        static private readonly string getPreferencesEndPointName = "getPreferences";
        /// <summary>
        /// These names are appended straight after the trailing slash of the base URL, so they must
        /// not start with a slash.
        /// </summary>
        static private readonly string getAccountsEndPointName = "getAccounts";
        /// <summary>
        /// Same query flags as getAccounts, but the reply is deserialized into account detail
        /// records.
        /// </summary>
        static private readonly string getAccountsDetailsEndPointName = "getAccountsDetails";
        static private readonly string getPublicsEndPointName = "getPublic";
        static private readonly string getTasksEndPointName = "getTasks";
        static private readonly string getTaskResultsEndPointName = "getTaskResults";
        static private readonly string getCampaignsEndPointName = "getCampaigns";

        /// <summary>
        /// Nomes dos endpoints utilizados para registrar os dados no repositorio da base do CRM.
        /// </summary>
        static private readonly string postRegisterActionEndPointName = "registerAction";
        /// <summary>
        /// Receives a JSON lead built from name, e-mail and three phone fields, and replies with a
        /// single string.
        /// </summary>
        static private readonly string postRegisterLeadEndPointName = "registerLead";

        /// <summary>
        /// Used with PUT; the task id is passed as a path segment, giving "closeTask/{id}".
        /// </summary>
        static private readonly string putCloseTaskEndPointName = "closeTask";

        #endregion Atributos

        #region Construtores

        /// <summary>
        /// Takes every setting from the stored configuration, so a configuration saved after this
        /// object is built is not seen until a new instance is made.
        /// </summary>
        public syncService()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "New SyncService.");

            // The Basic credential is computed here once; the data calls reuse it instead of
            // re-encoding on each request.
            CRMOutlook.db.model.CRMConfig configItem = CRMOutlook.db.model.CRMConfig.loadConfig();

            this.protocol = configItem.Protocol;
            this.server = configItem.Server;
            this.user = configItem.Login;
            this.pass = configItem.Password;
            this.credential = getAsciiByteArrayCredentials(configItem.Login, configItem.Password);
            this.url = string.Format(_RestURL, this.protocol, this.server);
        }

        /// <summary>
        /// Sets only protocol, server and url, leaving credential, user and pass null; this is
        /// enough for isValidServer, which sends no credentials, and for authenticateUser, which
        /// takes its own.
        /// </summary>
        public syncService(string protocol, string server)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "New SyncService.");

            this.url = string.Format(_RestURL, protocol, server);
            this.server = server;
            this.protocol = protocol;
        }

        #endregion Construtores

        #region Métodos comunicação com o servidor
        /// <summary>
        /// Encoda o usuario e senha para utilizar na autenticação.
        /// </summary>
        public static string getAsciiByteArrayCredentials(string user, string pass)
        {
            // Joins user and password with a colon, takes the ASCII bytes and Base64-encodes them,
            // as HTTP Basic authentication expects. For user "ab" and password "cd", "ab:cd"
            // becomes "YWI6Y2Q=". Characters outside ASCII are turned into '?' before encoding,
            // and a null user or password joins as an empty string.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + pass));
        }

        /// <summary>
        /// Retorna o objeto http request para realizar a requisição de serviços no VALRELIN/CRM. 
        /// </summary>
        /// <param name="method">Metodo utilizado na requisição http</param>
        /// <param name="endPointName">Endpoint que será utilizado.</param>
        /// <param name="credential">credenciais em formato Ascii do usuario para autenticação</param>
        /// <param name="pathParameters">parametros no formato de path</param>
        /// <param name="queryParameters">parametros no formato de query</param>
        private HttpWebRequest getHttpWebRequest(string method, string endPointName, string credential,
            string pathParameters = null, string queryParameters = null)
        {
            // A null query leaves no "?" at all, and a null string concatenates as empty, so calls
            // without parameters hit the bare endpoint URL.
            if (queryParameters != null)
            {
                queryParameters = "?" + queryParameters;
            }

            // With path "42" and endpoint "closeTask" the final URL ends in "closeTask/42"; with
            // both optional parts null it ends in just the endpoint name.
            if (pathParameters != null)
            {
                pathParameters = "/" + pathParameters;
            }

            // The comparison is case-sensitive, so the callback is registered only when the stored
            // protocol is exactly "HTTPS". ServicePointManager is process-wide, so the callback
            // then applies to every HTTPS request made through it in the add-in, not just this
            // one.
            if (protocol == "HTTPS")
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(validateServerCertificate);
            }

            // The URL is the base, then the endpoint name, then an optional "/path", then an
            // optional "?query". For example, getTasks(true) gives the base URL followed by
            // "getTasks?bFull=True", since bool.ToString yields "True" or "False".
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url + endPointName + pathParameters + queryParameters);

            request.ContentType = "application/json";
            request.Method = method;
            // Timeout is in milliseconds: 600000 ms is ten minutes, which applies to waiting for
            // the response of a large full sync.
            request.Timeout = 600000; //10 min
            // The header value is "Basic " plus the Base64 text from getAsciiByteArrayCredentials;
            // the caller chooses whether that is the stored credential or a freshly encoded one.
            request.Headers.Add("Authorization", "Basic " + credential);

            return request;
        }

        /// <summary>
        /// Valida o certificado do servidor na requisição http.
        /// </summary>
        public bool validateServerCertificate(object sender, X509Certificate certification, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the server certificate only when the platform reported no SSL policy errors,
            // such as a name mismatch or an untrusted chain.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Probes the login page under the server root, outside the REST base path, without any
        /// Authorization header, and reports whether it answered 200. Any failure, including DNS,
        /// connection or TLS errors, is logged and reported as false instead of thrown.
        /// </summary>
        public bool isValidServer()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "IsValidServer. Server: " + this.server);

            try
            {
                if (this.protocol == "HTTPS")
                {
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(validateServerCertificate);
                }

                HttpWebRequest loginRequest = (HttpWebRequest)HttpWebRequest.Create(this.protocol + "://" + this.server + "/valrelin-login");

                // HttpWebRequest throws WebException for 4xx and 5xx statuses, so those reach the
                // catch below; the status check that follows only separates 200 from other success
                // codes.
                var response = loginRequest.GetResponse();

                if ((response as HttpWebResponse).StatusCode == HttpStatusCode.OK)
                {
                    response.Close();
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "IsValidServer. TRUE");
                    return true;
                }
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "IsValidServer. FALSE");
                return false;
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);

                return false;
            }
        }

        /// <summary>
        /// Realiza a leitura da mensagem descritiva de erro ou alerta 
        /// enviada pelo servidor.
        /// </summary>
        /// <param name="webex">Objeto com as informações de exceção ao acessar ao servidor.</param>
        /// <returns>Mensagem descritiva de erro retornada pelo servidor ou 
        /// mensagem com a exceção que ocorreu ao obter a mensagem descritiva do erro.
        /// </returns>
        private string getWebResponseExceptionMessage(WebException webex)
        {
            try
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "getWebResponseExceptionMessage.Init()");

                StreamReader reader = null;
                string objectData = null;
                valrelinMessage messageObject = new valrelinMessage();
                MemoryStream ms = null;
                DataContractJsonSerializer jsonSerializer = null;

                reader = new System.IO.StreamReader(webex.Response.GetResponseStream());
                objectData = reader.ReadToEnd();
                // Closing the reader closes the error response, which frees its connection.
                reader.Close();
                // The body is read as text first, then re-encoded as UTF-8 bytes, because
                // DataContractJsonSerializer reads from a stream rather than from a string.
                ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                jsonSerializer = new DataContractJsonSerializer(messageObject.GetType());
                messageObject = jsonSerializer.ReadObject(ms) as valrelinMessage;
                ms.Close();

                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "getWebResponseExceptionMessage.Message: " + messageObject.message + " - " + messageObject.detailedMessage);
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "getWebResponseExceptionMessage.Fim()");

                // Example: {"message":"Invalid user","detailedMessage":""} returns "Invalid user",
                // while a non-empty detailedMessage takes priority over message.
                if ((messageObject.detailedMessage == string.Empty) || (messageObject.detailedMessage == null))
                {
                    return messageObject.message;
                }
                else
                {
                    return messageObject.detailedMessage;
                }
            }
            catch (Exception e)
            {
                // This branch also covers an error body that is not JSON in the expected shape, so
                // the returned text always carries the original WebException message.
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "getWebResponseExceptionMessage.Error() : " + e.Message + " - Retorno servidor: " + webex.Message);
                return "Erro ao recuperar a mensagem de retorno: " + e.Message + " - Retorno servidor: " + webex.Message;
            }
        }

        /// <summary>
        /// Realiza a autenticação do usuário para acesso ao servidor.
        /// </summary>
        /// <param name="user">Login do usuário sem o ambiente</param>
        /// <param name="pass">Senha do usuário</param>
        /// <returns>Retorna true se a autenticação do usuário foi realizada com sucesso.</returns>
        public bool authenticateUser(string user, string pass)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Autenticando usuário: " + user);
            HttpWebRequest request = null;
            WebResponse response = null;
            try
            {
                request = getHttpWebRequest(HTTP_Method_GET, getPreferencesEndPointName, getAsciiByteArrayCredentials(user, pass));
                response = request.GetResponse();

                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
                else
                {
                    response.Close();
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Autenticado usuário com sucesso: " + user);
                    return true;
                }
            }
            catch (WebException webex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, webex.Message);
                // The error response of a WebException holds a connection; closing it returns that
                // connection to the pool for the next request.
                if (webex.Response != null)
                    webex.Response.Close();
                return false;
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Repeats the login check with the user and password read from configuration by the
        /// parameterless constructor.
        /// </summary>
        public bool isUserAuthenticated()
        {
            return this.authenticateUser(this.user, this.pass);
        }

        /// <summary>
        /// Realiza a recuperação das preferências do usuario do VALRELIN/CRM
        /// </summary>
        /// <returns>Lista com os preferences disponíveis para os parametros passados</returns>
        public IEnumerable<preference> getPreferences()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando as preferências do servidor. Inicio.");
            IEnumerable<preference> result = null; //Lista de retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            preferencesResponse preferencesResponse = new preferencesResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;

            try
            {
                request = getHttpWebRequest(HTTP_Method_GET, getPreferencesEndPointName, this.credential);
                response = request.GetResponse();

                // Statuses of 4xx and 5xx never reach this check because GetResponse throws for
                // them; only a non-200 success status raises this generic message.
                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para recuperar as preferências.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(preferencesResponse.GetType());
                    preferencesResponse = jsonSerializer.ReadObject(ms) as preferencesResponse;
                    ms.Close();
                    response.Close();
                    result = preferencesResponse.items;
                }
            }
            catch (WebException webex)
            {
                // The server's own error text becomes the message of a plain Exception. A catch
                // clause only handles exceptions from its try block, so this new exception is not
                // seen by the general catch below and is not logged here.
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {
                // Reached by the non-200 exception above, by deserialization failures and by
                // non-web errors; the error is logged before it is thrown again.
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            // Logged only on success, since every failure path leaves the method by throwing.
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando as preferências do servidor. Fim.");
            return result;
        }

        /// <summary>
        /// Returns the accounts selected by the four type flags. isFullSync is forwarded to the
        /// server, which decides what a non-full sync returns.
        /// </summary>
        public IEnumerable<account> getAccounts(bool bReadAccount, bool bReadContact, bool bReadLead, bool bReadSupplier, bool isFullSync)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando as contas do servidor. Inicio.");
            IEnumerable<account> result = null; //Lista de retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            accountsResponse accountsResponse = new accountsResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;

            try
            {
                // Example: getAccounts(true, false, false, false, false) sends
                // "bAccount=True&bContact=False&bLead=False&bSuplier=False&fullSync=False&loadContacts=true".
                // loadContacts is always sent as true, and the parameter names must match the
                // server's spelling exactly, including "bSuplier".
                request = getHttpWebRequest(HTTP_Method_GET, getAccountsEndPointName, this.credential, null, "bAccount=" + bReadAccount + "&bContact=" + bReadContact + "&bLead=" + bReadLead + "&bSuplier=" + bReadSupplier + "&fullSync=" + isFullSync + "&loadContacts=true");
                response = request.GetResponse();

                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para recuperar as contas.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(accountsResponse.GetType());
                    accountsResponse = jsonSerializer.ReadObject(ms) as accountsResponse;
                    ms.Close();
                    response.Close();
                    result = accountsResponse.items;
                }
            }
            catch (WebException webex)
            {
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {

                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando as contas do servidor. Fim.");
            return result;
        }

        /// <summary>
        /// Same request shape as getAccounts, with the same six query parameters, but against the
        /// details endpoint and deserialized into account detail records.
        /// </summary>
        public IEnumerable<accountDetail> getAccountsDetails(bool inAccount, bool inContact, bool inLead, bool inSupplier, bool isFullSync)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando os detalhes da conta do servidor. Inicio.");
            IEnumerable<accountDetail> result = null; //Lista de retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            accountsDetailsResponse accountsDetailsResponse = new accountsDetailsResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;

            try
            {
                // Flags go through bool.ToString, so the server receives "True" and "False" with
                // capital letters.
                request = getHttpWebRequest(HTTP_Method_GET, getAccountsDetailsEndPointName, this.credential, null, "bAccount=" + inAccount + "&bContact=" + inContact + "&bLead=" + inLead + "&bSuplier=" + inSupplier + "&fullSync=" + isFullSync + "&loadContacts=true");
                response = request.GetResponse();

                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para recuperar os detalhes das contas.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(accountsDetailsResponse.GetType());
                    accountsDetailsResponse = jsonSerializer.ReadObject(ms) as accountsDetailsResponse;
                    ms.Close();
                    response.Close();
                    result = accountsDetailsResponse.items;
                }
            }
            catch (WebException webex)
            {
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando os detalhes da conta do servidor. Fim.");
            return result;
        }

        /// <summary>
        /// Fetches the publics list with no parameters; the model type is written with @ because
        /// public is a C# keyword.
        /// </summary>
        public IEnumerable<CRMOutlook.model.@public> getPublics()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando os públicos do servidor. Inicio.");
            IEnumerable<CRMOutlook.model.@public> result = null; //Lista de retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            publicsResponse publicsResponse = new publicsResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;

            try
            {
                request = getHttpWebRequest(HTTP_Method_GET, getPublicsEndPointName, this.credential);
                response = request.GetResponse();

                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para recuperar os públicos.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(publicsResponse.GetType());
                    publicsResponse = jsonSerializer.ReadObject(ms) as publicsResponse;
                    ms.Close();
                    response.Close();
                    result = publicsResponse.items;
                }
            }
            catch (WebException webex)
            {
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando os públicos do servidor. Fim.");
            return result;
        }

        /// <summary>
        /// Fetches tasks; the full-sync flag is sent under the query name "bFull", not the
        /// "fullSync" name used by the account calls.
        /// </summary>
        public IEnumerable<task> getTasks(bool isFullSync)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando as tarefas do servidor. Inicio.");
            IEnumerable<task> result = null; //Lista de retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            tasksResponse tasksResponse = new tasksResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;

            try
            {
                // Example: getTasks(false) requests "getTasks?bFull=False".
                request = getHttpWebRequest(HTTP_Method_GET, getTasksEndPointName, this.credential, null, "bFull=" + isFullSync);
                response = request.GetResponse();

                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para recuperar as tarefas.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(tasksResponse.GetType());
                    tasksResponse = jsonSerializer.ReadObject(ms) as tasksResponse;
                    ms.Close();
                    response.Close();
                    result = tasksResponse.items;
                }
            }
            catch (WebException webex)
            {
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando as tarefas do servidor. Fim.");
            return result;
        }

        /// <summary>
        /// Fetches the list of possible task results with no parameters; the ids in this list are
        /// what closeTask expects as taskResultId.
        /// </summary>
        public IEnumerable<taskResult> getTaskResults()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando os resultados das tarefas do servidor. Inicio.");
            IEnumerable<taskResult> result = null; //Lista de retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            taskResultsResponse taskResultsResponse = new taskResultsResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;

            try
            {
                request = getHttpWebRequest(HTTP_Method_GET, getTaskResultsEndPointName, this.credential);
                response = request.GetResponse();

                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para recuperar os resultados das tarefas.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(taskResultsResponse.GetType());
                    taskResultsResponse = jsonSerializer.ReadObject(ms) as taskResultsResponse;
                    ms.Close();
                    response.Close();
                    result = taskResultsResponse.items;
                }
            }
            catch (WebException webex)
            {
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando os resultados das tarefas do servidor. Fim.");
            return result;
        }

        /// <summary>
        /// Fetches campaigns with no parameters, following the same read sequence as the other GET
        /// methods.
        /// </summary>
        public IEnumerable<campaign> getCampaigns()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando as campanhas do servidor. Inicio.");
            IEnumerable<campaign> result = null; //Lista de retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            campaignsResponse campaignsResponse = new campaignsResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;

            try
            {
                request = getHttpWebRequest(HTTP_Method_GET, getCampaignsEndPointName, this.credential);
                response = request.GetResponse();

                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para recuperar as campanhas.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(campaignsResponse.GetType());
                    campaignsResponse = jsonSerializer.ReadObject(ms) as campaignsResponse;
                    ms.Close();
                    response.Close();
                    result = campaignsResponse.items;
                }
            }
            catch (WebException webex)
            {
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Recuperando as campanhas do servidor. Fim.");
            return result;
        }

        /// <summary>
        /// Posts one action as JSON and returns the array the server sends back in
        /// ttOutlookActionEmail2. Both 201 Created and 200 OK count as success for this and the
        /// other write calls.
        /// </summary>
        public mailAction[] registerAction(action newAction)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Registrando e-mail. Inicio.");
            mailAction[] result = null; //Lista de retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            mailActionResponse registerActionResponse = new mailActionResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;

            try
            {
                request = getHttpWebRequest(HTTP_Method_POST, postRegisterActionEndPointName, this.credential);
                // The body must be written, and the stream closed by leaving the using block,
                // before GetResponse is called; after that the request can no longer be changed.
                // The request body is built with JavaScriptSerializer, while replies are read with
                // DataContractJsonSerializer.
                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    string json = serializer.Serialize(newAction);
                    streamWriter.Write(json);
                }

                response = request.GetResponse();

                // The message mentions e-mails because registered actions are returned as mail
                // action records.
                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.Created &&
                    (response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para registrar os e-mails.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(registerActionResponse.GetType());
                    registerActionResponse = jsonSerializer.ReadObject(ms) as mailActionResponse;
                    ms.Close();
                    response.Close();
                    // The returned array is whatever the reply holds under ttOutlookActionEmail2,
                    // and it is null when that field is absent.
                    result = registerActionResponse.ttOutlookActionEmail2;
                }
            }
            catch (WebException webex)
            {
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Registrando e-mail. Fim.");
            return result;
        }

        /// <summary>
        /// Builds a lead from a name, an e-mail and business, home and mobile phone numbers, posts
        /// it, and returns the string the server puts in cOut.
        /// </summary>
        public string registerLead(string name, string mail, string bus, string home, string mobile)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Registrando Lead. Inicio.");
            string result = string.Empty; //Retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            leadResponse leadResponse = new leadResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;
            lead newLead = new lead();

            try
            {
                // Building the request before filling the lead is harmless, because nothing is
                // sent until the request stream is opened below.
                request = getHttpWebRequest(HTTP_Method_POST, postRegisterLeadEndPointName, this.credential);

                // These property names form the JSON keys of the body, so renaming them changes
                // what the server receives.
                newLead.cName = name;
                newLead.cEmail = mail;
                newLead.cComercial = bus;
                newLead.cResidencial = home;
                newLead.cCelular = mobile;

                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    string json = serializer.Serialize(newLead);
                    streamWriter.Write(json);
                }

                response = request.GetResponse();

                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.Created &&
                    (response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para registrar o Lead.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(leadResponse.GetType());
                    leadResponse = jsonSerializer.ReadObject(ms) as leadResponse;
                    ms.Close();
                    response.Close();
                    result = leadResponse.cOut;
                }
            }
            catch (WebException webex)
            {
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Registrando lead. Fim.");
            return result;
        }

        /// <summary>
        /// Closes a task on the server with PUT, sending the task id in the path and the chosen
        /// result id and reason in the body. Returns the boolean lOut from the reply.
        /// </summary>
        public bool closeTask(int taskId, int taskResultId, string reason)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Fechando a tarefa. Inicio.");
            bool result = false; //Retorno.
            HttpWebRequest request = null; //Resquisição http para servidor VALRELIN/CRM.
            WebResponse response = null; //Resposta da requisição http.
            StreamReader reader = null;
            string objectData = null;
            closeTaskResponse closeTaskResponse = new closeTaskResponse();
            MemoryStream ms = null;
            DataContractJsonSerializer jsonSerializer = null;
            closeTask closeTask = new closeTask();

            try
            {
                // Example: taskId 42 produces a request to the base URL followed by
                // "closeTask/42", with no query string.
                request = getHttpWebRequest(HTTP_Method_PUT, putCloseTaskEndPointName, this.credential, taskId.ToString());

                // taskResultId is one of the ids returned by getTaskResults; reason travels in
                // cReason.
                closeTask.idResult = taskResultId;
                closeTask.cReason = reason;

                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    string json = serializer.Serialize(closeTask);
                    streamWriter.Write(json);
                }

                response = request.GetResponse();

                if ((response as HttpWebResponse).StatusCode != HttpStatusCode.Created &&
                    (response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Erro ao obter conexão com o servidor para fechar a tarefa.");
                }
                else
                {
                    reader = new System.IO.StreamReader(response.GetResponseStream());
                    objectData = reader.ReadToEnd();
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(objectData));
                    jsonSerializer = new DataContractJsonSerializer(closeTaskResponse.GetType());
                    closeTaskResponse = jsonSerializer.ReadObject(ms) as closeTaskResponse;
                    ms.Close();
                    response.Close();
                    // lOut holds the server's verdict; HTTP failures do not reach this line,
                    // because they are thrown as exceptions instead of being returned as false.
                    result = closeTaskResponse.lOut;
                }
            }
            catch (WebException webex)
            {
                throw new Exception(getWebResponseExceptionMessage(webex));
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message);
                throw e;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Fechando a tarefa. Fim.");
            return result;
        }

        #endregion Métodos comunicação com o servidor
    }
}
