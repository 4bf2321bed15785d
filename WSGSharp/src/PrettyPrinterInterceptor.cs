using System.Net.Http;

namespace WSGSharp
{
}
