using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Ixtelin.WelmeVia
{
    public static class FileUtil
    {
        private const int CchRmMaxAppName = 255;
        private const int CchRmMaxSvcName = 63;
        private const int ErrorMoreData = 234;

        /// <summary>
        /// The processes holding the file open, asked of the Windows Restart Manager; empty where
        /// that can't be asked.
        /// </summary>
        public static IEnumerable<Process> WhoIsLocking(string path)
        {
            var processes = new List<Process>();
            uint handle;
            try
            {
                // The session key is a fresh GUID. A nonzero result, or a failure to load
                // rstrtmgr.dll, yields an empty list.
                if (RmStartSession(out handle, 0, Guid.NewGuid().ToString()) != 0)
                {
                    return processes;
                }
            }
            catch (Exception)
            {
                return processes;
            }

            try
            {
                string[] resources = { path };
                if (RmRegisterResources(handle, (uint)resources.Length, resources, 0, null, 0, null) != 0)
                {
                    return processes;
                }

                uint needed = 0;
                uint count = 0;
                uint reasons = 0;
                // The first call has no array and asks only for the count. Error 234 means
                // processes were found; any other result, including 0 when none hold the file,
                // leaves the list empty.
                int result = RmGetList(handle, out needed, ref count, null, ref reasons);
                if (result == ErrorMoreData)
                {
                    var infos = new RmProcessInfo[needed];
                    // The capacity passed in is the count just reported. If more processes appear
                    // before the second call, that call fails and the list stays empty.
                    count = needed;
                    if (RmGetList(handle, out needed, ref count, infos, ref reasons) == 0)
                    {
                        // After the second call, count holds the number of entries filled.
                        for (int i = 0; i < count; i++)
                        {
                            try
                            {
                                processes.Add(Process.GetProcessById(infos[i].Process.ProcessId));
                            }
                            catch (ArgumentException)
                            {
                                // the process has exited meanwhile
                            }
                        }
                    }
                }
            }
            finally
            {
                // A session that was started is always ended, even on the early returns.
                RmEndSession(handle);
            }

            return processes;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications, RmUniqueProcess[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, [In, Out] RmProcessInfo[] rgAffectedApps, ref uint lpdwRebootReasons);

        [StructLayout(LayoutKind.Sequential)]
        private struct RmUniqueProcess
        {
            public int ProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RmProcessInfo
        {
            public RmUniqueProcess Process;
            /// <summary>
            /// The +1 makes room for the terminating null, matching the native layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxAppName + 1)] public string AppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxSvcName + 1)] public string ServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)] public bool Restartable;
        }
    }
}
