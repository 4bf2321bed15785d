/*
 * Storage holds a read-only snapshot of one storage record fetched through the wrapper. The
 * constructor selects the record by ID, then reads each string property from that selection. If
 * the select fails, every field keeps its empty default.
 */
namespace Bentley.ProjectWise.PowerShell.Common
{
    using PWWrapper = DALVERIO.PWWrapper;

    #region Storage
    public class Storage
    {
        #region Members
        /// <summary>
        /// Empty strings and an ID of 0 are what an instance holds when the select fails.
        /// </summary>
        private string _name = string.Empty;
        private int _id = 0;
        private string _description = string.Empty;
        private string _host = string.Empty;
        private string _path = string.Empty;
        private string _protocol = string.Empty;
        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        public int ID
        {
            get { return _id; }
        }

        /// <summary>
        /// StorageID returns the same _id as ID.
        /// </summary>
        public int StorageID
        {
            get { return _id; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Host
        {
            get { return _host; }
        }

        public string Path
        {
            get { return _path; }
        }

        public string Protocol
        {
            get { return _protocol; }
        }

        #endregion

        #region Constructors

        public Storage(int storageID, string name, string description, string host, string path, string protocol)
        {
            // The select must come before the property reads, since those reads take values from
            // the current selection. Any result other than 1 returns early, so ID stays 0.
            if (1 != PWWrapper.aaApi_SelectStorage(storageID))
                return;

            _id = storageID;
            // The 0 argument reads from the first entry of the selection, which the select call
            // made by ID.
            _name = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STORAGE_PROP_NAME, 0);
            _description = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STORAGE_PROP_DESCRIPTION, 0);
            _host = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STORAGE_PROP_HOST, 0);
            _path = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STORAGE_PROP_BASEPATH, 0);
            _protocol = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STORAGE_PROP_PROTOCOL, 0);
           
        }
        #endregion
    }
    #endregion
}
