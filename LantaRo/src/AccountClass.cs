/*
 * Creates accounts, either sent at once through Create or returned as a request message through
 * CreateRequest. Both choose the member list from ownerId: with a value, the Owner link joins
 * Email, Name and Surname; without one, it is left out.
 */
using System;
using WSGSharp;

namespace LantaRo
{
	/// <summary>
	/// Provides access to WSG Classes.
	/// </summary>
	/// <remarks>
	/// <para> The schema description can be found here: 
	/// <see cref="IAccountClass" />.
	/// </para>
	/// </remarks>
	/// 
    public class AccountClass : Class<Account>
    {
        public AccountClass(Client client, string className) : base(client, className) { }

		public Account Create(string repositoryId, string email, string name = null, string surname = null, Guid?ownerId = null, string authenticationToken = null)
        {
			// Only this owner branch passes the extra x => x argument to Create; for example, a
			// null ownerId sends just Email, Name and Surname.
			if (ownerId != null)
			{
			    return Create(repositoryId,
			        new Account
			        {
			            Name = name,
			            Surname = surname,
			            Email = email, 
			            Owner = new Owner {Id = ownerId.Value},
			        }, x => new {x.Email, x.Name, x.Surname, x.Owner}, x => x, authenticationToken);
			}
			return Create(repositoryId,
				new Account
				{
					Email = email, Name = name, Surname = surname,
				}, x => new {x.Email, x.Name, x.Surname}, authenticationToken);
        }

		// ReSharper disable once MemberCanBePrivate.Global
		public ICreateRequestMessage<Account> CreateRequest(string repositoryId, string email, string name = null, string surname = null, Guid? ownerId = null)
        {
			// Same split as Create, but no authentication token and no x => x argument are passed.
			if (ownerId != null)
			{
			    return CreateRequest(repositoryId,
			        new Account
			        {
			            Name = name,
			            Surname = surname,
			            Email = email,
			            Owner = new Owner {Id = ownerId.Value},
			        }, x => new {x.Name, x.Surname, x.Email, x.Owner});
			}
			return CreateRequest(repositoryId,
				new Account
				{
                    Name = name,
                    Surname = surname,
                    Email = email,
				}, x => new {x.Name, x.Surname, x.Email});
        }
    }
}
