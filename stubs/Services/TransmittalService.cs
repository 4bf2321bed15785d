// Stands in for the operations of the transmittal service that the module's transmittal job
// calls through the gateway (a POST of the operation's class, answered with a related
// "<Op>_Resp" instance), and for the blob store that uploads go to:
//   UploadStart          hands out upload transactions whose URI is a blob on this server
//   PUT blobs/uploads/x  stores the bytes, as WindowsAzure.Storage's CloudBlockBlob sends them
//   GET blobs/uploads/x  gives them back (a file's Url)
//   UploadEnd            makes a File instance of what was uploaded
//   GetPosibleRecipients the project's participants whose account matches the pattern
//   SaveThisDraft        stores the draft package with its items, attributes and recipients
//   Issue                issues a draft: one task per IssueTaskType, advanced on each status check
// The operations read and write the gateway's instance store in its own wire format. Parts of a
// request that the job doesn't send (folders, deletions, templates) are not handled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Services
{
    public class TransmittalService
    {
        private const int c_inProgress = 1, c_done = 2, c_failed = 3, c_canceled = 4;
        private const int c_notIssued = 1, c_beingIssued = 2, c_issued = 3;
        private const int c_waitingForConfirmation = 3, c_taskTypes = 8;
        public const string BlobPath = "/blobs/uploads/";

        private class Upload
        {
            public string Signature;
            public byte[] Content;
        }

        private readonly InstanceStore m_store;
        private readonly string m_baseUrl;
        private readonly Dictionary<string, Upload> m_uploads = new Dictionary<string, Upload>();
        private readonly Dictionary<string, JArray> m_issues = new Dictionary<string, JArray>();
        private readonly Dictionary<string, Func<Call, JObject>> m_operations;

        /// <summary>
        /// One operation request: where it was sent, by whom, and the instance sent.
        /// </summary>
        private class Call
        {
            public string Repository, Schema, Caller;
            public JObject Properties;
            public JArray Relationships;
        }

        public TransmittalService(InstanceStore store, string baseUrl)
        {
            m_store = store;
            m_baseUrl = baseUrl;
            m_operations = new Dictionary<string, Func<Call, JObject>>
            {
                { "UploadStart", UploadStart },
                { "UploadEnd", UploadEnd },
                { "GetPosibleRecipients", GetPosibleRecipients },
                { "SaveThisDraft", SaveThisDraft },
                { "Issue", Issue },
            };
            foreach (var operation in ConnectedProjects.Operations(store)) m_operations.Add(operation.Key, x => operation.Value(x.Repository, x.Schema, x.Properties));
        }

        public bool IsOperation(string className)
        {
            return m_operations.ContainsKey(className);
        }

        /// <summary>
        /// Runs the operation and answers with the request, related to its response instance.
        /// </summary>
        public JObject Run(string repository, string schema, string className, JObject body, string authorization)
        {
            var sent = body == null ? null : body["instance"] as JObject;
            if (sent == null)
                throw new GatewayError(400, "InvalidRequest", "The body has no instance");
            var call = new Call
            {
                Repository = repository,
                Schema = schema,
                Caller = Caller(authorization),
                Properties = sent["properties"] as JObject ?? new JObject(),
                Relationships = sent["relationshipInstances"] as JArray ?? new JArray()
            };
            var response = Instance(schema, className + "Resp", Guid.NewGuid().ToString(), m_operations[className](call));
            var request = Instance(schema, className, Guid.NewGuid().ToString(), call.Properties);
            request["relationshipInstances"] = new JArray(Relationship(className + "_Resp", "forward", response));
            return new JObject { { "changedInstance", new JObject { { "change", "Created" }, { "instanceAfterChange", request } } } };
        }

        /// <summary>
        /// The user a "Token &lt;Base64 SAML assertion&gt;" was issued to, or null.
        /// </summary>
        private static string Caller(string authorization)
        {
            try
            {
                var assertion = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring("Token ".Length))));
                return assertion.Descendants().First(x => x.Name.LocalName == "NameID").Value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static JObject Instance(string schema, string className, string id, JObject properties)
        {
            return new JObject { { "instanceId", id }, { "schemaName", schema }, { "className", className }, { "properties", properties } };
        }

        private static JObject Relationship(string relationship, string direction, JObject related)
        {
            return new JObject { { "className", relationship }, { "direction", direction }, { "relatedInstance", related } };
        }

        /// <summary>
        /// A link to an instance the store holds, as sent with a create.
        /// </summary>
        private static JObject Link(Call call, string relationship, string className, string id)
        {
            return Relationship(relationship, "backward", Instance(call.Schema, className, id, new JObject()));
        }

        private JObject Get(Call call, string className, string id, string select)
        {
            int status;
            return (JObject)m_store.Handle("GET", call.Repository, call.Schema, className, id, "$select=" + select, null, out status)["instances"][0];
        }

        private string Create(Call call, string className, string id, JObject properties, params JObject[] relationships)
        {
            int status;
            var instance = Instance(call.Schema, className, id ?? Guid.NewGuid().ToString(), properties);
            instance["relationshipInstances"] = new JArray(relationships);
            m_store.Handle("POST", call.Repository, call.Schema, className, null, null, new JObject { { "instance", instance } }, out status);
            return (string)instance["instanceId"];
        }

        private void Update(Call call, string className, string id, JObject properties)
        {
            int status;
            m_store.Handle("POST", call.Repository, call.Schema, className, id, null, new JObject { { "instance", new JObject { { "properties", properties } } } }, out status);
        }

        private JObject UploadStart(Call call)
        {
            var transactions = new JArray();
            for (int i = 0; i < ((int?)call.Properties["FilesCount"] ?? 1); i++)
            {
                var id = Guid.NewGuid().ToString("N");
                var upload = new Upload { Signature = Guid.NewGuid().ToString("N") };
                m_uploads[id] = upload;
                transactions.Add(new JObject { { "TransactionId", id }, { "Uri", BlobUrl(id) + "?sv=2018-03-28&sr=b&sp=cw&sig=" + upload.Signature } });
            }
            return new JObject { { "Transactions", transactions } };
        }

        private string BlobUrl(string transactionId)
        {
            return m_baseUrl + BlobPath.Substring(1) + transactionId;
        }

        /// <summary>
        /// A blob request to blobs/uploads/{transaction}: PUT with the signature handed out stores
        /// a block blob; GET gives back its bytes.
        /// </summary>
        public byte[] Blob(string method, string transactionId, string signature, string blobType, byte[] content)
        {
            lock (m_store)
            {
                Upload upload;
                if (!m_uploads.TryGetValue(transactionId, out upload))
                    throw new GatewayError(404, "BlobNotFound", "No upload " + transactionId);
                if (method == "GET" && upload.Content != null)
                    return upload.Content;
                if (method == "GET")
                    throw new GatewayError(404, "BlobNotFound", "Nothing was uploaded to " + transactionId);
                if (method != "PUT" || blobType != "BlockBlob")
                    throw new GatewayError(400, "InvalidRequest", "Only a block blob PUT is taken");
                if (signature != upload.Signature)
                    throw new GatewayError(403, "AuthenticationFailed", "The signature is not the one handed out");
                upload.Content = content;
                return content;
            }
        }

        private JObject UploadEnd(Call call)
        {
            var files = new JArray();
            foreach (var sent in call.Properties["Uploads"] ?? new JArray())
            {
                var id = (string)sent["TransactionId"];
                Upload upload;
                if (!m_uploads.TryGetValue(id, out upload) || upload.Content == null)
                    throw new GatewayError(400, "UploadNotFound", "Nothing was uploaded for " + id);
                var file = new JObject { { "Name", sent["FileName"] }, { "Size", upload.Content.LongLength }, { "Url", BlobUrl(id) } };
                file["Id"] = Create(call, "File", null, file);
                files.Add(new JObject { { "TransactionId", id }, { "File", file } });
            }
            return new JObject { { "NewFiles", files } };
        }

        private static string Related(JArray relationships, string relationship)
        {
            return relationships.Where(x => (string)x["className"] == relationship).Select(x => (string)x["relatedInstance"]["instanceId"]).FirstOrDefault();
        }

        private JObject GetPosibleRecipients(Call call)
        {
            var pattern = (string)call.Properties["Pattern"] ?? "";
            var includeMyself = (bool?)call.Properties["IncludeMyself"] ?? false;
            var project = Get(call, "Proj", Related(call.Relationships, "GetPosibleRecipients_Proj"), "Proj_ProjParts-forward-ProjParticipant.*,Proj_ProjParts-forward-ProjParticipant.Acc_ProjParts-backward-Account.*");
            var recipients = new JArray();
            foreach (var participant in (project["relationshipInstances"] ?? new JArray()).Select(x => x["relatedInstance"]))
            {
                var account = participant["relationshipInstances"]?.Select(x => x["relatedInstance"]["properties"]).FirstOrDefault();
                if (account == null)
                    continue;
                var email = (string)account["Email"];
                var matches = new[] { email, (string)account["Name"], (string)account["Surname"] }.Any(x => x != null && x.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0);
                if (matches && (includeMyself || !string.Equals(email, call.Caller, StringComparison.OrdinalIgnoreCase)))
                {
                    recipients.Add(new JObject
                    {
                        { "PersonEmail", email }, { "PersonName", account["Name"] }, { "PersonSurname", account["Surname"] },
                        { "PersonRole", participant["properties"]["Role"] }, { "PersonRoleTitle", participant["properties"]["RoleTitle"] }, { "IsInternal", true }
                    });
                }
            }
            return new JObject { { "Recipients", recipients } };
        }

        /// <summary>
        /// A new package is the OP sent with the request (linked to its project and purpose), an
        /// existing one is named by PackageId. Items, attributes and recipients are added to it.
        /// </summary>
        private JObject SaveThisDraft(Call call)
        {
            var package = call.Relationships.Where(x => (string)x["className"] == "SaveThisDraft_OP").Select(x => (JObject)x["relatedInstance"]).FirstOrDefault();
            string packageId;
            if (package != null)
            {
                package["properties"]["IssueStatus"] = c_notIssued;
                packageId = Create(call, "OP", null, (JObject)package["properties"], (package["relationshipInstances"] ?? new JArray()).Cast<JObject>().ToArray());
            }
            else
            {
                packageId = (string)Get(call, "OP", (string)call.Properties["PackageId"], "*")["instanceId"];
            }
            foreach (var item in call.Properties["Items"] ?? new JArray())
            {
                var file = Get(call, "File", (string)item["FileId"], "Name");
                Create(call, "OPItem", (string)item["Id"], new JObject { { "Name", file["properties"]["Name"] }, { "Type", item["Type"] }, { "ExternalId", item["ExternalId"] } },
                    Link(call, "OP_OPItems", "OP", packageId), Link(call, "File_OPItem", "File", (string)file["instanceId"]));
            }
            foreach (var attribute in call.Properties["Attributes"] ?? new JArray())
            {
                Get(call, "OPItem", (string)attribute["ItemId"], "$id");
                Create(call, "PckgItemAttr", null, new JObject { { "Value", attribute["Value"] }, { "TemplateSequenceNumber", attribute["TemplateSequenceNumber"] } },
                    Link(call, "OPItem_PckgItemAttrs", "OPItem", (string)attribute["ItemId"]));
            }
            foreach (JObject recipient in call.Properties["Recipients"] ?? new JArray())
            {
                var properties = new JObject(recipient.Properties().Where(x => x.Name != "Id"));
                Create(call, "OPRecip", null, properties, Link(call, "OP_OPRecps", "OP", packageId));
            }
            return new JObject { { "PackageId", packageId } };
        }

        /// <summary>
        /// StartIssue opens one task per IssueTaskType; each CheckStatus finishes the next task in
        /// order, except WaitingForConfirmation, which waits for a TaskResponse. DataValidation
        /// fails a package without items or recipients. When all tasks are done the package is
        /// issued; a failure or CancelIssuing cancels the open tasks and the package is not issued.
        /// </summary>
        private JObject Issue(Call call)
        {
            var packageId = (string)call.Properties["PackageId"];
            var package = Get(call, "OP", packageId, "IssueStatus,OP_OPItems-forward-OPItem.$id,OP_OPRecps-forward-OPRecip.$id");
            JArray tasks;
            m_issues.TryGetValue(packageId, out tasks);
            switch ((int)call.Properties["RequestType"])
            {
                case 1:
                    if ((int?)package["properties"]["IssueStatus"] != c_notIssued)
                        throw new GatewayError(409, "InvalidState", "The package is not a draft");
                    m_issues[packageId] = tasks = new JArray(Enumerable.Range(0, c_taskTypes).Select(x => new JObject { { "TaskType", x }, { "TaskId", Guid.NewGuid() }, { "State", c_inProgress } }));
                    Update(call, "OP", packageId, new JObject { { "IssueStatus", c_beingIssued } });
                    break;
                case 2:
                    var next = Open(tasks).FirstOrDefault();
                    if (next != null && (int)next["TaskType"] != c_waitingForConfirmation)
                        Finish(call, packageId, tasks, next, (int)next["TaskType"] != 0 || (package["relationshipInstances"] ?? new JArray()).Select(x => (string)x["className"]).Distinct().Count() == 2);
                    break;
                case 3:
                    Finish(call, packageId, tasks, Open(tasks).FirstOrDefault(), null);
                    break;
                case 4:
                    var task = Open(tasks).FirstOrDefault(x => (string)x["TaskId"] == (string)call.Properties["TaskId"]);
                    if (task == null)
                        throw new GatewayError(404, "TaskNotFound", "No open task " + call.Properties["TaskId"]);
                    Finish(call, packageId, tasks, task, (bool?)call.Properties["Success"] ?? false);
                    break;
                default:
                    throw new GatewayError(400, "InvalidRequest", "Unknown RequestType");
            }
            return new JObject { { "Tasks", tasks ?? new JArray() } };
        }

        private static IEnumerable<JToken> Open(JArray tasks)
        {
            return (tasks ?? new JArray()).Where(x => (int)x["State"] == c_inProgress);
        }

        /// <summary>
        /// Ends the task: done (the package is issued with the last one), failed, or, for a null
        /// outcome, canceled; a task that doesn't succeed cancels those still open.
        /// </summary>
        private void Finish(Call call, string packageId, JArray tasks, JToken task, bool? success)
        {
            if (task == null)
                return;
            task["State"] = success == true ? c_done : success == false ? c_failed : c_canceled;
            if (success != true)
            {
                foreach (var open in Open(tasks).ToList())
                    open["State"] = c_canceled;
                Update(call, "OP", packageId, new JObject { { "IssueStatus", c_notIssued } });
            }
            else if (!Open(tasks).Any())
            {
                Update(call, "OP", packageId, new JObject { { "IssueStatus", c_issued }, { "IssuedDate", DateTime.UtcNow } });
            }
        }
    }
}
