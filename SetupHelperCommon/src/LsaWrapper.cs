/*
 * Resolves an account name to its SID, opens the local computer's LSA policy and adds one named
 * user right to that SID. Translate throws before any policy handle exists if the name cannot be
 * resolved. A nonzero status from opening the policy or adding the right is turned into a Win32
 * error code and thrown as a Win32Exception. Once the policy handle is open, it is closed in a
 * finally block.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SetupHelperCommon
{
    /// <summary>
    /// Grants user rights (such as SeServiceLogonRight) to an account through the Local Security
    /// Authority policy of this computer.
    /// </summary>
    public class LsaWrapper
    {
        /// <summary>
        /// Access bits ORed together as the desiredAccess argument when the policy is opened in
        /// SetRight.
        /// </summary>
        private const int POLICY_CREATE_ACCOUNT = 0x00000010;
        private const int POLICY_LOOKUP_NAMES = 0x00000800;

        /// <summary>
        /// Length and MaximumLength count bytes, not characters, and Buffer is marshalled as a
        /// pointer to a null-terminated UTF-16 string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Buffer;
        }

        /// <summary>
        /// SetRight leaves every member zero except Length, as LsaOpenPolicy expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, int desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle, byte[] accountSid, LSA_UNICODE_STRING[] userRights, int countOfRights);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr objectHandle);

        /// <summary>
        /// Maps the NTSTATUS returned by the other LSA calls to a Win32 error code that
        /// Win32Exception can describe.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        /// <summary>
        /// Throws when the account cannot be resolved or the right cannot be granted.
        /// </summary>
        public void SetRight(string accountName, string privilegeName)
        {
            SecurityIdentifier sid = (SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier));
            byte[] sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);

            LSA_OBJECT_ATTRIBUTES attributes = new LSA_OBJECT_ATTRIBUTES();
            attributes.Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES));
            // IntPtr.Zero as the system name targets the local computer, and any nonzero status is
            // treated as a failure.
            uint status = LsaOpenPolicy(IntPtr.Zero, ref attributes, POLICY_CREATE_ACCOUNT | POLICY_LOOKUP_NAMES, out IntPtr policy);
            if (status != 0)
            {
                throw new Win32Exception(LsaNtStatusToWinError(status));
            }

            // The try starts only after a successful open, so LsaClose runs only on a handle that
            // LsaOpenPolicy returned.
            try
            {
                LSA_UNICODE_STRING[] rights = new LSA_UNICODE_STRING[1];
                rights[0].Buffer = privilegeName;
                // For "SeServiceLogonRight", which has 19 characters, Length is 38 bytes and
                // MaximumLength is 40, which counts the terminator.
                rights[0].Length = (ushort)(privilegeName.Length * sizeof(char));
                rights[0].MaximumLength = (ushort)((privilegeName.Length + 1) * sizeof(char));

                status = LsaAddAccountRights(policy, sidBytes, rights, 1);
                if (status != 0)
                {
                    throw new Win32Exception(LsaNtStatusToWinError(status));
                }
            }
            finally
            {
                // The status of LsaClose is not checked, so an exception thrown above propagates
                // unchanged.
                LsaClose(policy);
            }
        }
    }
}
