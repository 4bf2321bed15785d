using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// Owner's attributes, accounts and projects hang off it through one-to-many relations; Owner
    /// holds no foreign keys of its own.
    /// </summary>
    public class Owner : BtsEntity
    {
        public string Name { get; set; }

        /// <summary>
        /// Must match the relation name on OwnerAttribute.Owner so both ends map to the same link.
        /// </summary>
        [RelatedClass("Own_Attrs", "Attr", Direction.OneToMany, false)]
        public OwnerAttribute[] Attributes { get; set; }


        [RelatedClass("Own_Accs", "Account", Direction.OneToMany, false)]
        public Account[] Accounts { get; set; }

        [RelatedClass("Own_Projs", "Proj", Direction.OneToMany, false)]
        public Project[] Projects { get; set; }
    }

}
