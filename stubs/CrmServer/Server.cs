// Stand-in for the CRM's REST server, which can't be had here. It serves the data of data.json,
// keeps what it receives in memory and prints one line for each request that it answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace CrmServer
{
    public class Server
    {
        private const string RestPath = "/dts/midatix-rest/resources/prg/crl/v1/outlook/";
        // getAccounts' flags, each selecting one account type.
        private static readonly string[] TypeFlags = { "bAccount", "bContact", "bLead", "bSuplier" };
        private static readonly string[] AccountTypes = { "CONTA", "CONTATO", "LEAD", "FORNECEDOR" };

        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private readonly Dictionary<string, List<Dictionary<string, object>>> data = new Dictionary<string, List<Dictionary<string, object>>>();
        // When each record last changed, and up to which change each user's partial calls have seen.
        private readonly Dictionary<object, long> changedAt = new Dictionary<object, long>();
        private readonly Dictionary<string, long> seenBy = new Dictionary<string, long>();
        private long changes;
        private HttpListener listener;

        /// <summary>
        /// The tasks' dtStart and dtEnd in data.json count days from today (-1 is yesterday).
        /// </summary>
        public Server(string dataJson)
        {
            foreach (var entry in (Dictionary<string, object>)json.DeserializeObject(dataJson))
                data[entry.Key] = records(entry.Value).ToList();
            foreach (var task in data["tasks"])
                foreach (string date in new[] { "dtStart", "dtEnd" })
                    task[date] = DateTime.Today.AddDays(Convert.ToInt32(task[date])).ToString("yyyy-MM-dd");
        }

        /// <summary>A collection of data.json as it stands, with what was received.</summary>
        public List<Dictionary<string, object>> this[string collection]
        {
            get { return data[collection]; }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            new Server(File.ReadAllText(dataFile)).Start(port);
            Console.WriteLine("Servidor CRM (stand-in) em http://localhost:" + port + "/ com os dados de " + dataFile);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                answer(context);
            }
        }

        private void answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath, user = "-", body = "", text;
            int status = 200;
            try
            {
                body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                if (path == "/valrelin-login")
                    text = "<html><body><h1>CRM</h1><p>Login</p></body></html>";
                else if (!path.StartsWith(RestPath))
                    throw new CrmError(404, "Recurso não encontrado.", path);
                else
                {
                    user = authenticate(request.Headers["Authorization"]);
                    text = json.Serialize(handle(request.HttpMethod, path.Substring(RestPath.Length), request.QueryString, user, body));
                }
            }
            catch (Exception e)
            {
                CrmError error = e as CrmError ?? new CrmError(500, "Erro interno do servidor.", e.Message);
                status = error.Status;
                text = json.Serialize(new Dictionary<string, object> { { "message", error.Message }, { "detailedMessage", error.Detail }, { "code", status.ToString() }, { "type", "error" } });
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = (text.StartsWith("<") ? "text/html" : "application/json") + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            Console.WriteLine("{0} {1} {2} [{3}] -> {4} {5}", DateTime.Now.ToString("HH:mm:ss"), request.HttpMethod, request.Url.PathAndQuery,
                user, status, body.Length > 200 ? body.Substring(0, 200) + "…" : body);
        }

        /// <summary>The login of a user of data.json that the Basic credential names, or 401.</summary>
        private string authenticate(string header)
        {
            string credential = "";
            if (header != null && header.StartsWith("Basic "))
            {
                try
                {
                    credential = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6)));
                }
                catch (FormatException)
                {
                }
            }
            int colon = credential.IndexOf(':');
            if (colon > 0 && data["users"].Any(u => (string)u["login"] == credential.Substring(0, colon) && (string)u["password"] == credential.Substring(colon + 1)))
                return credential.Substring(0, colon);
            throw new CrmError(401, "Usuário ou senha inválidos.", "");
        }

        private object handle(string method, string endpoint, NameValueCollection query, string user, string body)
        {
            string[] parts = endpoint.Split('/');
            switch (method + " " + parts[0])
            {
                case "GET getPreferences":
                    return items(data["preferences"]);
                case "GET getAccounts":
                    return items(changedSince(user, parts[0], selectAccounts(query), query["fullSync"]));
                case "GET getAccountsDetails":
                    var ids = new HashSet<string>(changedSince(user, parts[0], selectAccounts(query), query["fullSync"]).Select(a => a["idCRM"].ToString()));
                    return items(data["details"].Where(d => ids.Contains(d["idCRM"].ToString())));
                case "GET getPublic":
                    return items(data["publics"]);
                case "GET getTasks":
                    return items(changedSince(user, parts[0], data["tasks"], query["bFull"]));
                case "GET getTaskResults":
                    return items(data["taskResults"]);
                case "GET getCampaigns":
                    return items(data["campaigns"]);
                case "POST registerLead":
                    return registerLead((Dictionary<string, object>)json.DeserializeObject(body));
                case "PUT closeTask":
                    return closeTask(parts.Length > 1 ? parts[1] : "", (Dictionary<string, object>)json.DeserializeObject(body));
                case "POST registerAction":
                    return registerAction((Dictionary<string, object>)json.DeserializeObject(body));
            }
            throw new CrmError(404, "Recurso não encontrado.", method + " " + endpoint);
        }

        /// <summary>The accounts whose type a flag selects, and the links (VINCULO_PAI_ or VINCULO_FILHO_) by the type after their prefix.</summary>
        private IEnumerable<Dictionary<string, object>> selectAccounts(NameValueCollection query)
        {
            var types = new HashSet<string>(Enumerable.Range(0, TypeFlags.Length)
                .Where(i => "True".Equals(query[TypeFlags[i]], StringComparison.OrdinalIgnoreCase)).Select(i => AccountTypes[i]));
            return data["accounts"].Where(a => types.Contains(Regex.Replace((string)a["pType"], "^VINCULO_(PAI|FILHO)_", "")));
        }

        /// <summary>A full call returns all; a partial one what changed since that user's previous call of the endpoint.</summary>
        private List<Dictionary<string, object>> changedSince(string user, string endpoint, IEnumerable<Dictionary<string, object>> all, string full)
        {
            long seen;
            if (!seenBy.TryGetValue(user + " " + endpoint, out seen) || "True".Equals(full, StringComparison.OrdinalIgnoreCase))
                seen = -1;
            seenBy[user + " " + endpoint] = changes;
            return all.Where(r => (changedAt.ContainsKey(r) ? changedAt[r] : 0) > seen).ToList();
        }

        private object registerLead(Dictionary<string, object> lead)
        {
            string email = ((lead["cEmail"] as string) ?? "").Trim();
            var owner = accountWithEmail(email);
            if (owner != null)
                return new Dictionary<string, object> { { "cOut", "O e-mail " + email + " já pertence à conta " + owner["fullName"].ToString().Split('/')[0] + " (" + owner["idCRM"] + ")." } };
            var account = new Dictionary<string, object> {
                { "idCRM", (data["accounts"].Max(a => Convert.ToInt64(a["idCRM"])) + 1).ToString() },
                { "fullName", lead["cName"] + "/$/" + lead["cName"] }, { "email1", email }, { "email2", "" }, { "pType", "LEAD" },
                { "phone1", lead["cCelular"] }, { "tPhone1", "Celular" }, { "phone2", lead["cComercial"] }, { "tPhone2", "Comercial" },
                { "cCompany", "" }, { "idCompany", "" }, { "idERP", "" } };
            data["accounts"].Add(account);
            changedAt[account] = ++changes;
            return new Dictionary<string, object> { { "cOut", "" } };
        }

        private object closeTask(string id, Dictionary<string, object> close)
        {
            var task = data["tasks"].FirstOrDefault(t => t["idTask"].ToString() == id);
            if (task == null)
                throw new CrmError(404, "Tarefa não encontrada.", "A tarefa " + id + " não existe no CRM.");
            if (!data["taskResults"].Any(r => r["idCampaing"].ToString() == task["idCampaing"].ToString()
                    && r["idAction"].ToString() == task["idAction"].ToString() && r["idResult"].ToString() == close["idResult"].ToString()))
                throw new CrmError(400, "O resultado " + close["idResult"] + " não pertence à campanha e à ação da tarefa " + id + ".", "");
            task["iStatus"] = 3;
            task["cStatus"] = "Concluída";
            task["cReason"] = close["cReason"];
            changedAt[task] = ++changes;
            return new Dictionary<string, object> { { "lOut", true } };
        }

        private object registerAction(Dictionary<string, object> action)
        {
            if (!data["campaigns"].Any(c => c["idCRM"].ToString() == action["iCamp"].ToString()))
                throw new CrmError(400, "A campanha " + action["iCamp"] + " não existe no CRM.", "");
            string file = action["file"] as string;
            var replies = new List<object>();
            foreach (var mail in records(action["ttOutlookActionEmail"]))
            {
                string email = (mail["cEmail"] as string) ?? "";
                var account = accountWithEmail(email);
                if (account != null)
                    data["actions"].Add(new Dictionary<string, object> { { "idCRM", account["idCRM"] }, { "iCamp", action["iCamp"] }, { "iType", action["iType"] },
                        { "cSubject", action["cSubject"] }, { "cBody", action["cBody"] }, { "file", string.IsNullOrEmpty(file) ? null : Convert.FromBase64String(file) } });
                replies.Add(new Dictionary<string, object> { { "cID", account != null ? account["idCRM"] : "" }, { "cEmail", email },
                    { "cMesage", account != null ? "" : "Nenhuma conta do CRM tem o e-mail " + email + "." } });
            }
            return new Dictionary<string, object> { { "ttOutlookActionEmail2", replies } };
        }

        private Dictionary<string, object> accountWithEmail(string email)
        {
            return data["accounts"].FirstOrDefault(a => email.Length > 0 && new[] { a["email1"], a["email2"] }
                .Any(e => string.Equals(e as string, email, StringComparison.OrdinalIgnoreCase)));
        }

        private static IEnumerable<Dictionary<string, object>> records(object array)
        {
            return array is IEnumerable list ? list.Cast<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();
        }

        private static object items(IEnumerable<Dictionary<string, object>> list)
        {
            var all = list.ToList();
            return new Dictionary<string, object> { { "total", all.Count }, { "items", all } };
        }

        private class CrmError : Exception
        {
            public readonly int Status;
            public readonly string Detail;

            public CrmError(int status, string message, string detail) : base(message)
            {
                Status = status;
                Detail = detail;
            }
        }
    }
}
