using System;

namespace LantaRo
{
    /// <summary>
    /// Base for entities that are identified by a Guid.
    /// </summary>
    public abstract class BtsEntity
    {
        /// <summary>
        /// The ID of the entity
        /// </summary>
        public Guid Id { get; set; }
    }
}
