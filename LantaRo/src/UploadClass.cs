using System;
using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// Wraps the upload lifecycle: create an upload to get an id and URI, send the bytes to that
    /// URI, then commit it by id.
    /// </summary>
    public class UploadClass
    {
        /// <summary>
        /// Shared placeholder for the update and commit calls; only its type and empty shape are
        /// used, so it must never be given field values.
        /// </summary>
        private static readonly Upload s_dummy = new Upload();
        private readonly Client m_client;

        public UploadClass(Client client, string className)
        {
            m_client = client;
            // Registers Upload under the given server class name; calls made through this client
            // before this line cannot resolve the type.
            client.RegisterType(typeof(Upload), className);
        }

        public Guid StartUpload(string repositoryId, string fileName, out string uri, string authenticationToken = null)
        {
            // Only FileName is sent; the server answers with the new upload's Id and the Uri the
            // file bytes go to.
            var result = m_client.Create(new Upload() { FileName = fileName }, (x) => x.FileName,
                x => new { x.Id, x.Uri },
                repositoryId, authenticationToken, true);
            uri = result.Uri;
            return result.Id;
        }

        /// <summary>
        /// Returns only the FileId of the committed file; use CommitUploadProper when Uri, FileName
        /// or the loaded File are also needed.
        /// </summary>
        public Guid CommitUpload(string repositoryId, Guid Id, string authenticationToken = null)
        {
            // The empty projection means no properties are written; the commit itself is the update of this
            // upload id.
            return m_client.Update(Id.ToString(),
                s_dummy, (x) => new { } , (x) => x.File,
                repositoryId, authenticationToken).FileId;
        }

        public Upload CommitUploadProper(string repositoryId, Guid Id, string authenticationToken = null)
        {
            // There is no need to specify which properties shall be modified. Only File property is going to be modified.
            // We also need to specify return properties, as we need to re-load also .BytesLength
            return m_client.Update(Id.ToString(),
                s_dummy, (x) => new { }, 
                x => new { x.Id, x.FileName, x.Uri, x.File },
                repositoryId, authenticationToken);
        }

        /// <summary>
        /// Builds the same create call as StartUpload without sending it, for callers that batch or
        /// send requests themselves.
        /// </summary>
        public ISingleItemRequestMessage<Upload> StartUploadRequest(string repositoryId, string fileName)
        {
            return m_client.CreateRequest(new Upload() { FileName = fileName }, (x) => x.FileName,
                x => new { x.Id, x.Uri },
                repositoryId, true);
        }

        public ISingleItemRequestMessage<Upload> CommitUploadRequest(string repositoryId, Guid id)
        {
            // There is no need to specify which properties shall be modified. Only File property is going to be modified.
            // We also need to specify return properties, as we need to re-load also .BytesLength
            return m_client.UpdateRequest(id.ToString(),
                s_dummy, (x) => new { },
                x => new { x.Id, x.FileName, x.Uri, x.File },
                repositoryId);
        }

    }
}
