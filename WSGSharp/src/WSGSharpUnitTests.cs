using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Linq.Expressions;

namespace WSGSharp
{
}
