/*
 * Builds create and update calls for outgoing packages on top of the generic
 * Class<OutgoingPackage> base. Every Create and CreateRequest overload funnels through
 * MakeExpression. MakeExpression fills one OutgoingPackage instance and registers only the
 * properties whose optional arguments are non-null. The overloads without a selector pass x =>
 * x.Id as the output selector and forward to their generic twins. Create hands the finished
 * builder to the inherited four-argument Create along with the authentication token, while
 * CreateRequest returns a request message built by m_client. Update and both UpdateRequest
 * overrides first patch the caller's input with FixNullRelations, then defer to the base.
 */
using System;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using BRIRIBEX.Audit;
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using WSGSharp;

namespace LantaRo
{
    using NotNullableGuid = global::System.Nullable<global::System.Guid>;
    public class OutgoingPackageClass : Class<OutgoingPackage>
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor. m_client, used by the builders
        /// below, is not declared in this class and so comes from the base.
        /// </summary>
        public OutgoingPackageClass(Client client, string className)
            : base(client, className)
        {

        }

        /// <summary>
        /// Returns an unsent builder describing a new package. Name, Project and PurposeTemplate
        /// are registered on every call. Each later field is set on the same data object and
        /// registered only when its argument is non-null, so an omitted argument is simply absent
        /// from the builder. For example, passing only comment "x" yields two Add calls: {Name,
        /// Project, PurposeTemplate}, then {Comment}.
        /// </summary>
        private IExpressionBuilder<OutgoingPackage> MakeExpression(
                string name,
                Guid projectId,
                NotNullableGuid purposeTemplateId,
                string comment,
                DateTime? issueDueDate,
                int? issueReminderDaysBefore = null,
                ActiveDueDateType? acknowledgeDueType = null,
                DateTime? acknowledgeDueDate = null,
                int? acknowledgeDaysAfterIssue = null,
                int? acknowledgeReminderDaysBefore = null,
                ActiveDueDateType? responseDueType = null,
                DateTime? responseDueDate = null,
                int? responseDaysAfterIssue = null,
                int? responseReminderDaysBefore = null,
                NotNullableGuid projectItemAttributeTemplatesSetId = null,
                NotNullableGuid coverletterTemplate = null)
        {

            // The project and purpose template are sent as stubs carrying only an Id. A null
            // purposeTemplateId becomes Guid.Empty, so PurposeTemplate is never null here and is
            // always registered.
            var data = new OutgoingPackage
            {
                Name = name,
                Project = new Project
                {
                    Id = projectId
                },
                PurposeTemplate = new ProjectPurpose()
                {
                    Id = (purposeTemplateId != null ? purposeTemplateId.Value : Guid.Empty)
                }
            };

            // A fresh builder is created for each call, so nothing carries over between packages.
            var expressionBuilder = m_client.CreateExpressionBuilder<OutgoingPackage>();

            // The three required members are registered first, before any of the optional ones.
            expressionBuilder.Add(data, x => new { x.Name, x.Project, x.PurposeTemplate });

            // Unlike the purpose template, a null cover letter template gets no Guid.Empty
            // placeholder here; the relation is left out of the builder altogether.
            if (coverletterTemplate != null)
            {
                data.CoverLetterTemplate = new OutgoingPackageCoverLetterTemplate {Id = coverletterTemplate.Value};
                expressionBuilder.Add(data, x => new {x.CoverLetterTemplate});
            }
            if (comment != null)
            {
                data.Comment = comment;
                expressionBuilder.Add(data, x => new { x.Comment });
            }
            // The argument is named for project items, but it fills the package-level
            // PackageItemAttributeTemplatesSet relation, again as an Id-only stub.
            if (projectItemAttributeTemplatesSetId != null)
            {
                data.PackageItemAttributeTemplatesSet =
                    new PackageItemAttributeTemplatesSet {Id = projectItemAttributeTemplatesSetId.Value};
                expressionBuilder.Add(data, x => new { x.PackageItemAttributeTemplatesSet});
            }
            // The issue, acknowledge and response due settings are each registered on their own.
            // No check ties a due type to its date or day counts, so a date and a days-after-issue
            // value can both be sent together.
            if (issueDueDate != null)
            {
                data.IssueDueDate = issueDueDate;
                expressionBuilder.Add(data, x => new { x.IssueDueDate });
            }
            if (issueReminderDaysBefore != null)
            {
                data.IssueDueReminderDaysCount = issueReminderDaysBefore;
                expressionBuilder.Add(data, x => new { x.IssueDueReminderDaysCount });
            }
            // This starts the acknowledge group: a due type, a fixed date, days after issue and
            // reminder days, each optional and independent.
            if (acknowledgeDueType != null)
            {
                data.AcknowledgeDueActiveType = acknowledgeDueType;
                expressionBuilder.Add(data, x => new { x.AcknowledgeDueActiveType });
            }
            if (acknowledgeDueDate != null)
            {
                data.AcknowledgeDueDate = acknowledgeDueDate;
                expressionBuilder.Add(data, x => new { x.AcknowledgeDueDate });
            }
            if (acknowledgeDaysAfterIssue != null)
            {
                data.AcknowledgeDueDaysAfterIssue = acknowledgeDaysAfterIssue;
                expressionBuilder.Add(data, x => new {x.AcknowledgeDueDaysAfterIssue});
            }
            if (acknowledgeReminderDaysBefore != null)
            {
                data.AcknowledgeDueReminderDaysCount = acknowledgeReminderDaysBefore;
                expressionBuilder.Add(data, x => new { x.AcknowledgeDueReminderDaysCount });

            }
            // The response group mirrors the acknowledge group field for field.
            if (responseDueType != null)
            {
                data.ResponseDueActiveType = responseDueType;
                expressionBuilder.Add(data, x => new { x.ResponseDueActiveType });
            }
            if (responseDueDate != null)
            {
                data.ResponseDueDate = responseDueDate;
                expressionBuilder.Add(data, x => new { x.ResponseDueDate });

            }
            if (responseDaysAfterIssue != null)
            {
                data.ResponseDueDaysAfterIssue = responseDaysAfterIssue;
                expressionBuilder.Add(data, x => new { x.ResponseDueDaysAfterIssue });

            }
            if (responseReminderDaysBefore != null)
            {
                data.ResponseDueReminderDaysCount = responseReminderDaysBefore;
                expressionBuilder.Add(data, x => new { x.ResponseDueReminderDaysCount });

            }
            // The builder has not been sent at this point; the callers decide whether to execute
            // it or to wrap it in a request message.
            return expressionBuilder;
            
        }

