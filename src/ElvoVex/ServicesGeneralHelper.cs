using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ElvoVex
{
    public static class ServicesGeneralHelper
    {
        private enum TOKEN_INFORMATION_CLASS { TokenElevation = 20, TokenElevationType = 18, TokenLinkedToken = 19 }
        private enum TOKEN_ELEVATION_TYPE { TokenElevationTypeDefault = 1, TokenElevationTypeFull = 2, TokenElevationTypeLimited = 3 }

        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_LINKED_TOKEN { public IntPtr LinkedToken; }

        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_ELEVATION { public int TokenIsElevated; }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, IntPtr TokenInformation, int TokenInformationLength, out int ReturnLength);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CheckTokenMembership(IntPtr TokenHandle, IntPtr SidToCheck, out bool IsMember);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>Kill any running SMART processes.</summary>
        public static bool KillSmartProcesses()
        {
            string[] smartNames = { "SMARTBoardService", "SMARTInk" };
            foreach (var name in smartNames)
            {
                foreach (var p in Process.GetProcessesByName(name))
                {
                    try { p.Kill(); p.WaitForExit(2000); }
                    catch (Exception) { }
                }
            }
            return true;
        }

        /// <summary>Check if any SMART processes are running. Returns true if SMART is detected.</summary>
        public static bool AreSmartProcessesRunning()
        {
            string[] smartNames = { "SMARTBoardService", "SMARTInk", "SMARTBoard" };
            return smartNames.Any(name => Process.GetProcessesByName(name).Length > 0);
        }

        public static bool IsProcessElevated()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                int sizeTokenStruct = Marshal.SizeOf(typeof(TOKEN_ELEVATION));
                IntPtr pTokenStruct = Marshal.AllocHGlobal(sizeTokenStruct);

                try
                {
                    bool result = GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenElevation, pTokenStruct, sizeTokenStruct, out sizeTokenStruct);

                    if (!result) {
                        // Default to false if we can't determine elevation
                        return false;
                    }

                    TOKEN_ELEVATION tokenStruct = (TOKEN_ELEVATION)Marshal.PtrToStructure(pTokenStruct, typeof(TOKEN_ELEVATION));

                    // The function succeeded, return the status of being higher integrity
                    return tokenStruct.TokenIsElevated != 0;
                }
                finally
                {
                    Marshal.FreeHGlobal(pTokenStruct);
                }
            }
        }

        public static bool IsUserInAdministrators()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                SecurityIdentifier adminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                byte[] sid = new byte[adminSid.BinaryLength];
                adminSid.GetBinaryForm(sid, 0);

                IntPtr unmanagedSID = Marshal.AllocHGlobal(sid.Length);
                Marshal.Copy(sid, 0, unmanagedSID, sid.Length);

                try
                {
                    // First try simple token membership check
                    bool isMember;
                    if (CheckTokenMembership(identity.Token, unmanagedSID, out isMember) && isMember)
                    {
                        return true;
                    }

                    // For UAC-limited admins, check the linked token (elevated token)
                    bool isAdminWithLinkedToken = false;
                    int tokenInfLength = 4;
                    IntPtr elevationTypePtr = Marshal.AllocHGlobal(tokenInfLength);

                    try
                    {
                        if (GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenElevationType, elevationTypePtr, tokenInfLength, out tokenInfLength))
                        {
                            int tet = Marshal.ReadInt32(elevationTypePtr);
                            if (tet == (int)TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited)
                            {
                                // Check the linked (elevated) token
                                int linkedTokenSize = Marshal.SizeOf(typeof(TOKEN_LINKED_TOKEN));
                                IntPtr linkedTokenPtr = Marshal.AllocHGlobal(linkedTokenSize);

                                try
                                {
                                    if (GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenLinkedToken, linkedTokenPtr, linkedTokenSize, out tokenInfLength))
                                    {
                                        TOKEN_LINKED_TOKEN linkedToken = (TOKEN_LINKED_TOKEN)Marshal.PtrToStructure(linkedTokenPtr, typeof(TOKEN_LINKED_TOKEN));
                                        IntPtr linkedTok = linkedToken.LinkedToken;

                                        try
                                        {
                                            if (CheckTokenMembership(linkedTok, unmanagedSID, out isMember) && isMember)
                                            {
                                                isAdminWithLinkedToken = true;
                                            }
                                        }
                                        finally
                                        {
                                            // Clean up linked token handle
                                            if (linkedTok != IntPtr.Zero)
                                            {
                                                CloseHandle(linkedTok);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    Marshal.FreeHGlobal(linkedTokenPtr);
                                }
                            }
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(elevationTypePtr);
                    }

                    return isAdminWithLinkedToken;
                }
                finally
                {
                    Marshal.FreeHGlobal(unmanagedSID);
                }
            }
        }

        public static bool IsAdminStatus()
        {
            bool elevated = IsProcessElevated();
            bool adminMember = IsUserInAdministrators();

            // Use fire-and-forget for logging to avoid blocking on background thread issues
            ServicesLogHelper.LogAsync($"User is elavated = {elevated} and administrator = {adminMember}");

            if (elevated && adminMember)
            {
                return true;
            }
            if (!elevated && adminMember)
            {
                return true;
            }

            return false;
        }
    }
}
