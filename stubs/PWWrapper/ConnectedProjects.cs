// Stand-in for the datasource's record of the connected (cloud) project a folder is linked to:
// one row of dms_cprj per linked folder.
using System;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>The connected project the folder is linked to, or the empty Guid.</summary>
        public static Guid GetConnectedProjectGuid(int projectId)
        {
            object value = Scalar("select o_cprjguid from dms_cprj where o_projectno = @p0", projectId);
            return value == null ? Guid.Empty : Guid.Parse((string)value);
        }

        /// <summary>Links the folder to the connected project, in place of a link it had; false when there is no such folder.</summary>
        public static bool SetConnectedProjectGuid(int projectId, Guid connectedProjectId)
        {
            if (ScalarInt("select count(*) from dms_proj where o_projectno = @p0", projectId) == 0)
                return SetError(ERR_NOT_FOUND, projectId.ToString());
            Execute(Db, "insert or replace into dms_cprj (o_projectno, o_cprjguid) values (@p0, @p1)", projectId, connectedProjectId.ToString());
            return Ok();
        }
    }
}