        /// <summary>
        /// Create an outgoing package and return its id.
        /// </summary>
        public OutgoingPackage Create(
                string repositoryId,
                string name,
                Guid projectId,
                NotNullableGuid purposeTemplateId = null,
                string comment = null,
                DateTime? issueDueDate = null,
                int? issueReminderDaysBefore = null,
                ActiveDueDateType? acknowledgeDueType = null,
                DateTime? acknowledgeDueDate = null,
                int? acknowledgeDaysAfterIssue = null,
                int? acknowledgeReminderDaysBefore = null,
                ActiveDueDateType? responseDueType = null,
                DateTime? responseDueDate = null,
                int? responseDaysAfterIssue = null,
                int? responseReminderDaysBefore = null,
                NotNullableGuid projectItemAttributeTemplatesSetId = null,
                NotNullableGuid coverletterTemplate = null,
                string authenticationToken = null)
        {
            // This overload uses x => x.Id as the output selector and passes every other argument
            // through unchanged to the generic overload.
            return Create(repositoryId, x => x.Id,
                    name,
                    projectId,
                    purposeTemplateId,
                    comment,
                    issueDueDate,
                    issueReminderDaysBefore,
                    acknowledgeDueType,
                    acknowledgeDueDate,
                    acknowledgeDaysAfterIssue,
                    acknowledgeReminderDaysBefore,
                    responseDueType,
                    responseDueDate,
                    responseDaysAfterIssue,
                    responseReminderDaysBefore,
                    projectItemAttributeTemplatesSetId,
                    coverletterTemplate,
                    authenticationToken);
        }

