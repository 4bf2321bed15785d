/*
 * Enumerates document file formats by extension, numbered 1 through 26 with no zero member, so a
 * default FileType value matches no named format.
 */
namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Document types
    /// </summary>
    public enum FileType
    {
        Html = 1,
        Mdb = 2,
        Dwg = 3,
        Dxf = 4,
        Dgn = 5,
        Hmr = 6,
        Xls = 7,
        Doc = 8,
        Ppt = 9,
        Ref = 10,
        Txt = 11,
        Ini = 12,
        Gif = 13,
        Bmp = 14,
        Tif = 15,
        Cit = 16,
        Cal = 17,
        Jpg = 18,
        Png = 19,
        Zip = 20,
        Rdl = 21,
        Red = 22,
        Xcm = 23,
        Jsm = 24,
        Dpr = 25,
        Pdf = 26
    }
}
