using System;

namespace WSGSharp
{
    /// <summary>
    /// How many instances the other end of a relationship may hold.
    /// </summary>
    public enum Multiplicity
    {
        OneOrMany
    }

    /// <summary>
    /// Marks a member as a navigation to instances of another class through a relationship. On the
    /// wire the member is named RelationName-direction-ClassName (see <see cref="Parser.GetPrefix"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RelatedClassAttribute : Attribute
    {
        /// <param name="relationName">The relationship class.</param>
        /// <param name="className">The class at the other end; null means the class registered for the member's type.</param>
        /// <param name="direction">Forward when this end is the relationship's source.</param>
        /// <param name="includeAllProperties">Selects every property of the related instances.</param>
        public RelatedClassAttribute(string relationName, string className, Direction direction = Direction.Forward, bool includeAllProperties = false)
        {
            RelationName = relationName;
            ClassName = className;
            Direction = direction;
            IncludeAllProperties = includeAllProperties;
        }

        /// <summary>
        /// This form names the owner of the member's class, which is the relationship's source, so
        /// the navigation is Backward.
        /// </summary>
        public RelatedClassAttribute(string name, string className, Multiplicity multiplicity, bool isHardAttachment)
            : this(name, className, Direction.Backward)
        {
        }

        public string RelationName { get; private set; }
        public string ClassName { get; private set; }
        public Direction Direction { get; set; }
        public bool IncludeAllProperties { get; private set; }
    }

    /// <summary>
    /// Marks a class whose creation runs an operation on the service.
    /// </summary>
    public interface IOperationRequest
    {
    }
}