        /// <summary>
        /// This is the same as the overload above, but the caller chooses the output selector. The
        /// authentication token is not part of the builder; it goes only to the final call.
        /// </summary>
        public OutgoingPackage Create<TOut>(
                string repositoryId,
                Expression<Func<OutgoingPackage, TOut>> outExpression,
                string name,
                Guid projectId,
                NotNullableGuid purposeTemplateId = null,
                string comment = null,
                DateTime? issueDueDate = null,
                int? issueReminderDaysBefore = null,
                ActiveDueDateType? acknowledgeDueType = null,
                DateTime? acknowledgeDueDate = null,
                int? acknowledgeDaysAfterIssue = null,
                int? acknowledgeReminderDaysBefore = null,
                ActiveDueDateType? responseDueType = null,
                DateTime? responseDueDate = null,
                int? responseDaysAfterIssue = null,
                int? responseReminderDaysBefore = null,
                NotNullableGuid projectItemAttributeTemplatesSetId = null,
                NotNullableGuid coverletterTemplate = null,
                string authenticationToken = null
        )
        {
            // The builder is assembled once from all the optional arguments, with null meaning
            // "leave this field out".
            var data = MakeExpression(name,
                projectId,
                purposeTemplateId,
                comment,
                issueDueDate,
                issueReminderDaysBefore,
                acknowledgeDueType,
                acknowledgeDueDate,
                acknowledgeDaysAfterIssue,
                acknowledgeReminderDaysBefore,
                responseDueType,
                responseDueDate,
                responseDaysAfterIssue,
                responseReminderDaysBefore,
                projectItemAttributeTemplatesSetId,
                coverletterTemplate
            );


            // This resolves to the inherited Create overload that takes the builder, selector and
            // token.
            return Create(repositoryId, data, outExpression, authenticationToken);
        }

