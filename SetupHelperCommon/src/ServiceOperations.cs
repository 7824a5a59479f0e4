/*
 * Stops, starts, kills, disables and re-enables Windows services during setup, logging each step
 * through CustomActions.LogInfo with the pObject passed in. StopService and StartService find the
 * service by exact name and skip the work when IsServiceRunning already shows the wanted state.
 * Otherwise they poll the status once a second for up to 300 seconds. GetServiceStartType turns
 * the registry Start value into the words Boot, System, Automatic or Manual, which are the same
 * words EnableServiceProcess accepts. Each method catches its own exceptions and logs them, so
 * callers learn of a failure only from the log or from the service's state.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace SetupHelperCommon
{
    class ServiceOperations
    {
        /// <summary>
        /// Scans all installed services for an exact, case-sensitive name match and returns true
        /// only if that service is Running. A missing service, any other status, or an exception
        /// gives false.
        /// </summary>
        internal static bool IsServiceRunning(object pObject, string serviceName)
        {
            bool isServiceRunning = false;

            try
            {
                ServiceController[] services = ServiceController.GetServices();

                foreach (ServiceController service in services)
                {
                    if (service.ServiceName.Equals(serviceName))
                    {
                        if (service.Status == ServiceControllerStatus.Running)
                        {
                            CustomActions.LogInfo(pObject, string.Format("IsServiceRunning: Debug-> {0} is running.", serviceName));
                            isServiceRunning = true;
                        }
                        else
                        {
                            CustomActions.LogInfo(pObject, string.Format("IsServiceRunning: Debug-> {0} is not running.", serviceName));
                        }
                        // Service names are unique, so the scan ends at the first match.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomActions.LogInfo(pObject, string.Format("isServiceRunning: {0} Exception: {1}", serviceName, ex.Message));
            }

            return isServiceRunning;
        }

        /// <summary>
        /// Does nothing when no service has this exact name or when it is not running. Otherwise it
        /// requests a stop and polls until the status is Stopped or 300 seconds have passed.
        /// </summary>
        public static void StopService(object pObject, string serviceName)
        {
            try
            {
                ServiceController[] services = ServiceController.GetServices();

                foreach (ServiceController service in services)
                {
                    if (service.ServiceName.Equals(serviceName))
                    {
                        // A fresh controller opened by name is used for the stop and the polling;
                        // the enumerated instance only serves to find the match.
                        ServiceController sc = new ServiceController(serviceName);

                        CustomActions.LogInfo(pObject, string.Format("StopService: Debug-> {0} Status = {1}", serviceName, sc.Status));

                        // Any status other than Running, such as Paused or StopPending, ends here
                        // without Stop being called.
                        if (!IsServiceRunning(pObject, serviceName))
                        {
                            break;
                        }

                        sc.Stop();

                        // Counts one-second sleeps, so it ends as the elapsed seconds; for
                        // example, it is 300 when the limit is reached.
                        int waitTime = 0;

                        // Waits for 5 mins for the service to stop
                        while (sc.Status != ServiceControllerStatus.Stopped && waitTime < 300)
                        {
                            Thread.Sleep(1000);
                            waitTime++;
                            // ServiceController caches Status, so without Refresh the loop would
                            // keep seeing the old value and run the full 300 seconds.
                            sc.Refresh();
                        }

                        CustomActions.LogInfo(pObject, string.Format("StopService: Debug-> Elapsed time (in sec) for stopping {0}: {1}", serviceName, waitTime.ToString()));
                        CustomActions.LogInfo(pObject, string.Format("StopService: Debug-> {0} Status = {1}", serviceName, sc.Status));

                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            break;
                        }
                        else
                        {
                            CustomActions.LogInfo(pObject, string.Format("StopService: Debug-> {0} has not stopped.", serviceName));
                            // This exception is caught by the handler below and only logged, so a
                            // caller must check the service state itself, for instance before
                            // calling KillServiceProcess.
                            throw new Exception(string.Format("StopService: Debug-> {0} has not stopped.", serviceName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomActions.LogInfo(pObject, string.Format("StopService: {0} Exception: {1}", serviceName, ex.Message));
            }
        }

        /// <summary>
        /// Mirrors StopService: it does nothing when the service is missing or already Running.
        /// Otherwise it calls Start and polls once a second, for up to 300 seconds, until the
        /// status is Running.
        /// </summary>
        public static void StartService(object pObject, string serviceName)
        {
            try
            {
                ServiceController[] services = ServiceController.GetServices();

                foreach (ServiceController service in services)
                {
                    if (service.ServiceName.Equals(serviceName))
                    {
                        ServiceController sc = new ServiceController(serviceName);

                        CustomActions.LogInfo(pObject, string.Format("StartService: Debug-> {0} Status = {1}", serviceName, sc.Status));

                        // Only a Running service skips Start; any other status, Paused included,
                        // goes on to the Start call.
                        if (IsServiceRunning(pObject, serviceName))
                        {
                            break;
                        }

                        sc.Start();

                        int waitTime = 0;

                        // Waits for 5 mins for the service to start
                        while (sc.Status != ServiceControllerStatus.Running && waitTime < 300)
                        {
                            Thread.Sleep(1000);
                            waitTime++;
                            sc.Refresh();
                        }

                        CustomActions.LogInfo(pObject, string.Format("StartService: Debug-> Elapsed time (in sec) for starting {0}: {1}", serviceName, waitTime.ToString()));
                        CustomActions.LogInfo(pObject, string.Format("StartService: Debug-> {0} Status = {1}", serviceName, sc.Status));

                        if (sc.Status == ServiceControllerStatus.Running)
                        {
                            break;
                        }
                        else
                        {
                            CustomActions.LogInfo(pObject, string.Format("StartService: Debug-> {0} has not started.", serviceName));
                            // Caught and logged by the handler below, the same way as the stop
                            // timeout.
                            throw new Exception(string.Format("StartService: Debug-> {0} has not started.", serviceName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomActions.LogInfo(pObject, string.Format("StartService: {0} Exception: {1}", serviceName, ex.Message));
            }
        }

        /// <summary>
        /// For a service name that does not exist, reading the status throws, and the outer catch
        /// logs the exception.
        /// </summary>
        public static void KillServiceProcess(object pObject, string serviceName)
        {
            try
            {
                // A service left stopping by a failed stop is the one to kill, so only a stopped
                // service is left alone.
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        return;
                    }
                }

                try
                {
                    CustomActions.LogInfo(pObject, string.Format("KillServiceProcess: Debug-> Service {0} is still running, lets try to kill the process.", serviceName));
                    // Finds processes whose image name, without .exe, equals the service name. A
                    // service whose executable has a different name yields no processes, so
                    // nothing is killed.
                    Process[] prs = Process.GetProcessesByName(serviceName);
                    foreach (Process pr in prs)
                    {
                        // Each process gets up to 30 seconds to exit after the kill. An exception
                        // here stops the loop, leaves any later processes untouched, and is logged
                        // by the inner catch.
                        pr.Kill();
                        pr.WaitForExit(30000);
                        pr.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    CustomActions.LogInfo(pObject, string.Format("KillServiceProcess: Debug-> Could not stop the service {0} Exception: {1}", serviceName, ex.Message));
                }
            }
            catch (Exception ex)
            {
                CustomActions.LogInfo(pObject, string.Format("KillServiceProcess: {0} Exception: {1}", serviceName, ex.Message));
            }

        }

        /// <summary>
        /// Sets the start type to Disabled without stopping the service. Any exception, such as one
        /// thrown by ChangeStartMode, is logged and not passed on.
        /// </summary>
        public static void DisableServiceProcess(object pObject, string serviceName)
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);

                ServiceHelper.ChangeStartMode(service, ServiceStartMode.Disabled);

                service.Close();

                CustomActions.LogInfo(pObject, string.Format("DisableServiceProcess: Debug-> Disabled service: {0}", serviceName));
            }
            catch (Exception ex)
            {
                CustomActions.LogInfo(pObject, string.Format("DisableServiceProcess: {0} Exception: {1}", serviceName, ex.Message));
            }
        }

        /// <summary>
        /// Maps serviceStartType to a ServiceStartMode by exact, case-sensitive text: Boot, System,
        /// Automatic or Manual. Empty, whitespace-only or unknown text gives Automatic; for
        /// example, "manual" in lower case becomes Automatic.
        /// </summary>
        public static void EnableServiceProcess(object pObject, string serviceName, string serviceStartType)
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);

                CustomActions.LogInfo(pObject, string.Format("EnableServiceProcess: Debug-> Enabling service: {0} with a start type of: {1}", serviceName, serviceStartType));
                if (string.IsNullOrWhiteSpace(serviceStartType))
                {
                    // Replacing the parameter makes the final log line show Automatic. For unknown
                    // text, the final line still shows the original text even though Automatic was
                    // applied.
                    serviceStartType = "Automatic";
                    CustomActions.LogInfo(pObject, string.Format("EnableServiceProcess: For service: {0} the start type was not found, defaulting to: {1}", serviceName, serviceStartType));
                    ServiceHelper.ChangeStartMode(service, ServiceStartMode.Automatic);
                }
                else if (serviceStartType == "Boot")
                {
                    CustomActions.LogInfo(pObject, string.Format("EnableServiceProcess: For service: {0} the start type of the service is: 'Boot'", serviceName));
                    ServiceHelper.ChangeStartMode(service, ServiceStartMode.Boot);
                }
                else if (serviceStartType == "System")
                {
                    CustomActions.LogInfo(pObject, string.Format("EnableServiceProcess: For service: {0} the start type of the service is: 'System'", serviceName));
                    ServiceHelper.ChangeStartMode(service, ServiceStartMode.System);
                }
                else if (serviceStartType == "Automatic")
                {
                    CustomActions.LogInfo(pObject, string.Format("EnableServiceProcess: For service: {0} the start type of the service is: 'Automatic'", serviceName));
                    ServiceHelper.ChangeStartMode(service, ServiceStartMode.Automatic);
                }
                else if (serviceStartType == "Manual")
                {
                    CustomActions.LogInfo(pObject, string.Format("EnableServiceProcess: For service: {0} the start type of the service is: 'Manual'", serviceName));
                    ServiceHelper.ChangeStartMode(service, ServiceStartMode.Manual);
                }
                else
                {
                    CustomActions.LogInfo(pObject, string.Format("EnableServiceProcess: For service: {0} the DEFAULT start type of the service is: 'Automatic'", serviceName));
                    ServiceHelper.ChangeStartMode(service, ServiceStartMode.Automatic);
                }

                service.Close();
                CustomActions.LogInfo(pObject, string.Format("EnableServiceProcess: Debug-> Enabled service: {0} with the start type of: {1}", serviceName, serviceStartType));
            }
            catch (Exception ex)
            {
                CustomActions.LogInfo(pObject, string.Format("EnableServiceProcess: {0} Exception: {1}", serviceName, ex.Message));
            }
        }

        /// <summary>
        /// Returns Boot, System, Automatic or Manual from the service's registry Start value, with
        /// Automatic as the fallback. On an exception it logs and returns whatever startType held
        /// at that point, which is empty if nothing had been assigned yet.
        /// </summary>
        internal static string GetServiceStartType(string serviceName, object pObject)
        {
            string startType = string.Empty;
            string registrySubKey = $@"SYSTEM\CurrentControlSet\Services\{serviceName}";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registrySubKey))
                {
                    // key is null when the service has no registry key, which makes registryValue
                    // null; the "2" default covers a key that has no Start value.
                    object registryValue = key?.GetValue("Start", "2");
                    if (registryValue != null)
                    {
                        // The (int) cast expects a DWORD value; for example, Start = 3 becomes "3"
                        // and then maps to Manual.
                        string stringValue = Convert.ToString((int)registryValue);
                        if (!string.IsNullOrWhiteSpace(stringValue))
                        {
                            CustomActions.LogInfo(pObject, string.Format("GetServiceStartType: Debug-> The value from registry key '{0}' is: '{1}'", registrySubKey, stringValue));
                            switch (stringValue)
                            {
                                case "0":
                                    startType = "Boot";
                                    CustomActions.LogInfo(pObject, string.Format("GetServiceStartType: For service: {0} the start type of the service is: {1}", serviceName, startType));
                                    break;
                                case "1":
                                    startType = "System";
                                    CustomActions.LogInfo(pObject, string.Format("GetServiceStartType: For service: {0} the start type of the service is: {1}", serviceName, startType));
                                    break;
                                case "2":
                                    startType = "Automatic";
                                    CustomActions.LogInfo(pObject, string.Format("GetServiceStartType: For service: {0} the start type of the service is: {1}", serviceName, startType));
                                    break;
                                case "3":
                                    startType = "Manual";
                                    CustomActions.LogInfo(pObject, string.Format("GetServiceStartType: For service: {0} the start type of the service is: {1}", serviceName, startType));
                                    break;
                                // Any other code, such as 4 for a disabled service, is reported as
                                // Automatic.
                                default:
                                    startType = "Automatic";
                                    CustomActions.LogInfo(pObject, string.Format("GetServiceStartType: For service: {0} the DEFAULT start type of the service is: {1}", serviceName, startType));
                                    break;
                            }
                        }
                        // Returns here whenever a value was read, so the _START_TYPE property is
                        // set only on the path below.
                        return startType;
                    }
                    // Reached only when the service key is missing; startType is then still empty
                    // and becomes Automatic.
                    if (string.IsNullOrWhiteSpace(startType))
                    {
                        startType = "Automatic";
                        CustomActions.LogInfo(pObject, string.Format("GetServiceStartType: Couldn't find the registry entry for the service: {0}, the start type of the service is now: {1}", serviceName, startType));
                    }
                    // Stores the result in a property named after the service; for a service named
                    // Svc, it sets Svc_START_TYPE to Automatic.
                    CustomActions.SetProperty(pObject, serviceName + "_START_TYPE", startType);
                }
            }
            catch (Exception ex)
            {
                CustomActions.LogInfo(pObject, string.Format("GetServiceStartType: {0} Exception: {1}", serviceName, ex.Message));
            }
            return startType;
        }

    }
}
