/*
 * Simple data holders: one names the schema and class of an object, the other pairs such metadata
 * with an object of type T.
 */
namespace WSGSharp
{
    public class WSGMetadata
    {
        public string SchemaName
        {
            get;
            set;
        }
        public string ClassName
        {
            get;
            set;
        }
    }
    public class ObjectWithMetadata<T>
    {
        public WSGMetadata Metadata
        {
            get;
            set;
        }
        public T Object
        {
            get;
            set;
        }
    }
}
