/*
 * Lists seven orderings of transmittal id, company name and classification label; explicit values
 * 0 to 6 stay fixed if members are reordered.
 */
namespace LantaRo
{
    public enum SubfoldersPattern
    {
        TransmittalId = 0,
        TransmittalIdCompanyName = 1,
        CompanyNameTransmittalId = 2,
        CompanyName = 3,
        ClassificationLblTransmittalId = 4,
        ClassificationLbl = 5,
        CompanyNameClassificationLbl = 6
    }
}
