/*
 * Checks Windows credentials by calling LogonUser with the batch logon type and testing the
 * resulting token for membership in the built-in Administrators group. ValidateUser turns every
 * failure into false, while ValidateUserAdmin returns false on a failed logon and wraps any other
 * exception.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SetupHelperCommon
{
    public class UserValidation
    {

        /// <summary>
        /// Win32 logon-type values for LogonUser; only LOGON32_LOGON_BATCH is passed below.
        /// </summary>
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_LOGON_NETWORK = 3;
        public const int LOGON32_LOGON_BATCH = 4;
        public const int LOGON32_LOGON_SERVICE = 5;
        public const int LOGON32_LOGON_UNLOCK = 7;
        public const int LOGON32_LOGON_NETWORK_CLEARTEXT = 8;
        public const int LOGON32_LOGON_NEW_CREDENTIALS = 9;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Returns true only when the logon succeeds and the account is an administrator; bad
        /// credentials and non-admin accounts both yield false.
        /// </summary>
        public static bool ValidateUser(string user, string password, string domain)
        {
            var token = IntPtr.Zero;
            try
            {
                // A provider value of 0 selects the default logon provider.
                var ok = LogonUser(user, domain, password, LOGON32_LOGON_BATCH, 0, ref token);
                Console.WriteLine(ok);
                // A failed logon becomes an exception built from the last Win32 error, which the
                // catch below turns into false.
                if (!ok)
                    throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());

                return IsUserTokenAdmin(token);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Unlike ValidateUser, a rejected logon returns false without an exception, and other
        /// errors are rethrown with the domain and user name (not the password) in the message.
        /// </summary>
        public static bool ValidateUserAdmin(string user, string password, string domain)
        {
            bool isAdmin = false;
            IntPtr token = IntPtr.Zero;
            try
            {
                bool ok = LogonUser(user, domain, password, LOGON32_LOGON_BATCH, 0, ref token);
                if (ok)
                {
                    isAdmin = IsUserTokenAdmin(token);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ValidateUserAdmin() failed with arguments domainName: " + domain + " userName: " + user, ex);
            }
            finally
            {
                CloseHandle(token);
            }

            return isAdmin;
        }

        /// <summary>
        /// Builds a WindowsIdentity from the logon token and asks a WindowsPrincipal whether it is
        /// in the built-in Administrator role.
        /// </summary>
        private static bool IsUserTokenAdmin(IntPtr userToken)
        {
            using (var newId = new WindowsIdentity(userToken))
            {
                WindowsPrincipal principal = new WindowsPrincipal(newId);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
