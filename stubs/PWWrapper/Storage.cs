// Stand-in for the datasource client API (PWWrapper): storage areas (dms_stor). Each storage
// area is a folder on disk; a folder's documents keep their files in <storage path>/<folder code>.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>The value is the index of the column in s_storageColumns.</summary>
        public enum StorageProperty
        {
            Name = 1, DBStorageName = 1, STOP_STORAGE_NAME = 1, STORAGE_PROP_NAME = 1, STR_NAME = 1, StorageArea = 1, aaAPI_STORAGE_NAME = 1, nName = 1,
            Description = 2, STOP_STORAGE_DESCRIPTION = 2, STORAGE_PROP_DESCRIPTION = 2,
            Host = 3, StorageBridge = 3, STOP_STORAGE_NODENAME = 3, STORAGE_PROP_HOST = 3, ServerName = 3, Storage_ServerId = 3,
            Path = 4, NETPATH = 4, PATH = 4, STOP_STORAGE_DIRECTORY = 4, STORAGE_PROP_BASEPATH = 4, StoragePath = 4, Storage_NetworkPath = 4,
            STOP_STORAGE_PROTOCOL = 5, STORAGE_PROP_PROTOCOL = 5,
        }

        private static readonly string[] s_storageColumns = { "o_storno", "o_storname", "o_stordesc", "o_nodename", "o_path", "o_protocol" };

        public static int aaApi_SelectStorage(int storageId)
        {
            return SelectInto("storage", "select * from dms_stor where o_storno = @p0", storageId);
        }

        public static int aaApi_SelectAllStorages()
        {
            return SelectInto("storage", "select * from dms_stor order by o_storname");
        }

        public static int aaApi_GetStorageId(int index)
        {
            return SelectedInt("storage", "o_storno", index);
        }

        public static string aaApi_GetStorageStringProperty(StorageProperty property, int index)
        {
            return SelectedString("storage", s_storageColumns[(int)property], index);
        }

        /// <summary>The storage area of that name (case ignored), or 0.</summary>
        public static int GetStorageAreaId(string name)
        {
            int id = ScalarInt("select o_storno from dms_stor where lower(o_storname) = lower(@p0)", name);
            if (id == 0)
                SetError(ERR_NOT_FOUND, name);
            return id;
        }

        public static SortedList<int, string> GetStoragesById()
        {
            return IdNameList("select o_storno, o_storname from dms_stor");
        }

        private static SortedList<int, string> IdNameList(string sql)
        {
            SortedList<int, string> list = new SortedList<int, string>();
            if (Db != null)
                foreach (DataRow row in Select(Db, sql).Rows)
                    list[Convert.ToInt32(row[0])] = row[1].ToString();
            return list;
        }

        /// <summary>Creates a storage area and its folder; a positive id is kept, 0 takes the next one.</summary>
        public static bool CreateStorage(int storageId, string name, string description, string node, string path, string protocol)
        {
            if (Db == null)
                return false;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(path))
                return SetError(ERR_INVALID);
            if (ScalarInt("select count(*) from dms_stor where lower(o_storname) = lower(@p0) or o_storno = @p1", name, storageId) > 0)
                return SetError(ERR_EXISTS, name);
            Directory.CreateDirectory(path);
            Execute(Db, "insert into dms_stor (o_storno, o_storname, o_stordesc, o_nodename, o_path, o_protocol) values (nullif(@p0, 0), @p1, @p2, @p3, @p4, @p5)",
                storageId, name, description ?? "", node ?? "", path, protocol ?? "");
            return Ok();
        }

        /// <summary>Free and total space of the volume that holds a storage area, and the size of the files in it.</summary>
        public static bool GetStorageAttributes(int storageId, out ulong freeSpace, out ulong volumeSize, out ulong totalVolumeSize, out ulong fileSize)
        {
            freeSpace = volumeSize = totalVolumeSize = fileSize = 0;
            string path = Convert.ToString(Scalar("select o_path from dms_stor where o_storno = @p0", storageId));
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return SetError(ERR_NOT_FOUND, path);
            DriveInfo drive = new DriveInfo(System.IO.Path.GetFullPath(path));
            freeSpace = (ulong)drive.AvailableFreeSpace;
            volumeSize = totalVolumeSize = (ulong)drive.TotalSize;
            foreach (FileInfo file in new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories))
                fileSize += (ulong)file.Length;
            return Ok();
        }
    }
}
