/*
 * Builds and sends create and delete calls for attributes owned by an account, through the
 * inherited Create and the client held in m_client. Each call pairs an AccountAttribute template,
 * with only the parts it needs filled, with a lambda that names the members to pass. Creates name
 * the account link, name, data type and value; deletes and owner updates name only Account.Id or
 * Account.
 */
using System;

namespace LantaRo
{
	/// <summary>
	/// Provides access to WSG Classes.
	/// </summary>
	/// <remarks>
	/// <para> The schema description can be found here: 
	/// <see cref="IAccountAttributeClass" />.
	/// </para>
	/// </remarks>
	/// 
    public class AccountAttributeClass : OwnedClass<AccountAttribute>
    {
        public AccountAttributeClass(WSGSharp.Client client, string className) : base(client, className) { }

		/// <summary>
		/// The lambda names the four members passed to Create: the account link built from
		/// accountId, plus name, data type and value.
		/// </summary>
		public AccountAttribute Create(string repositoryId, string name, BRIRIBEX.Model.Enum.AttributeDataType dataType, string value, Guid accountId, string authenticationToken = null)
        {
            return Create(repositoryId,
                new AccountAttribute
                {
                    Account = new Account {Id = accountId},
                    Name = name,
                    DataType = dataType,
                    Value = value,
                },
                x => new {x.Account, x.Name, x.DataType, x.Value}, authenticationToken);
        }

		/// <summary>
		/// The typed overload leaves DataType and Value out of the initializer, and only
		/// SetValue(value) runs before Create reads them through the same four-member lambda.
		/// </summary>
		public AccountAttribute Create<T>(string repositoryId, string name, T value, Guid accountId, string authenticationToken = null)
        {
            var obj = new AccountAttribute()
            {
                Account = new Account() {Id = accountId},
                Name = name,
            };
            obj.SetValue(value);
            return Create(repositoryId,
                obj,
                x => new {x.Account, x.Name, x.DataType, x.Value}, authenticationToken);
        }



        /// <summary>
        /// The template's Account is set so that the selector x.Account.Id has an object to read
        /// through.
        /// </summary>
        public override void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            m_client.Delete(id.ToString(),
                new AccountAttribute
                {
                    Account = new Account {Id = Guid.Empty}
                },
                x => x.Account.Id,
                repositoryId, authenticationToken, true);
        }

        public override WSGSharp.IDeleteRequestMessage<AccountAttribute> DeleteRequest(string repositoryId, Guid id)
        {
            return m_client.DeleteRequest(id.ToString(),
                new AccountAttribute
                {
                    Account = new Account {Id = Guid.Empty}
                },
                x => x.Account.Id,
                repositoryId, true);
        }

		
        protected override void AddOwnerUpdateExpression(Guid id, WSGSharp.IExpressionBuilder<AccountAttribute> exprBuilder)
        {
            var innerObj = new AccountAttribute() { Account = new Account { Id = Guid.Empty } };
            exprBuilder.Add(innerObj, x => x.Account);
        }
    }
}
