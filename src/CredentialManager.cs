/*
 * Wraps the Windows Credential Manager calls in advapi32 to store, read and remove a generic
 * user-name and password credential under a target key. Passwords are stored in the blob as UTF-16
 * bytes with no terminator, and ReadCredentials decodes that same encoding, so the two methods
 * must change together. DeleteCredentials reads before deleting so that a missing entry counts as
 * success. The proxy sign-in window calls it just before AddDomainUserCredential so that each save
 * replaces the earlier entry.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MelleTor
{
    internal class CredentialManager
    {
        // Interop code

        public enum CRED_PERSIST : uint
        {
            /// <summary>
            /// Later members count on from here, so LOCAL_MACHINE is 2 and ENTERPRISE is 3. These
            /// numbers are cast straight into the native persist field, so their order must not
            /// change.
            /// </summary>
            SESSION = 1,
            LOCAL_MACHINE,
            ENTERPRISE
        }

        public enum CRED_TYPE : uint
        {
            /// <summary>
            /// GENERIC is 1 and the next five count on to 6, which makes MAXIMUM 7 and MAXIMUM_EX
            /// 1007.
            /// </summary>
            GENERIC = 1,
            DOMAIN_PASSWORD,
            DOMAIN_CERTIFICATE,
            DOMAIN_VISIBLE_PASSWORD,
            GENERIC_CERTIFICATE,
            DOMAIN_EXTENDED,
            MAXIMUM,      // Maximum supported cred type
            MAXIMUM_EX = MAXIMUM + 1000,  // Allow new applications to run on old OSes
        }

        /// <summary>
        /// The field order and widths must match the native CREDENTIALW layout exactly, because
        /// PtrToStructure and CredWrite map the fields by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CREDENTIAL
        {
            /// <summary>
            /// Declared as int although the enums are uint, so callers cast enum values in when
            /// filling the struct.
            /// </summary>
            public int flags;
            public int type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string targetName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME lastWritten;
            public int credentialBlobSize;
            public IntPtr credentialBlob;
            public int persist;
            public int attributeCount;
            public IntPtr credAttribute;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string targetAlias;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string userName;
        }

        /// <summary>
        /// With SetLastError set, Marshal.GetLastWin32Error right after the call returns this
        /// call's own error code.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CredRead(string target, CRED_TYPE type, int reservedFlag, out IntPtr credentialPtr);
        
        [DllImport("Advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] UInt32 flags);
        
        [DllImport("advapi32.dll", EntryPoint = "CredDelete", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CredClear(string target, CRED_TYPE type, int reservedFlag);

        internal static void AddDomainUserCredential(string key, string userName, string Password)
        {
            CREDENTIAL credential = new CREDENTIAL();
            credential.targetName = key;
            credential.type = (int)CRED_TYPE.GENERIC;
            credential.userName = userName;
            credential.attributeCount = 0;
            credential.persist = (int)CRED_PERSIST.ENTERPRISE;

            // This array is used only for its length, which is the UTF-16 byte count without a
            // terminator; for example, "abc" gives 6.
            byte[] pwd = Encoding.Unicode.GetBytes(Password);
            credential.credentialBlobSize = pwd.Length;
            // The allocated copy also ends in a two-byte terminator, but the size above excludes
            // it, so only the characters are stored.
            credential.credentialBlob = Marshal.StringToCoTaskMemUni(Password);

            bool written = CredWrite(ref credential, 0);
            // The error is captured before any other call can overwrite it. A failed write is only
            // logged; no exception reaches the caller.
            var lastError = Marshal.GetLastWin32Error();
            if (!written)
            {
                Logger.WriteToLog("Unable to save the credential " + key + ". Error code: " + lastError);
            }
        }

        public static void ReadCredentials(string key, ref string Username, ref string Password)
        {
            IntPtr nCredPtr;
            String sPassword = null;
            CREDENTIAL nativeCredential = new CREDENTIAL();

            // On success nCredPtr points to a native buffer that holds the credential, with its
            // strings and blob.
            var CredentialExists = CredRead(key, CRED_TYPE.GENERIC, 0, out nCredPtr);
            var lastError = Marshal.GetLastWin32Error();
            if (CredentialExists)
            {
                // Copies the native struct into a managed one, turning the LPWStr fields into
                // managed strings; the blob stays a pointer into native memory.
                nativeCredential = (CREDENTIAL)Marshal.PtrToStructure(nCredPtr, typeof(CREDENTIAL));

                // A zero-size blob yields an empty string rather than null, so null outputs mean
                // only that nothing was found.
                if (nativeCredential.credentialBlobSize > 0)
                {
                    byte[] pwd = new byte[nativeCredential.credentialBlobSize];
                    Marshal.Copy(nativeCredential.credentialBlob, pwd, 0, nativeCredential.credentialBlobSize);
                    sPassword = Encoding.Unicode.GetString(pwd);
                }
                else
                {
                    sPassword = String.Empty;
                }
                Username = nativeCredential.userName;
                Password = sPassword;
            }
            else
            {
                // Only this error code clears both outputs; any other read failure leaves the
                // caller's Username and Password unchanged.
                if (lastError == 1168)
                {
                    Username = null;
                    Password = null;
                }
            }
        }

        public static bool DeleteCredentials(string key)
        {
            IntPtr nCredPtr;
            bool isSuccess = false;
            // The read is only an existence check, and its result buffer is not used.
            var CredentialExists = CredRead(key, CRED_TYPE.GENERIC, 0, out nCredPtr);
            var lastError = Marshal.GetLastWin32Error();
            if (CredentialExists)
            {
                isSuccess = CredClear(key, CRED_TYPE.GENERIC, 0);
            }
            else
            {
                // A credential that is already absent counts as deleted. Any other read failure
                // returns false without trying to delete.
                if (lastError == 1168)
                {
                    isSuccess = true;
                }
            }
            return isSuccess;
        }
    }
}
