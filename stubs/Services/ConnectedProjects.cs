// Stands in for the transmittal service's operations on connected projects, which the module's
// connected-project cmdlets call through the gateway (registered with TransmittalService's):
//   GetOrCreateProjectByBcKey  the project of a connected project's key, made when missing in the
//                              repository named by the key, with the service's default purpose
//                              (sequence 0) and document attribute set (its "File name" template)
//   CreateProjParticipants     makes people participants of the project of the repository, by email:
//                              their account is found or made, a participant they already are is
//                              given the rights sent
// They work on the gateway's instance store, in its wire format. The answer to
// GetOrCreateProjectByBcKey carries no related project (an operation's answer is properties only
// here); the caller reads the project by its key.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Services
{
    public static class ConnectedProjects
    {
        private const int c_documentSet = 1, c_string = 5, c_fileName = 1;

        /// <summary>
        /// The operations by class name; each takes the repository, the schema and the properties
        /// sent, and gives the properties of its answer.
        /// </summary>
        public static Dictionary<string, Func<string, string, JObject, JObject>> Operations(InstanceStore store)
        {
            return new Dictionary<string, Func<string, string, JObject, JObject>>
            {
                { "GetOrCreateProjectByBcKey", (repository, schema, sent) => GetOrCreateProjectByBcKey(store, schema, sent) },
                { "CreateProjParticipants", (repository, schema, sent) => CreateProjParticipants(store, repository, schema, sent) },
            };
        }

        private static JObject Instance(string schema, string className, string id, JObject properties, params JObject[] relationships)
        {
            return new JObject
            {
                { "instanceId", id ?? Guid.NewGuid().ToString() }, { "schemaName", schema }, { "className", className }, { "properties", properties },
                { "relationshipInstances", new JArray(relationships) }
            };
        }

        private static JObject Related(string relationship, string direction, JObject instance)
        {
            return new JObject { { "className", relationship }, { "direction", direction }, { "relatedInstance", instance } };
        }

        private static JArray Get(InstanceStore store, string repository, string schema, string className, string query)
        {
            int status;
            return (JArray)store.Handle("GET", repository, schema, className, null, query, null, out status)["instances"];
        }

        private static void Post(InstanceStore store, string repository, string schema, string className, string id, JObject instance)
        {
            int status;
            store.Handle("POST", repository, schema, className, id, null, new JObject { { "instance", instance } }, out status);
        }

        private static JObject GetOrCreateProjectByBcKey(InstanceStore store, string schema, JObject sent)
        {
            var key = Guid.Parse((string)sent["Key"]).ToString();
            if (Get(store, key, schema, "Proj", "$filter=$id eq '" + key + "'").Count == 0)
            {
                var fileName = Instance(schema, "PckgItemAttrTmpl", null, new JObject
                {
                    { "Name", "File name" }, { "SequenceNumber", 0 }, { "DataType", c_string }, { "FileSystemAttributeType", c_fileName }, { "IsValueRequired", true }, { "IsMultiValue", false }
                });
                var documentSet = Instance(schema, "PckgItemAttrTmplsSet", null, new JObject { { "Name", "Documents" }, { "Type", c_documentSet } },
                    Related("PckgItemAttrTmplsSet_PckgItemAttrTmpl", "forward", fileName));
                var purpose = Instance(schema, "PckgPurpTmpl", null, new JObject { { "Name", "For information" }, { "SequenceNumber", 0 }, { "IsAcknowledgeRequired", false }, { "IsResponseRequired", false } });
                Post(store, key, schema, "Proj", null, Instance(schema, "Proj", key, new JObject { { "BentleyConnectKey", key }, { "Name", key }, { "IsEnabled", true } },
                    Related("Proj_PckgPrpTmpl", "forward", purpose), Related("Proj_PckgItemAttrTmplsSet", "forward", documentSet)));
            }
            return new JObject();
        }

        private static JObject CreateProjParticipants(InstanceStore store, string repository, string schema, JObject sent)
        {
            var project = Instance(schema, "Proj", Guid.Parse(repository).ToString(), new JObject());
            if (Get(store, repository, schema, "Proj", "$filter=$id eq '" + (string)project["instanceId"] + "'").Count == 0)
                throw new GatewayError(404, "InstanceNotFound", "No project in repository " + repository);
            var responses = new JArray();
            foreach (JObject request in sent["Requests"] ?? new JArray())
            {
                var email = ((string)request["Email"] ?? "").Trim();
                var account = Get(store, repository, schema, "Account", "$filter=Email eq '" + email.Replace("'", "''") + "'&$select=*,Acc_ProjParts-forward-ProjParticipant.$id").FirstOrDefault();
                var accountId = account == null ? Guid.NewGuid().ToString() : (string)account["instanceId"];
                if (account == null)
                    Post(store, repository, schema, "Account", null, Instance(schema, "Account", accountId, new JObject { { "Email", email } }));
                var rights = new JObject(request.Properties().Where(x => x.Name != "Id" && x.Name != "Email"));
                var existing = account == null ? null : (string)account["relationshipInstances"].Select(x => x["relatedInstance"]["instanceId"]).FirstOrDefault();
                var participantId = existing ?? Guid.NewGuid().ToString();
                Post(store, repository, schema, "ProjParticipant", existing, existing != null
                    ? new JObject { { "properties", rights } }
                    : Instance(schema, "ProjParticipant", participantId, (JObject)rights.DeepClone(), Related("Proj_ProjParts", "backward", project),
                        Related("Acc_ProjParts", "backward", Instance(schema, "Account", accountId, new JObject()))));
                rights["Id"] = participantId;
                responses.Add(new JObject { { "Request", request }, { "ProjectParticipant", rights } });
            }
            return new JObject { { "Responses", responses } };
        }
    }
}
