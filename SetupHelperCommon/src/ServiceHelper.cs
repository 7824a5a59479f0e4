/*
 * Changes a Windows service's start type by calling the Service Control Manager directly through
 * advapi32. ChangeStartMode opens the manager, then opens the service with query and change-config
 * access, and calls ChangeServiceConfig with only the start type changed. It then closes both
 * handles. When a step fails it throws ExternalException, and for the config call the message
 * includes the Win32 error text.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace SetupHelperCommon
{
        public static class ServiceHelper
        {
            #region Constants
            /// <summary>
            /// Passed for service type and error control, so ChangeServiceConfig leaves those two
            /// settings as they are.
            /// </summary>
            private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;

            //Service Control Manager object specific access types
            private const uint SERVICE_QUERY_CONFIG = 0x00000001;
            /// <summary>
            /// Combined with SERVICE_QUERY_CONFIG, this is the access that OpenService requests;
            /// ChangeServiceConfig needs change-config access on the handle.
            /// </summary>
            private const uint SERVICE_CHANGE_CONFIG = 0x00000002;

            private const uint SC_MANAGER_ALL_ACCESS = 0x000F003F;
            #endregion
            #region Pinvoke

            /// <summary>
            /// Null string and array arguments, and IntPtr.Zero for the tag, leave the matching
            /// settings unchanged. SetLastError lets the failure code be read after a false return.
            /// </summary>
            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool ChangeServiceConfig(
            IntPtr hService,
            uint nServiceType,
            uint nStartType,
            uint nErrorControl,
            string lpBinaryPathName,
            string lpLoadOrderGroup,
            IntPtr lpdwTagId,
            [In] char[] lpDependencies,
            string lpServiceStartName,
            string lpPassword,
            string lpDisplayName);
            
            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            static extern IntPtr OpenService(
            IntPtr hScManager,
            string lpServiceName,
            uint dwDesiredAccess);
            
            [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr OpenSCManager(
                string machineName,
                string databaseName,
                uint dwAccess);
            
            [DllImport("advapi32.dll")]
            public static extern int CloseServiceHandle(IntPtr hScObject);
            #endregion
            /// <summary>
            /// The ServiceStartMode value is cast straight to the SCM start-type code. This works
            /// because the enum values match those codes: Boot 0, System 1, Automatic 2, Manual 3,
            /// Disabled 4.
            /// </summary>
            public static void ChangeStartMode(ServiceController service, ServiceStartMode mode)
            {
                // Null machine and database names open the manager on the local computer's active
                // services database.
                var scManagerHandle = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
                if (scManagerHandle == IntPtr.Zero)
                    throw new ExternalException("ChangeStartMode: Open Service Manager Error");

                var serviceHandle = OpenService(
                    scManagerHandle,
                    service.ServiceName,
                    SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG);
                if (serviceHandle == IntPtr.Zero)
                    throw new ExternalException("ChangeStartMode: Open Service Error");


                var result = ChangeServiceConfig(
                    serviceHandle,
                    SERVICE_NO_CHANGE,
                    (uint)mode,
                    SERVICE_NO_CHANGE,
                    null,
                    null,
                    IntPtr.Zero,
                    null,
                    null,
                    null,
                    null);

                if (result == false)
                {
                    // The code is read right after the failing call so that no other API call
                    // overwrites it. Win32Exception turns it into readable text; for example, code
                    // 5 gives the access-denied message.
                    int nError = Marshal.GetLastWin32Error();
                    var win32Exception = new System.ComponentModel.Win32Exception(nError);
                    throw new ExternalException("ChangeStartMode: Could not change service start type: "
                        + win32Exception.Message);
                }

                // Handles are closed in reverse order of opening: the service handle first, then
                // the manager handle.
                CloseServiceHandle(serviceHandle);
                CloseServiceHandle(scManagerHandle);
            }
    }
}
