/*
 * Describes a received package: its type, name, code and classification, its purpose, and its
 * cover letter and package files as ReceiveTransmittal.File. It also holds the issuer info,
 * optional due dates with reminder counts, and ids that link it to the outgoing package and the
 * project link.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class IncomingTransmittal
    {
        public Guid Id { get; set; }

        public Guid ProjectId { get; set; }

        public PackageType Type { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string Comment { get; set; }

        public string ClassificationLabel { get; set; }

        public Guid PurposeId { get; set; }

        public string PurposeName { get; set; }

        public ReceiveTransmittal.File CoverLetterFile { get; set; }

        public ReceiveTransmittal.File PackageFile { get; set; }

        public string IssuedByInfo { get; set; }

        public DateTime? AcknowledgeDueDate { get; set; }

        /// <summary>
        /// Each reminder day count is nullable like its due date, so either one can be absent on
        /// its own.
        /// </summary>
        public int? AcknowledgeDueReminderDaysCount { get; set; }

        public DateTime? ResponseDueDate { get; set; }

        public int? ResponseDueReminderDaysCount { get; set; }

        /// <summary>
        /// Left null when no attribute template set id is given.
        /// </summary>
        public Guid? PackageItemAttributeTemplatesSetId { get; set; }
    
        public Guid OutgoingPackageId { get; set; }

        public Guid ProjectLinkId { get; set; }
    }
}
