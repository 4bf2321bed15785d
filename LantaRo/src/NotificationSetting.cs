using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq.Expressions;

using BRIRIBEX.Model.Enum;
using LantaRo.Objects;

using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// System instance of a notification (mail template).
    /// </summary>
    public class NotificationSetting : BtsEntity
    {
        /// <summary>
        /// Extended subject of the mail - contains tokens which will be replaced later on
        /// </summary>
        public String Subject { get; set; }

        /// <summary>
        /// Body (actual "message") - contains tokens which will be replaced later on
        /// </summary>
        public String Body { get; set; }

        /// <summary>
        /// Footer part of the mail - contains tokens which will be replaced later on
        /// </summary>
        public String Footer { get; set; }

        /// <summary>
        /// FK to a NotificationType - used to determine the nature of the mail and when/why it
        /// should be sent.
        /// </summary>
        public NotificationType Type { get; set; }

        /// <summary>
        /// Name of the "sending party" - in case we need to substitute with tast `{firstname}` <see cref="Subject"/>
        /// and the like...
        /// If null, it is the name of the person performing the action
        /// </summary>
        public String SenderName { get; set; }

        /// <summary>
        /// Email of the "sending party" - same sort of thing as <see cref="SenderName"/>
        /// </summary>
        public String SenderMail { get; set; }

        #region Relationships

        /// <summary>
        /// Associated attributes
        /// </summary>
        [RelatedClass("NotSet_Attrs", "Attr", Direction.Forward, false)]
        public NotificationSettingAttribute[] Attributes { get; set; }

        /// <summary>
        /// The project for which this notification is "made".
        /// If <code>null</code>, it can apply to all projects
        /// </summary>
        [RelatedClass("Proj_NotSet", "Proj", Direction.Backward, false)]
        public Project Project { get; set; }

        #endregion    
    }

    /// <summary>
    /// Attribute of a notification setting - behaves like any other kind of attribute.
    /// Here we can specify a property of one of the Package-related objects, in the case
    /// <see cref="NotificationSetting.Type"/> corresponds to a Package-related notification type.
    /// </summary>
    public class NotificationSettingAttribute : Attribute
    {
        #region Relationships

        /// <summary>
        /// Associated notification setting
        /// </summary>
        [RelatedClass("NotSet_Attrs", "NotifSetting", Direction.Backward, false)]
        public NotificationSetting NotificationSetting { get; set; }

        #endregion
    }

    /// <summary>
    /// Notification attribute class
    /// </summary>
    public class NotificationSettingAttributeClass : OwnedClass<NotificationSettingAttribute>
    {
        /// <summary>
        /// Constructor. Supply a valid client and a class name.
        /// </summary>
        /// <param name="client">The client to use for all requests</param>
        /// <param name="className">The class to use on all operations (such as /Property).</param>
        public NotificationSettingAttributeClass(Client client, string className) : base(client, className) { }

        /// <summary>
        /// Create a new object with specified attributes, and receive it back from the server as the complete object with new server-provided
        /// values filled in.
        /// </summary>
        /// <param name="repositoryId">Specifies which repository you're connecting to in a resource-based endpoint.  The service provider you use will define what the repository
        /// is and what identifier it goes by.</param>
        /// <param name="name">Name.</param>
        /// <param name="dataType">Type.</param>
        /// <param name="notificationSettingId">Notification Setting.</param>
        /// <param name="value">Value.</param>
        /// <param name="authenticationToken">Optional authentication to use - provide either null, or an existing valid token from a recent request that should represent the same client identity.</param>
        /// <returns>A fully populated object of the type being requested.  Numerical identifiers will be populated if they are not specified.  This is the same principle as "Id" columns in database tables - the client doesn't provide them, the server does.</returns>
        public new NotificationSettingAttribute Create(string repositoryId, string name, AttributeDataType dataType, string value, Guid notificationSettingId, string authenticationToken = null)
        {
            // Only the owning setting's Id is filled in on this stub, because the create payload
            // sends the relationship as a reference and not as a full notification setting.
            NotificationSettingAttribute s = new NotificationSettingAttribute();
            // The notificationSettingId is not checked here, so Guid.Empty or an unknown id is
            // passed through and any rejection comes from the server.
            s.NotificationSetting = new NotificationSetting { Id = notificationSettingId };

            s.Name = name;
            s.DataType = dataType;
            s.Value = value;
            // The selector names every field that goes into the request body, so a property
            // assigned above but left out of this list is never sent. DataType is set from the
            // caller's argument and is not derived from the value, so a mismatch between the two
            // reaches the server unchanged.
            return base.Create(repositoryId, s, x => new { x.NotificationSetting, x.Name, x.DataType, x.Value }, authenticationToken);
        }

        /// <summary>
        /// Create a new object with specified attributes, and receive it back from the server as the complete object with new server-provided
        /// values filled in.
        /// </summary>
        /// <param name="repositoryId">Specifies which repository you're connecting to in a resource-based endpoint.  The service provider you use will define what the repository
        /// is and what identifier it goes by.</param>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        /// <param name="notificationSettingId">Notification Setting.</param>
        /// <param name="authenticationToken">Optional authentication to use - provide either null, or an existing valid token from a recent request that should represent the same client identity.</param>
        /// <returns>A fully populated object of the type being requested.  Numerical identifiers will be populated if they are not specified.  This is the same principle as "Id" columns in database tables - the client doesn't provide them, the server does.</returns>
        public NotificationSettingAttribute Create<T>(string repositoryId, string name, T value, Guid notificationSettingId, string authenticationToken = null)
        {
            // This generic overload differs from the one above in one way: the data type and the
            // stored value both come from SetValue, and no explicit data type is passed in.
            NotificationSettingAttribute s = new NotificationSettingAttribute();
            s.NotificationSetting = new NotificationSetting { Id = notificationSettingId };

            s.Name = name;
            // SetValue has to run before Create, because the selector below reads DataType and
            // Value, and both hold whatever is set at the moment the request is built.
            s.SetValue(value);
            // It calls the inherited Create that takes an entity and a selector, not the public
            // overload declared above, so no separate data type argument is involved.
            return Create(repositoryId, s, x => new { x.NotificationSetting, x.Name, x.DataType, x.Value }, authenticationToken);
        }

        /// <summary>
        /// Delete the object with a matching ID on the server.
        /// </summary>
        /// <param name="repositoryId">Specifies which repository you're connecting to in a resource-based endpoint.  The service provider you use will define what the repository
        /// is and what identifier it goes by.</param>
        /// <param name="id">The internal identifier of the object you want to retrieve.  The object may have other unique identifiers, but internal always
        /// provides the most speedy access.</param>
        /// <param name="authenticationToken">Optional authentication to use - provide either null, or an existing valid token from a recent request that should represent the same client identity.</param>
        public override void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            // The attribute built here is only a template for the request path, and Guid.Empty
            // fills in the owner segment of the resource address. The selector says the owner is
            // found through NotificationSetting.Id, and only the id argument picks which record is
            // deleted.
            m_client.Delete(id.ToString(), new NotificationSettingAttribute { NotificationSetting = new NotificationSetting { Id = Guid.Empty } }, x => x.NotificationSetting.Id, repositoryId, authenticationToken, true);
        }

        /// <summary>
        /// When you don't want to go through the synchronous call setup framework in .NET - get a request object that can be used through
        /// your own communication models.
        /// </summary>
        /// <param name="repositoryId">Specifies which repository you're connecting to in a resource-based endpoint.  The service provider you use will define what the repository
        /// is and what identifier it goes by.</param>
        /// <param name="id">The internal identifier of the object you want to retrieve.  The object may have other unique identifiers, but internal always
        /// provides the most speedy access.</param>
        /// <returns>A request object that can be used to send an asynchronous request to the server.</returns>
        public override IDeleteRequestMessage<NotificationSettingAttribute> DeleteRequest(string repositoryId, Guid id)
        {
            // The owner stub is built the same way as in Delete, so both calls describe the same
            // owned resource path. The request is returned without being sent, and the caller is
            // responsible for sending it.
            return m_client.DeleteRequest(id.ToString(), new NotificationSettingAttribute { NotificationSetting = new NotificationSetting { Id = Guid.Empty } }, x => x.NotificationSetting.Id, repositoryId, true);
        }

        /// <summary>
        /// Adds to an expression update for the owner of this kind of object.  e.g. Optimadata/Property/1/Parameter/1 - to update the owner of 1 you need to add something
        /// so the system knows what property it's supposed to update.  Default implementation does nothing - you need to implement this if you own this class.
        /// </summary>
        /// <param name="id">Identifier of the object being updated.</param>
        /// <param name="exprBuilder">The incoming builder you need to add to.  You need to add "this" as an anonymous type of your own.</param>
        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<NotificationSettingAttribute> exprBuilder)
        {
            // Only the shape of this stub matters, as a NotificationSetting reference with an
            // empty Id. The id parameter is not used in this method.
            NotificationSettingAttribute n = new NotificationSettingAttribute { NotificationSetting = new NotificationSetting { Id = Guid.Empty } };
            // This registers NotificationSetting as the owner part of the update expression, so
            // updates to an attribute are addressed through the setting that owns it.
            exprBuilder.Add(n, x => x.NotificationSetting);
        }
    }

    /// <summary>
    /// Class for working with notification setting objects.
    /// </summary>
    public class NotificationSettingClass : GetUpdateClass<NotificationSetting>
    {
        /// <summary>
        /// Constructor. Supply a valid client and a class name.
        /// </summary>
        /// <param name="client">The client to use for all requests</param>
        /// <param name="className">The class to use on all operations (such as /Property).</param>
        public NotificationSettingClass(Client client, string className) : base(client, className) { }
    }
}
