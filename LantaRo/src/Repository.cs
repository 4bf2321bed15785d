/*
 * Builds a client for one repository and exposes it through a long set of typed class wrappers,
 * plus a lazily created, process-wide default instance. A constructor call creates a single Client
 * from a URL, an optional repository id and optional sign-in details, and passes that same client
 * to Operations and to every wrapper, each with its own short string. Because every wrapper holds
 * the same client, they all share its token and repository id. The static DefaultUrl and Default
 * members share one lock: setting the URL drops the cached default, and the next read of Default
 * builds a fresh one. ExecuteMultipartRequest passes batches straight to the shared client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using BRIRIBEX.Model;
using WSGSharp;


namespace LantaRo
{
    public class Repository
    {
        public const Int32 Version = 20170303; //YYYYMMDD

        #region fields

        /// <summary>
        /// The one client behind every wrapper below. It is set once in the constructor and never
        /// replaced, so changing its token or repository later affects all wrappers together.
        /// </summary>
        private readonly Client m_client;
        public readonly Operations Operations;
        /// <summary>
        /// Each wrapper is readonly and assigned once in the constructor. The string each one
        /// receives is passed unchanged to its class. Several wrappers (account, owner, project,
        /// notification setting and several outgoing package attribute sets) all receive the same
        /// string "Attr" and are told apart only by their wrapper type.
        /// </summary>
        public readonly AccountClass Accounts;
        public readonly AccountAttributeClass AccountAttributes;
        public readonly OwnerClass Owners;
        public readonly OwnerAttributeClass OwnerAttributes;
        public readonly FileClass Files;
        public readonly FileBindingClass FileBindings;
        public readonly UploadClass Uploads;
        public readonly DxMatrixClass DxMatrices;
        public readonly DxMatrixRowClass DxMatrixRows;

        public readonly ProjectClass Projects;
        public readonly ProjectAttributeClass ProjectAttributes;
        public readonly ProjectPackageItemAttributeTemplatesSetClass ProjectPackageItemAttributeTemplatesSets;
        public readonly ProjectSetItemAttributeTemplateClass ProjectSetItemAttributeTemplates;
        public readonly ProjectPackageItemAttributeTemplateAttributeClass ProjectSetItemAttributeTemplateAttributes;
        public readonly ProjectPurposeClass ProjectPurposes;
        public readonly ProjectPurposeResponseClass ProjectPurposeResponses;
        public readonly ProjectLinkClass ProjectLinks;
        public readonly ProjectParticipantClass ProjectParticipants;
        public readonly ProjectNumberingSettingClass ProjectNumberingSettings;
        public readonly ProjectCoverLetterTemplateClass ProjectCoverLetterTemplates;


        public readonly OutgoingPackageFolderClass OutgoingPackageFolders;
        public readonly OutgoingPackageFolderAttributeClass OutgoingPackageFolderAttributes;
        public readonly OutgoingPackageClass OutgoingPackages;
        public readonly OutgoingPackageAttributeClass OutgoingPackageAttributes;
        public readonly OutgoingPackageHeadClass OutgoingPackagesHeads;
        public readonly OutgoingRFIClass OutgoingRFIs;
        public readonly OutgoingRFIQuestionClass OutgoingRfiQuestions;
        public readonly OutgoingRFIQuestionFileClass OutgoingRfiQuestionFiles;
        public readonly OutgoingRFIQuestionAnswerClass OutgoingRfiQuestionAnswers;
        public readonly OutgoingRFIQuestionAnswerFileClass OutgoingRFIQuestionAnswerFiles;
        public readonly OutgoingRfiQuestionAnswerRelatedPackageClass OutgoingRfiQuestionAnswerRelatedPackages;

        public readonly OutgoingPackageItemClass OutgoingPackageItems;
        public readonly OutgoingPackageItemAttributeClass OutgoingPackageItemAttributes;
        public readonly OutgoingPackageItemAttributeTemplateClass OutgoingPackageItemAttributeTemplates;
        public readonly OutgoingPackageItemAttributeTemplateAttributeClass OutgoingPackageItemAttributeTemplateAttributes;
        public readonly OutgoingPackageItemResponseClass OutgoingPackageItemResponses;
        public readonly OutgoingPackageItemResponseFileClass OutgoingPackageItemResponseFiles;
        public readonly OutgoingPackageRecipientClass OutgoingPackageRecipients;
        public readonly OutgoingPackageRecipientAttributeClass OutgoingPackageRecipientAttributes;

        public readonly IncomingPackageClass IncomingPackages;
        public readonly IncomingPackageHeadClass IncomingPackagesHeads;
        public readonly IncomingPackageFolderClass IncomingPackageFolders;
        public readonly IncomingPackageItemClass IncomingPackageItems;
        public readonly IncomingPackageRecipientClass IncomingPackageRecipients;
        public readonly IncomingPackageItemResponseClass IncomingPackageItemResponses;
        public readonly IncomingPackageItemResponseFileClass IncomingPackageItemResponseFiles;
        public readonly IncomingPackageItemResponseAdditionalReviewClass IncomingPackageItemResponseAdditionalReviews;
        public readonly IncomingPackageItemResponseAdditionalReviewFileClass IncomingPackageItemResponseAdditionalReviewFiles;

        public readonly IncomingRFIClass IncomingRFIs;
        public readonly IncomingRfiRecipientClass IncomingRfiRecipients;
        public readonly IncomingRFIQuestionClass IncomingRFIQuestions;
        public readonly IncomingRFIQuestionAnswerClass IncomingRFIQuestionAnswers;
        public readonly IncomingRFIQuestionAnswerFileClass IncomingRfiQuestionAnswerFiles;
        public readonly IncomingRfiQuestionAnswerRelatedPackageClass IncomingRfiQuestionAnswerRelatedPackages;
        public readonly IncomingRfiQuestionFileClass IncomingRFIQuestionFiles;
        public readonly IncomingRfiQuestionRecipientAnswerClass IncomingRfiQuestionRecipientAnswers;
        public readonly IncomingRfiQuestionRecipientAnswerAdvisoryAnswerClass IncomingRfiQuestionRecipientAnswerAdvisoryAnswers;
        public readonly IncomingRfiQuestionRecipientAnswerFileClass IncomingRfiQuestionRecipientAnswerFiles;
        public readonly IncomingRfiQuestionRecipientAnswerRelatedPackageClass IncomingRfiQuestionRecipientAnswerRelatedPackages;

        public readonly NotificationSettingClass NotificationSettings;
        public readonly NotificationSettingAttributeClass NotificationSettingAttributes;

        /// <summary>
        /// Lock object shared by the DefaultUrl setter and the creation step in Default, so a URL
        /// change and a lazy creation cannot interleave.
        /// </summary>
        private static readonly Object SyncRoot = new object();
        private static String m_defaultUrl;
        private static Repository m_defaultRepository;

        /// <summary>
        /// The getter reads without taking the lock. The setter stores the URL and clears the
        /// cached default inside the lock. Instances already handed out keep the client they were
        /// built with.
        /// </summary>
        public static String DefaultUrl
        {
            get { return m_defaultUrl; }
            // Example: set DefaultUrl to A, and Default builds an instance on A. Set it to B, and
            // the cache is cleared, so the next Default builds a new instance on B. Callers still
            // holding the first instance keep talking to A.
            set
            {
                lock (SyncRoot)
                {
                    m_defaultUrl = value;
                    m_defaultRepository = null;
                }
            }
        }

        /// <summary>
        /// Lazy creation with a check both before and inside the lock. The first check skips the
        /// lock once an instance exists.
        /// </summary>
        public static Repository Default
        {
            get
            {
                // The field is copied into a local first, so the null test and the returned value
                // refer to the same instance even if the setter clears the field in between.
                var repository = m_defaultRepository;
                if (repository == null)
                {
                    lock (SyncRoot)
                    {
                        // Re-read inside the lock. Two threads can both see null above, but only
                        // the first to enter creates the instance; the second finds it here and
                        // returns the same one.
                        repository = m_defaultRepository;
                        if (repository == null)
                        {
                            // Uses whatever DefaultUrl holds at this moment, including null if it
                            // was never set.
                            repository = new Repository(DefaultUrl);
                            m_defaultRepository = repository;
                        }
                    }
                }
                return repository;
            }
        }

        /// <summary>
        /// Reports the repository the shared client holds, which the main constructor seeds with
        /// the caller's id or the fixed fallback.
        /// </summary>
        public String DefaultRepositoryId { get { return m_client.Repository; } }

        /// <summary>
        /// The token's Base64 value, built from the sign-in details the constructor placed on the
        /// client's token.
        /// </summary>
        public String AuthHeaders { get { return m_client.Token.Base64; } }

        #endregion

        /// <summary>
        /// Four arguments match only the overload with a Uri second parameter, so this call goes
        /// through it and reaches the main constructor with a null repository id and no sign-in
        /// details.
        /// </summary>
        public Repository(String url) : this(url, null, null, null) { }
        /// <summary>
        /// Goes straight to the main constructor with no sign-in details. A null repositoryId still
        /// falls back to the fixed default there.
        /// </summary>
        public Repository(String url, String repositoryId) : this(url, repositoryId, null, null, null) { }
        /// <summary>
        /// Passes a null repository id, so the client is created with the fixed default repository.
        /// </summary>
        public Repository(String url, Uri imsAddress, String username, String password) : this(url, null, imsAddress, username, password) { }

        public Repository(String url, String repositoryId, Uri imsAddress, String username, String password)
        {
            // A null repositoryId is replaced by "BTS--BtsTest". The nested initializer sets
            // ImsAddress, Password and Username on the Token object the client already holds; it
            // does not assign a new Token. Null sign-in values are stored as given.
            m_client = new Client(url, repositoryId ?? "BTS--BtsTest", "BtsSchema", Version) { Token = { ImsAddress = imsAddress, Password = password, Username = username } };

            // Operations and every wrapper below are built over the same client after its token is
            // set up, so their first request already carries those sign-in values.
            Operations = new Operations(m_client);
            Accounts = new AccountClass(m_client, "Account");
            AccountAttributes = new AccountAttributeClass(m_client, "Attr");
            DxMatrices = new DxMatrixClass(m_client, "DxM");
            DxMatrixRows = new DxMatrixRowClass(m_client, "DxMRow");
            Files = new FileClass(m_client, "File");
            FileBindings = new FileBindingClass(m_client, "BF");
            IncomingPackages = new IncomingPackageClass(m_client, "IP");
            IncomingPackagesHeads = new IncomingPackageHeadClass(m_client, "IPHd");
            IncomingPackageFolders = new IncomingPackageFolderClass(m_client, "IPFld");
            IncomingPackageItems = new IncomingPackageItemClass(m_client, "IPItem");
            IncomingPackageItemResponses = new IncomingPackageItemResponseClass(m_client, "IPItemResp");
            IncomingPackageItemResponseAdditionalReviews = new IncomingPackageItemResponseAdditionalReviewClass(m_client, "IPItemRespAdvsResp");
            IncomingPackageItemResponseAdditionalReviewFiles = new IncomingPackageItemResponseAdditionalReviewFileClass(m_client, "IPItemRespAdvsRespFile");
            IncomingPackageItemResponseFiles = new IncomingPackageItemResponseFileClass(m_client, "IPItemRespFile");
            IncomingPackageRecipients = new IncomingPackageRecipientClass(m_client, "IPRecip");
            IncomingRFIs = new IncomingRFIClass(m_client, "IncRfi");
            IncomingRFIQuestions = new IncomingRFIQuestionClass(m_client, "IncRfiQstn");
            IncomingRFIQuestionAnswers = new IncomingRFIQuestionAnswerClass(m_client, "IncRFIQstnAnswr");
            IncomingRfiQuestionAnswerFiles = new IncomingRFIQuestionAnswerFileClass(m_client, "IncRFIQstnAnswrFl");
            IncomingRfiQuestionAnswerRelatedPackages = new IncomingRfiQuestionAnswerRelatedPackageClass(m_client, "IncRFIQstnAnswrRltdPckg");
            IncomingRFIQuestionFiles = new IncomingRfiQuestionFileClass(m_client, "IncRFIQstnFl"); 
            IncomingRfiQuestionRecipientAnswers = new IncomingRfiQuestionRecipientAnswerClass(m_client, "IncRFIQstnRcpntAnswr");
            IncomingRfiQuestionRecipientAnswerAdvisoryAnswers = new IncomingRfiQuestionRecipientAnswerAdvisoryAnswerClass(m_client, "IncRFIQstnRcpntAnswrAdvsAnswr");
            IncomingRfiQuestionRecipientAnswerFiles = new IncomingRfiQuestionRecipientAnswerFileClass(m_client, "IncRFIQstnRcpntAnswrFl");
            IncomingRfiQuestionRecipientAnswerRelatedPackages = new IncomingRfiQuestionRecipientAnswerRelatedPackageClass(m_client, "IncRFIQstnRcpntAnswrRltdPckg");
            IncomingRfiRecipients = new IncomingRfiRecipientClass(m_client, "IncRfiRecip");
            NotificationSettings = new NotificationSettingClass(m_client, "NotifSetting");
            NotificationSettingAttributes = new NotificationSettingAttributeClass(m_client, "Attr");

            OutgoingPackages = new OutgoingPackageClass(m_client, "OP");
            OutgoingPackageAttributes = new OutgoingPackageAttributeClass(m_client, "Attr");
            OutgoingPackageFolders = new OutgoingPackageFolderClass(m_client, "OPFld");
            OutgoingPackageFolderAttributes = new OutgoingPackageFolderAttributeClass(m_client, "Attr");
            OutgoingPackageItems = new OutgoingPackageItemClass(m_client, "OPItem");
            OutgoingPackageItemAttributes = new OutgoingPackageItemAttributeClass(m_client, "PckgItemAttr");
            // This and ProjectSetItemAttributeTemplates below both receive "PckgItemAttrTmpl", but
            // through different wrapper types.
            OutgoingPackageItemAttributeTemplates = new OutgoingPackageItemAttributeTemplateClass(m_client, "PckgItemAttrTmpl");
            OutgoingPackageItemAttributeTemplateAttributes = new OutgoingPackageItemAttributeTemplateAttributeClass(m_client, "Attr");
            OutgoingPackageItemResponses = new OutgoingPackageItemResponseClass(m_client, "OPItemResp");
            OutgoingPackageItemResponseFiles = new OutgoingPackageItemResponseFileClass(m_client, "OPItemRespFl");
            OutgoingPackageRecipients = new OutgoingPackageRecipientClass(m_client, "OPRecip");
            OutgoingPackageRecipientAttributes = new OutgoingPackageRecipientAttributeClass(m_client, "Attr");
            OutgoingPackagesHeads = new OutgoingPackageHeadClass(m_client, "OPHd");
            OutgoingRFIs = new OutgoingRFIClass(m_client, "OutRFI");
            OutgoingRfiQuestions = new OutgoingRFIQuestionClass(m_client, "OutRFIQstn");
            OutgoingRfiQuestionAnswers = new OutgoingRFIQuestionAnswerClass(m_client, "OutRFIQstnAnswr");
            OutgoingRFIQuestionAnswerFiles = new OutgoingRFIQuestionAnswerFileClass(m_client, "OutRFIQstnAnswrFl");
            OutgoingRfiQuestionAnswerRelatedPackages = new OutgoingRfiQuestionAnswerRelatedPackageClass(m_client, "OutRFIQstnAnswrRltdPckg");
            OutgoingRfiQuestionFiles = new OutgoingRFIQuestionFileClass(m_client, "OutRFIQstnFl");
            Owners = new OwnerClass(m_client, "Owner");
            OwnerAttributes = new OwnerAttributeClass(m_client, "Attr");
            
            Projects = new ProjectClass(m_client, "Proj");
            ProjectAttributes = new ProjectAttributeClass(m_client, "Attr");
            ProjectCoverLetterTemplates = new ProjectCoverLetterTemplateClass(m_client, "ProjCovLetTmpl");
            ProjectLinks = new ProjectLinkClass(m_client, "ProjLnkProj");
            ProjectNumberingSettings = new ProjectNumberingSettingClass(m_client, "ProjNumSet");
            ProjectPackageItemAttributeTemplatesSets = new ProjectPackageItemAttributeTemplatesSetClass(m_client, "PckgItemAttrTmplsSet");
            ProjectParticipants = new ProjectParticipantClass(m_client, "ProjParticipant");
            // Project purposes and their responses are given the package purpose strings
            // "PckgPurpTmpl" and "PckgPurpTmplResp", not a "Proj" prefix.
            ProjectPurposes = new ProjectPurposeClass(m_client, "PckgPurpTmpl");
            ProjectPurposeResponses = new ProjectPurposeResponseClass(m_client, "PckgPurpTmplResp");
            ProjectSetItemAttributeTemplates = new ProjectSetItemAttributeTemplateClass(m_client, "PckgItemAttrTmpl");
            ProjectSetItemAttributeTemplateAttributes = new ProjectPackageItemAttributeTemplateAttributeClass(m_client, "Attr");
            Uploads = new UploadClass(m_client, "Upload");
        }

        /// <summary>
        /// Hands the batch and the optional token to the shared client unchanged. The result is
        /// whatever the client returns; a null authenticationToken is passed on as null. Because
        /// the call goes through the shared client, it uses the same repository and token as the
        /// wrappers.
        /// </summary>
        public IEnumerable<Object> ExecuteMultipartRequest(IEnumerable<ICrudRequestMessage> requests, String authenticationToken = null)
        {
            return m_client.ExecuteMultipartRequest(requests, authenticationToken);
        }
    }


}
