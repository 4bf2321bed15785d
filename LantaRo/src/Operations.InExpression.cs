/*
 * Builds an expression builder that selects which fields of a save-draft request are sent, picking
 * one of two shapes depending on whether the request carries a full package object or only a
 * package id. With only an id, the id and the folder, item, attribute, file and recipient change
 * lists are selected. With a package object, its scalar fields are nested under Package, the same
 * change lists and template fields are added, and then each optional package reference that is set
 * is added separately. The builder comes from m_client and is returned to the caller.
 */
namespace LantaRo
{
    public partial class Operations
    {
        private WSGSharp.IExpressionBuilder<Operations.SaveDraftRequest> BuildInExpression(Operations.SaveDraftRequest request)
        {
            WSGSharp.IExpressionBuilder<Operations.SaveDraftRequest> builder = m_client.CreateExpressionBuilder<Operations.SaveDraftRequest>();
            // A request with neither a Package nor a PackageId throws before anything is added to
            // the builder.
            if (request.Package == null)
            {
                if (!request.PackageId.HasValue)
                {
                    throw new System.Exception("Package not specified");
                }
            }
            // Because of the guard above, PackageId always has a value when this branch is taken.
            if (request.Package == null)
            {
                builder.Add(request, x => new
                {
                    x.PackageId,
                    x.Folders,
                    x.FoldersToDelete,
                    x.FoldersToRename,
                    x.ItemsToMove,
                    x.Items,
                    x.ItemsToDelete,
                    x.Attributes,
                    x.AttributesToDelete,
                    x.Files,
                    x.Recipients,
                    x.RecipientsToDelete
                });
            }
            else
            {
                builder.Add(request, x => new
                {
                    Package = new
                    {
                        x.Package.Id,
                        x.Package.Name,
                        x.Package.ClassificationLabel,
                        x.Package.Comment,
                        x.Package.IssueDueDate,
                        x.Package.IssueDueReminderDaysCount,
                        x.Package.AcknowledgeDueActiveType,
                        x.Package.AcknowledgeDueDate,
                        x.Package.AcknowledgeDueDaysAfterIssue,
                        x.Package.AcknowledgeDueReminderDaysCount,
                        x.Package.ResponseDueActiveType,
                        x.Package.ResponseDueDate,
                        x.Package.ResponseDueDaysAfterIssue,
                        x.Package.ResponseDueReminderDaysCount,
                        x.AutoConsolidateForwardedResponses
                    },
                    x.Package.PurposeTemplate,
                    x.Folders,
                    x.FoldersToRename,
                    x.FoldersToDelete,
                    x.ItemsToMove,
                    x.Items,
                    x.ItemsToDelete,
                    x.Attributes,
                    x.AttributesToDelete,
                    x.Files,
                    x.Recipients,
                    x.RecipientsToDelete,
                    x.TemplateType,
                    x.TemplateId,
                    x.AutoConsolidateForwardedResponses
                });
                // Each optional reference is added in its own call only when it is non-null, so a
                // missing reference adds nothing to the selection.
                if (request.Package.Project != null)
                {
                    // For Project and DxMatrixRow only the Id is selected, while the templates set
                    // and cover letter template are selected whole.
                    builder.Add(request, x => new { x.Package.Project.Id });
                }
                if (request.Package.CoverLetterTemplate != null)
                {
                    builder.Add(request, x => new { x.Package.CoverLetterTemplate });
                }
                if (request.Package.PackageItemAttributeTemplatesSet != null)
                {
                    builder.Add(request, x => new { x.Package.PackageItemAttributeTemplatesSet });
                }
                if (request.Package.DxMatrixRow != null)
                {
                    builder.Add(request, x => new { x.Package.DxMatrixRow.Id });
                }
            }
            return builder;
        }
    }
}
