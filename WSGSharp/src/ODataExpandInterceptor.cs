using System.Linq.Expressions;
using System.Net.Http;

namespace WSGSharp
{
}