        /// <summary>
        /// This is the request-message counterpart of Create. It has no token parameter, and it
        /// uses x =&gt; x.Id as the output selector.
        /// </summary>
        public ICreateRequestMessage<OutgoingPackage> CreateRequest(
            string repositoryId,
            string name,
            Guid projectId,
            NotNullableGuid purposeTemplateId = null,
            string comment = null,
            DateTime? issueDueDate = null,
            int? issueReminderDaysBefore = null,
            ActiveDueDateType? acknowledgeDueType = null,
            DateTime? acknowledgeDueDate = null,
            int? acknowledgeDaysAfterIssue = null,
            int? acknowledgeReminderDaysBefore = null,
            ActiveDueDateType? responseDueType = null,
            DateTime? responseDueDate = null,
            int? responseDaysAfterIssue = null,
            int? responseReminderDaysBefore = null,
            NotNullableGuid projectItemAttributeTemplatesSetId = null,
            NotNullableGuid coverletterTemplate = null)
        {

            return CreateRequest(repositoryId, x => x.Id,
                        name, projectId, purposeTemplateId, comment, issueDueDate, issueReminderDaysBefore,
                        acknowledgeDueType, acknowledgeDueDate, acknowledgeDaysAfterIssue, acknowledgeReminderDaysBefore,
                        responseDueType, responseDueDate, responseDaysAfterIssue, responseReminderDaysBefore, projectItemAttributeTemplatesSetId, coverletterTemplate
                );
        }
        /// <summary>
        /// This builds the same payload as the generic Create, but returns a request message
        /// instead of calling the inherited Create.
        /// </summary>
        public ICreateRequestMessage<OutgoingPackage> CreateRequest<TOut>(
            string repositoryId,
            Expression<Func<OutgoingPackage, TOut>> outExpression,
            string name,
            Guid projectId,
            NotNullableGuid purposeTemplateId = null,
            string comment = null,
            DateTime? issueDueDate = null,
            int? issueReminderDaysBefore = null,
            ActiveDueDateType? acknowledgeDueType = null,
            DateTime? acknowledgeDueDate = null,
            int? acknowledgeDaysAfterIssue = null,
            int? acknowledgeReminderDaysBefore = null,
            ActiveDueDateType? responseDueType = null,
            DateTime? responseDueDate = null,
            int? responseDaysAfterIssue = null,
            int? responseReminderDaysBefore = null,
            NotNullableGuid projectItemAttributeTemplatesSetId = null,
            NotNullableGuid coverletterTemplate = null)
        {
            var data = MakeExpression(name,
                projectId,
                purposeTemplateId,
                comment,
                issueDueDate,
                issueReminderDaysBefore,
                acknowledgeDueType,
                acknowledgeDueDate,
                acknowledgeDaysAfterIssue,
                acknowledgeReminderDaysBefore,
                responseDueType,
                responseDueDate,
                responseDaysAfterIssue,
                responseReminderDaysBefore,
                projectItemAttributeTemplatesSetId,
                coverletterTemplate
            );
            // The repository id comes third here, after the selector, unlike the inherited Create
            // call, and the final argument is always true.
            return m_client.CreateRequest(data, outExpression, repositoryId, true);

        }
        /// <summary>
        /// Mutates the caller's object in place. A null PurposeTemplate or CoverLetterTemplate is
        /// replaced by a stub whose Id is Guid.Empty. For example, an input with
        /// CoverLetterTemplate null leaves with CoverLetterTemplate.Id == Guid.Empty, and the
        /// caller still sees that stub after the update returns. A null input throws
        /// NullReferenceException at the first property read. Relations that are already set are
        /// left untouched.
        /// </summary>
        private static void FixNullRelations(OutgoingPackage input)
        {
            if (input.PurposeTemplate == null)
            {
                input.PurposeTemplate = new ProjectPurpose() { Id = Guid.Empty };
            }
            if (input.CoverLetterTemplate == null)
            {
                input.CoverLetterTemplate = new OutgoingPackageCoverLetterTemplate() { Id = Guid.Empty };
            }
        }



        public override void Update<TIn>(string repositoryId, Guid id, OutgoingPackage input,
            Expression<Func<OutgoingPackage, TIn>> propertyAccessExpression, string authenticationToken = null)
        {
            // This must run before the base call so the base sees the patched relations on input.
            FixNullRelations(input);

            base.Update(repositoryId, id, input, propertyAccessExpression, authenticationToken);
            
        }

        /// <summary>
        /// This override also patches the input first, then returns the base request without
        /// sending it here.
        /// </summary>
        public override ISingleItemRequestMessage<OutgoingPackage> UpdateRequest<TIn, TOut>(string repositoryId, Guid id,
            OutgoingPackage input, Expression<Func<OutgoingPackage, TIn>> inExpression,
            Expression<Func<OutgoingPackage, TOut>> outExpression)
        {
            FixNullRelations(input);

            return base.UpdateRequest(repositoryId, id, input, inExpression, outExpression);
        }

        /// <summary>
        /// This is the single-selector variant, with the same patch-then-delegate order as the
        /// other overrides.
        /// </summary>
        public override ISingleItemRequestMessage<OutgoingPackage> UpdateRequest<TIn>(string repositoryId, Guid id,
            OutgoingPackage input, Expression<Func<OutgoingPackage, TIn>> inExpression)
        {

            FixNullRelations(input);

            return base.UpdateRequest(repositoryId, id, input, inExpression);
        }
    }

}
