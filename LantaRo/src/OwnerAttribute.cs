/*
 * Attribute belonging to one Owner, as the Backward end of Own_Attrs.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class OwnerAttribute : Attribute
    {
        [RelatedClass("Own_Attrs", "Owner", Direction.Backward, false)]
        public Owner Owner { get; set; }
    }

}
