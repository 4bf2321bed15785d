/*
 * Smallest wrapper base: it registers T with the client under className in its constructor and
 * offers only removal by Guid. The Guid is passed to the client in its string form.
 */
using System;
using WSGSharp;
namespace LantaRo
{
    public abstract class DeleteClass<T> where T : BtsEntity
    {
        protected readonly Client m_client;

        protected DeleteClass(Client client, string className)
        {
            m_client = client;
            client.RegisterType(typeof(T), className);
        }

        public void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            m_client.Delete<T>(id.ToString(), repositoryId, authenticationToken);
        }

        public IDeleteRequestMessage<T> DeleteRequest(string repositoryId, Guid id)
        {
            return m_client.DeleteRequest<T>(id.ToString(), repositoryId);
        }
    }
}
