// Stand-in for the native client libraries (dmscli.dll ...) that 005's files bind with
// [DllImport]: the C# side of stubs/native. Each method here is the export of the same name; the
// gcc-built lib<name>.dll.so forwards to it once Register has handed it the method's pointer.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PWWrapper
{
    internal static class Exports
    {
        [DllImport("dmscli.dll", EntryPoint = "shim_register")]
        private static extern int RegisterDmscli(string name, IntPtr function);

        /// <summary>Hands the native stand-ins a pointer to each of their exports below.</summary>
        internal static void Register()
        {
            foreach (MethodInfo method in typeof(Dmscli).GetMethods(BindingFlags.Static | BindingFlags.Public))
                RegisterDmscli(method.Name, method.MethodHandle.GetFunctionPointer());
        }

        [ModuleInitializer]
        internal static void OnLoad()
        {
            RuntimeHelpers.RunClassConstructor(typeof(PWWrapper).TypeHandle);
        }

        private static readonly Dictionary<string, IntPtr> s_strings = new Dictionary<string, IntPtr>();

        /// <summary>A native copy of a string that stays valid for the life of the process.</summary>
        internal static IntPtr NativeString(string value)
        {
            if (value == null)
                return IntPtr.Zero;
            IntPtr copy;
            lock (s_strings)
            {
                if (!s_strings.TryGetValue(value, out copy))
                    s_strings[value] = copy = Marshal.StringToHGlobalUni(value);
            }
            return copy;
        }

        internal static unsafe string Text(char* value)
        {
            return value == null ? null : new string(value);
        }

        internal static int Bool(bool value)
        {
            return value ? 1 : 0;
        }
    }

    /// <summary>dmscli.dll</summary>
    public static class Dmscli
    {
        [UnmanagedCallersOnly]
        public static IntPtr aaApi_GetDatasourceHostname(int index)
        {
            return Exports.NativeString(PWWrapper.DatasourceSetting(index, PWWrapper.GCFG_HOST));
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaApi_GetDatasourceInternalName(int index)
        {
            return Exports.NativeString(PWWrapper.aaApi_GetDatasourceName(index));
        }

        [UnmanagedCallersOnly]
        public static int aaApi_GetDatasourceType(int index)
        {
            string type = PWWrapper.DatasourceSetting(index, PWWrapper.GCFG_DBTYPE);
            return type == null ? 0 : int.Parse(type);
        }

        /// <summary>Every datasource of the stand-in is reached through the one interface it has, ODBC (1).</summary>
        [UnmanagedCallersOnly]
        public static int aaApi_GetDatasourceInterfaceType(int index)
        {
            return PWWrapper.aaApi_GetDatasourceName(index) == null ? 0 : 1;
        }

        [UnmanagedCallersOnly]
        public static int aaApi_IsDatasourceSSO(int index)
        {
            return Exports.Bool(PWWrapper.DatasourceSetting(index, PWWrapper.GCFG_SSO) == "1");
        }

        /// <summary>No datasource of the stand-in signs in through a token service.</summary>
        [UnmanagedCallersOnly]
        public static int aaApi_IsDatasourceSTS(int index)
        {
            return Exports.Bool(false);
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_SelectDatasourcesByServer2(uint flags, char* server, uint type)
        {
            return PWWrapper.SelectDatasourcesByServer(new string(server));
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_CreateStorage(int id, char* name, char* description, char* node, char* path, char* protocol)
        {
            return Exports.Bool(PWWrapper.CreateStorage(id, Exports.Text(name), Exports.Text(description), Exports.Text(node), Exports.Text(path), Exports.Text(protocol)));
        }

        /// <summary>Fills the caller's structure: its size, user free space, user volume size, total volume size, total file size.</summary>
        [UnmanagedCallersOnly]
        public static unsafe int aaApi_GetStorageAttributes(int id, ulong* attributes)
        {
            return Exports.Bool(PWWrapper.GetStorageAttributes(id, out attributes[1], out attributes[2], out attributes[3], out attributes[4]));
        }

        [UnmanagedCallersOnly]
        public static int aaApi_DowngradeProjectToFolder(int id, int subProjects)
        {
            return Exports.Bool(PWWrapper.DowngradeProjectToFolder(id, subProjects != 0));
        }
    }
}
