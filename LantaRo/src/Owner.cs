/*
 * Owner entity with a name and Forward arrays of attributes, accounts and projects; the attributes
 * link matches OwnerAttribute.Owner through Own_Attrs.
 */
using WSGSharp;

namespace LantaRo
{
    public class Owner : BtsEntity
    {
        public string Name { get; set; }

        [RelatedClass("Own_Attrs", "Attr", Direction.Forward, false)]
        public OwnerAttribute[] Attributes { get; set; }


        [RelatedClass("Own_Accs", "Account", Direction.Forward, false)]
        public Account[] Accounts { get; set; }

        [RelatedClass("Own_Projs", "Proj", Direction.Forward, false)]
        public Project[] Projects { get; set; }
    }

}
