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
        /// Project is reached Backward through the "Proj_Attrs" relation, whose source it is.
        /// </summary>
        [RelatedClassAttribute("Proj_Attrs", "Proj", Direction.Backward, false)]
        public Project Project { get; set; }
    }
}
