using System.Linq.Expressions;

namespace WSGSharp
{
}
