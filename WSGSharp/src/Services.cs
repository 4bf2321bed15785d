using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace WSGSharp
{
}
