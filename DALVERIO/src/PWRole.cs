/*
 * Immutable record of one role entry: four strings set once by the constructor and exposed through
 * read-only properties.
 */
using System;

namespace DALVERIO
{
    public class PWRole
    {
        public String ItemType { get { return sItemType; } }
        public String Name { get { return sName; } }
        public String Type { get { return sType; } }
        public String Role { get { return sRole; } }

        /// <summary>
        /// These default to empty strings, but the constructor overwrites all four with whatever it
        /// is passed, null included.
        /// </summary>
        private String sItemType = string.Empty;
        private String sName = string.Empty;
        private String sType = string.Empty;
        private String sRole = string.Empty;
        
        public PWRole(String psItemType, String psName, String psType, String psRole)
        {
            sItemType = psItemType;
            sName = psName;
            sType = psType;
            sRole = psRole;
        }
    }
}
