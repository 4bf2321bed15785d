using System;
using System.Text;

namespace DALVERIO
{
    /// <summary>
    /// Random names for generated test documents, drawn from the given set of characters.
    /// </summary>
    public static class GetRandomString
    {
        public const string LOWER_CASE = "abcdefghijklmnopqrstuvwxyz";

        private static readonly Random s_random = new Random();

        public static string GetARandomString(int iLength, string sCharacters)
        {
            StringBuilder sb = new StringBuilder(iLength);
            for (int i = 0; i < iLength; i++)
                sb.Append(sCharacters[s_random.Next(sCharacters.Length)]);
            return sb.ToString();
        }
    }
}
