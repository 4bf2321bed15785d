using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WSGSharp
{
}
