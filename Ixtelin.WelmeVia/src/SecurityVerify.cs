using System;
using System.Runtime.InteropServices;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Checks a file's Authenticode signature with WinVerifyTrust. Where that call can't be made
    /// (no wintrust.dll), no file counts as signed.
    /// </summary>
    public static class SecurityVerify
    {
        /// <summary>
        /// The generic Authenticode verification action of WinVerifyTrust.
        /// </summary>
        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        public static bool HasValidSignature(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            IntPtr fileInfoPtr = IntPtr.Zero;
            IntPtr dataPtr = IntPtr.Zero;
            try
            {
                // WinVerifyTrust reads the struct size from the first field, so it must be the
                // marshaled size.
                var fileInfo = new WinTrustFileInfo
                {
                    StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)),
                    FilePath = filePath
                };
                // Copied to unmanaged memory because WinTrustData points at it by address. Both
                // blocks are freed in finally.
                fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);

                var data = new WinTrustData
                {
                    StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    UIChoice = WinTrustDataUIChoice.None,
                    RevocationChecks = WinTrustDataRevocationChecks.None,
                    UnionChoice = WinTrustDataChoice.File,
                    StateAction = WinTrustDataStateAction.Ignore,
                    ProvFlags = WinTrustDataProvFlags.DisableMD2andMD4,
                    UIContext = WinTrustDataUIContext.Execute,
                    FileInfoPtr = fileInfoPtr
                };
                dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustData)));
                Marshal.StructureToPtr(data, dataPtr, false);

                Guid action = WintrustActionGenericVerifyV2;
                // A handle of -1 means no window, and with UIChoice None no UI is shown. Any
                // result but Success, including unsigned or untrusted, gives false.
                var result = (WinVerifyTrustResult)WinVerifyTrust(new IntPtr(-1), ref action, dataPtr);
                return result == WinVerifyTrustResult.Success;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // The zero checks cover a failure before either block was allocated.
                if (dataPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(dataPtr);
                }

                if (fileInfoPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fileInfoPtr);
                }
            }
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, ref Guid pgActionId, IntPtr pWvtData);

        /// <summary>
        /// Field order and types must match the native WINTRUST_FILE_INFO. Reordering them breaks
        /// the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint StructSize;
            [MarshalAs(UnmanagedType.LPWStr)] public string FilePath;
            public IntPtr FileHandle;
            public IntPtr KnownSubject;
        }

        /// <summary>
        /// Must match the native WINTRUST_DATA. FileInfoPtr sits where the native union holds the
        /// file pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustData
        {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SIPClientData;
            public WinTrustDataUIChoice UIChoice;
            public WinTrustDataRevocationChecks RevocationChecks;
            public WinTrustDataChoice UnionChoice;
            public IntPtr FileInfoPtr;
            public WinTrustDataStateAction StateAction;
            public IntPtr StateData;
            [MarshalAs(UnmanagedType.LPWStr)] public string URLReference;
            public WinTrustDataProvFlags ProvFlags;
            public WinTrustDataUIContext UIContext;
        }
    }
}
