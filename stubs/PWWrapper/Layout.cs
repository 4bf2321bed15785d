// Stand-in layout: the module's files write the datasource API as PWWrapper.X inside namespace
// DALVERIO (and as DALVERIO.PWWrapper.X); this class makes those names bind to the stand-in.
namespace DALVERIO
{
    public class PWWrapper : global::PWWrapper.PWWrapper
    {
    }
}
