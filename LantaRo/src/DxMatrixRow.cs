/*
 * Models one row of a DX matrix, linked back to its matrix. The row's Data JSON is parsed on
 * demand into a DxMRowData and cached. DxMatrixRowClass passes a client and class name to
 * GetClass<DxMatrixRow>.
 */
using Newtonsoft.Json;
using WSGSharp;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    public class DxMatrixRow : BtsEntity
    {
        private DxMRowData m_parsedData;

        /// <summary>
        /// The related matrix
        /// </summary>
        [RelatedClass("DxM_DxMRows", "DxM", Direction.Backward, false)]
        public DxMatrix Matrix { get; set; }

        public string PurposeName { get; set; }

        public string RowName { get; set; }

        /// <summary>
        /// Extra Data for row
        /// </summary>
        public string Data { get; set; }

        public DxMRowData GetParsedData()
        {
            // Parsing happens once; after the cache is set, later changes to Data are ignored.
            if (m_parsedData == null)
            {
                if (!string.IsNullOrEmpty(Data))
                    m_parsedData = JsonConvert.DeserializeObject<DxMRowData>(Data);
                // Unlike the matrix, a row never returns null. Missing Data, or JSON that
                // deserializes to null, gives an empty DxMRowData, which is then cached.
                if (m_parsedData == null)
                    m_parsedData = new DxMRowData();
            }
            return m_parsedData;
        }
    }

    public class DxMatrixRowClass : GetClass<DxMatrixRow>
    {
        public DxMatrixRowClass(Client client, string className)
            : base(client, className)
        {
        }
    }
}
