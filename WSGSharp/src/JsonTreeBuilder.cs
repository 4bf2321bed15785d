using Newtonsoft.Json.Linq;

namespace WSGSharp
{
}
