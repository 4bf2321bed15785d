/*
 * Models a DX matrix entity fetched through WSGSharp. RelatedClass attributes tie it to its
 * project, file, creating and deactivating participants, and its rows, while plain properties hold
 * dates, status and text. Its ExtendedData string holds JSON that GetParsedData turns into a
 * DxMatrixExtendedData on demand. DxMatrixClass only passes a client and class name to
 * GetClass<DxMatrix>.
 */
using System;
using Newtonsoft.Json;
using WSGSharp;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    public class DxMatrix : BtsEntity
    {
        /// <summary>
        /// Cache for GetParsedData. Once set it is returned as is, so later changes to ExtendedData
        /// are not seen.
        /// </summary>
        private DxMatrixExtendedData m_parsedData;

        /// <summary>
        /// The associated project
        /// </summary>
        [RelatedClass("Proj_DxMs", "Proj", Direction.Backward, false)]
        public Project Project { get; set; }

        /// <summary>
        /// The associated file
        /// </summary>
        [RelatedClass("File_DxMs", "File", Direction.Backward, false)]
        public File File { get; set; }

        /// <summary>
        /// The project participant that created the matrix
        /// </summary>
        [RelatedClass("ProjParticipant_DxMs_CreatedBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant CreatedBy { get; set; }

        /// <summary>
        /// The project participant that deactivated the matrix
        /// </summary>
        [RelatedClass("ProjParticipant_DxMs_DeactivatedBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant DeactivatedBy { get; set; }

        /// <summary>
        /// The rows of the related DX matrix
        /// </summary>
        [RelatedClass("DxM_DxMRows", "DxMRow", Direction.Forward, false)]
        public DxMatrixRow[] Rows { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime? DeactivatedDate { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Extra Data for Matrix
        /// </summary>
        public string ExtendedData { get; set; }

        public string FirstAttrName { get; set; }

        public string Text { get; set; }

        public string FoundBy { get; set; }

        public DateTime? FoundDate { get; set; }

        public PackageQuestionPriority Priority { get; set; }

        public DateTime? LastValidationDate { get; set; }

        public DxMatrixExtendedData GetParsedData()
        {
            if (m_parsedData != null)
                return m_parsedData;

            // Null, empty or whitespace-only text returns null and leaves the cache empty, so the
            // check runs again on the next call. JSON text that deserializes to null also leaves
            // the cache empty and returns null.
            if (string.IsNullOrWhiteSpace(ExtendedData))
                return null;
            m_parsedData = JsonConvert.DeserializeObject<DxMatrixExtendedData>(ExtendedData);
            return m_parsedData;
        }
    }

    public class DxMatrixClass : GetClass<DxMatrix>
    {
        public DxMatrixClass(Client client, string className)
            : base(client, className)
        {
        }
    }
}
