/*
 * Builds create calls for OutgoingPackageRecipient records, each tying one recipient to either a
 * transmittal (OutgoingPackage) or an RFI (OutgoingRFI). The recipient is given either as a
 * ProjectLink with person email, name, surname, role and role title, or as a ProjectLinkInvite
 * with no person details. Each combination comes as a pair: one method passes the repository id
 * and optional authentication token to Create and returns the recipient, the other returns the
 * message from CreateRequest and takes no token. Every method fills a new recipient object and
 * names, through an expression builder or selector, exactly which of its properties go into the
 * call. The invite pairs share private helpers, so both methods of a pair build the same
 * expression.
 */
#pragma warning disable CS0660
#pragma warning disable CS0661
#pragma warning disable CS0693

using System;
using System.Net.Http;
using System.Runtime.Caching;
using System.Runtime.Serialization.Json;
using WSGSharp;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    public class OutgoingPackageRecipientClass : Class<OutgoingPackageRecipient>
    {
        /// <summary>
        /// Holds no state of its own; both arguments go unchanged to the base constructor.
        /// </summary>
        public OutgoingPackageRecipientClass( Client client, string className ) : base( client, className ) { }

        public OutgoingPackageRecipient CreateByTransmittal( string repositoryId, Guid transmittalId, Guid projectLinkId, string personEmail, string personName, string personSurname, ProjectParticipantRole personRole, String personRoleTitle, bool? isAcknowledgeRequired = null, bool? isResponseRequired = null, string comment = null, string authenticationToken = null )
        {
            var exp = m_client.CreateExpressionBuilder<OutgoingPackageRecipient>();
            // Transmittal and ProjectLink are new objects carrying only an Id, so the recipient
            // points to existing records by id and no other fields of those records are filled.
            OutgoingPackageRecipient obj = new OutgoingPackageRecipient { Transmittal = new OutgoingPackage { Id = transmittalId }, ProjectLink = new ProjectLink { Id = projectLinkId }, PersonEmail = personEmail, PersonName = personName, PersonSurname = personSurname, PersonRole = personRole, PersonRoleTitle = personRoleTitle, Comment = comment };
            // The anonymous-type selector lists the always-sent properties in one Add call; a null
            // comment is still listed here, unlike the two optional flags below.
            exp.Add( obj, x => new { x.Transmittal, x.ProjectLink, x.PersonEmail, x.PersonName, x.PersonSurname, x.PersonRole, x.PersonRoleTitle, x.Comment } );
            // A flag is set on obj and added to the builder only when the caller gave a value. For
            // example, isAcknowledgeRequired = false and isResponseRequired = null lists
            // IsAcknowledgeRequired as false and leaves IsResponseRequired out of the expression
            // entirely.
            if( isAcknowledgeRequired.HasValue ) { obj.IsAcknowledgeRequired = isAcknowledgeRequired.Value; exp.Add( obj, x => x.IsAcknowledgeRequired ); }
            if( isResponseRequired.HasValue ) { obj.IsResponseRequired = isResponseRequired.Value; exp.Add( obj, x => x.IsResponseRequired ); }
            // The token is passed through as given, so the default null reaches Create as null.
            var ret = Create( repositoryId, exp, authenticationToken );
            return ret;
        }

        /// <summary>
        /// Builds the same expression as CreateByTransmittal, step for step, but hands it to
        /// CreateRequest and returns the request message instead of a created recipient. A change
        /// to one of the two methods has to be copied into the other.
        /// </summary>
        public ICreateRequestMessage<OutgoingPackageRecipient> CreateByTransmittalRequest( string repositoryId, Guid transmittalId, Guid projectLinkId, string personEmail, string personName, string personSurname, ProjectParticipantRole personRole, String personRoleTitle, bool? isAcknowledgeRequired = null, bool? isResponseRequired = null, string comment = null )
        {
            var exp = m_client.CreateExpressionBuilder<OutgoingPackageRecipient>();
            OutgoingPackageRecipient obj = new OutgoingPackageRecipient { Transmittal = new OutgoingPackage { Id = transmittalId }, ProjectLink = new ProjectLink { Id = projectLinkId }, PersonEmail = personEmail, PersonName = personName, PersonSurname = personSurname, PersonRole = personRole, PersonRoleTitle = personRoleTitle, Comment = comment };
            exp.Add( obj, x => new { x.Transmittal, x.ProjectLink, x.PersonEmail, x.PersonName, x.PersonSurname, x.PersonRole, x.PersonRoleTitle, x.Comment } );
            if( isAcknowledgeRequired.HasValue ) { obj.IsAcknowledgeRequired = isAcknowledgeRequired.Value; exp.Add( obj, x => x.IsAcknowledgeRequired ); }
            if( isResponseRequired.HasValue ) { obj.IsResponseRequired = isResponseRequired.Value; exp.Add( obj, x => x.IsResponseRequired ); }
            var ret = CreateRequest( repositoryId, exp );
            return ret;
        }

        public OutgoingPackageRecipient CreateByRFI( string repositoryId, Guid rfiId, Guid projectLinkId, string personEmail, string personName, string personSurname, ProjectParticipantRole personRole, String personRoleTitle, RFIRecipientType recipientType, string comment = null, string authenticationToken = null )
        {
            // RFI recipients always send IsAcknowledgeRequired and IsResponseRequired, both
            // derived from recipientType. A Responder recipient gets true for both and any other
            // type gets false for both, unlike the transmittal methods, where a null flag is left
            // out of the request.
            var obj = new OutgoingPackageRecipient { RFI = new OutgoingRFI { Id = rfiId }, ProjectLink = new ProjectLink { Id = projectLinkId }, PersonEmail = personEmail, PersonName = personName, PersonSurname = personSurname, PersonRole = personRole, PersonRoleTitle = personRoleTitle, Comment = comment, IsAcknowledgeRequired = recipientType == RFIRecipientType.Responder, IsResponseRequired = recipientType == RFIRecipientType.Responder };
            // Uses the Create overload that takes the object and a property selector directly
            // rather than an expression builder; the selector must name both flags, or the values
            // set above would not be part of the call.
            var ret = Create( repositoryId, obj, x => new { x.RFI, x.ProjectLink, x.PersonEmail, x.PersonName, x.PersonSurname, x.PersonRole, x.PersonRoleTitle, x.Comment, x.IsAcknowledgeRequired, x.IsResponseRequired }, authenticationToken );
            return ret ;
        }

        public ICreateRequestMessage<OutgoingPackageRecipient> CreateByRfiRequest( string repositoryId, Guid rfiId, Guid projectLinkId, string personEmail, string personName, string personSurname, ProjectParticipantRole personRole, String personRoleTitle, RFIRecipientType recipientType, string comment = null)
        {
            var obj = new OutgoingPackageRecipient { RFI = new OutgoingRFI { Id = rfiId }, ProjectLink = new ProjectLink { Id = projectLinkId }, PersonEmail = personEmail, PersonName = personName, PersonSurname = personSurname, PersonRole = personRole, PersonRoleTitle = personRoleTitle, Comment = comment, IsAcknowledgeRequired = recipientType == RFIRecipientType.Responder, IsResponseRequired = recipientType == RFIRecipientType.Responder };
            // Unlike the other request methods, this calls m_client.CreateRequest directly with
            // the object, selector, repository id and a final true argument, rather than going
            // through the inherited CreateRequest with a builder.
            var ret = m_client.CreateRequest( obj, x => new { x.RFI, x.ProjectLink, x.PersonEmail, x.PersonName, x.PersonSurname, x.PersonRole, x.PersonRoleTitle, x.Comment, x.IsAcknowledgeRequired, x.IsResponseRequired }, repositoryId, true );
            return ret;
        }

        /// <summary>
        /// Shared by the transmittal-by-invite pair. An invite-based recipient carries only the
        /// invite reference, the comment and any given flags, with no person email, name, surname
        /// or role.
        /// </summary>
        private IExpressionBuilder<OutgoingPackageRecipient> CreateByTransmittalByInviteExpression( Guid transmittalId, Guid inviteId, bool? isAcknowledgeRequired = null, bool? isResponseRequired = null, string comment = null )
        {
            var exp = m_client.CreateExpressionBuilder<OutgoingPackageRecipient>();
            OutgoingPackageRecipient obj = new OutgoingPackageRecipient { Transmittal = new OutgoingPackage { Id = transmittalId }, ProjectLinkInvite = new ProjectLinkInvite() { Id = inviteId } , Comment = comment };
            // Comment is always listed, so a null comment is part of the expression; the flags
            // follow the same only-when-given rule as CreateByTransmittal.
            exp.Add( obj, x => new { x.Transmittal, x.ProjectLinkInvite, x.Comment } );
            if( isAcknowledgeRequired.HasValue ) { obj.IsAcknowledgeRequired = isAcknowledgeRequired.Value; exp.Add( obj, x => x.IsAcknowledgeRequired ); }
            if( isResponseRequired.HasValue ) { obj.IsResponseRequired = isResponseRequired.Value; exp.Add( obj, x => x.IsResponseRequired ); }
            return exp;
        }

        public OutgoingPackageRecipient CreateByTransmittalByInvite( string repositoryId, Guid transmittalId, Guid inviteId, bool? isAcknowledgeRequired = null, bool? isResponseRequired = null, string comment = null, string authenticationToken = null )
        {
            // The helper builds a new builder on every call, so no expression is shared or reused
            // between calls.
            var exp = CreateByTransmittalByInviteExpression( transmittalId, inviteId, isAcknowledgeRequired, isResponseRequired, comment );
            var ret = Create( repositoryId, exp, authenticationToken );
            return ret;
        }

        public ICreateRequestMessage<OutgoingPackageRecipient> CreateByTransmittalByInviteRequest( string repositoryId, Guid transmittalId, Guid inviteId, bool? isAcknowledgeRequired = null, bool? isResponseRequired = null, string comment = null )
        {
            var exp = CreateByTransmittalByInviteExpression( transmittalId, inviteId, isAcknowledgeRequired, isResponseRequired, comment );
            // The only difference from CreateByTransmittalByInvite is that the built expression
            // goes to CreateRequest, with no authentication token.
            var ret = CreateRequest( repositoryId, exp );
            return ret;
        }

        /// <summary>
        /// Shared by the RFI-by-invite pair; recipientType is its only input for the two flags, so
        /// callers cannot set them separately.
        /// </summary>
        private IExpressionBuilder<OutgoingPackageRecipient> CreateByRfiByInviteExpression( Guid rfiId, Guid inviteId, RFIRecipientType recipientType, string comment = null )
        {
            var exp = m_client.CreateExpressionBuilder<OutgoingPackageRecipient>();
            // Both flags follow the single recipient type: only RFIRecipientType.Responder sets
            // acknowledgement and response to true, and every other type sets both to false. Both
            // flags are always listed, so the false values are sent as well.
            OutgoingPackageRecipient obj = new OutgoingPackageRecipient { RFI = new OutgoingRFI { Id = rfiId }, ProjectLinkInvite = new ProjectLinkInvite { Id = inviteId }, Comment = comment , IsAcknowledgeRequired = recipientType == RFIRecipientType.Responder, IsResponseRequired = recipientType == RFIRecipientType.Responder };
            exp.Add( obj, x => new { x.RFI, x.ProjectLinkInvite, x.Comment, x.IsAcknowledgeRequired, x.IsResponseRequired } );
            return exp;
        }

        public OutgoingPackageRecipient CreateByRfiByInvite( string repositoryId, Guid rfiId, Guid inviteId, RFIRecipientType recipientType, string comment = null, string authenticationToken = null )
        {
            // With recipientType Responder both flags are sent as true; any other value sends both
            // as false.
            var exp = CreateByRfiByInviteExpression( rfiId, inviteId , recipientType , comment );
            var ret = Create( repositoryId, exp, authenticationToken );
            return ret;
        }

        public ICreateRequestMessage<OutgoingPackageRecipient> CreateByRfiByInviteRequest( string repositoryId, Guid rfiId, Guid inviteId, RFIRecipientType recipientType, string comment = null )
        {
            var exp = CreateByRfiByInviteExpression( rfiId, inviteId, recipientType, comment );
            // Same builder as CreateByRfiByInvite, returned as a request message from the
            // inherited CreateRequest.
            var ret = CreateRequest( repositoryId, exp );
            return ret;
        }
    }
}
