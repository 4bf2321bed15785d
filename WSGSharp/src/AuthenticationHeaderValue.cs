using System.Net.Http.Headers;

namespace WSGSharp
{
}
