using System;
using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// Attribute tied to the project that owns it.
    /// </summary>
    public class ProjectAttribute : Attribute
    {
        /// <summary>
        /// Project is reached through the one-way "Proj_Attrs" relation.
        /// </summary>
        [RelatedClassAttribute("Proj_Attrs", "Proj", Direction.Backward, false)]
        public Project Project { get; set; }
    }
}
