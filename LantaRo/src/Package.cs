/*
 * Plain entity carrying a package's name, comment, code and classification label.
 */
using System;

namespace LantaRo
{
    public class Package : BtsEntity
    {
        public String Name { get; set; }
        public String Comment { get; set; }
        public String Code { get; set; }
        public String ClassificationLabel { get; set; }
    }
}
