/*
 * Plain data holder for one datasource as GetPWDSConfigEntry builds it; every value, including the
 * SSO and STS flags, is stored as text.
 */
using System;

namespace DALVERIO
{
    public class PWDatasourceEntry
    {
        public String HostName { get; set; }
        public String FullName { get; set; }
        public String Name { get; set; }
        public String InternalName { get; set; }
        public String Type { get; set; }
        public String InterfaceType { get; set; }
        public String SSO { get; set; }
        public String STS { get; set; }
    }
}
