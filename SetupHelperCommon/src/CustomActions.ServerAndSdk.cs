/*
 * Implements installer custom actions for a server product and its SDK, called either from a suite
 * engine through a dispatch object that GetExtensionFromDispatch unwraps, or from a Windows
 * Installer Session. The service actions find a Windows service by name, stop or start it, and
 * wait up to a fixed timeout. They report outcomes through installer properties such as ERRORMSG,
 * ERROR_MESSAGE_9 and ONUPGRADE_SERVICES_STOPPED. Other actions run SendRequestToGUS.exe with
 * arguments built from properties, compute how old the last database backup is, back up a
 * configuration folder by renaming it, and maintain the machine-level GSC_SDK variable by
 * comparing the installing version with related products found through the upgrade code. Most
 * actions catch every exception, log it and still return success, so a failure shows up only in
 * the log or in a property read afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Deployment.WindowsInstaller;
using Trinet.Core.IO.Ntfs;

namespace SetupHelperCommon
{
    /// <summary>
    /// This class contains the custom action to support the Lantedor Security Center
    /// </summary>
    public partial class CustomActions
    {
        /// <summary>
        /// Stop LantedorServer service
        /// </summary>
        /// <param name="pObject">MSI Installation data</param>
        /// <returns>ActionResult.Success or ActionResult.Failure</returns>
        public static ActionResult StopLantedorServerEx(object pObject)
        {
            LogInfo(pObject, "DEBUG-> StopLantedorServerEx called");

            // All installed services are scanned, and each ServiceName is compared with
            // LantedorServerServiceName by ordinal, case-sensitive equality, so a name that
            // differs only in letter case is not matched.
            ServiceController[] serviceController = ServiceController.GetServices();
            foreach (var service in serviceController)
            {
                if (service.ServiceName.Equals(LantedorServerServiceName))
                {
                    LogInfo(pObject,
                        $"StopLantedorServerEx: LantedorServer status is: {service.Status}");

                    // A service that is already stopped or stopping needs no action. Returning
                    // here also skips the CanStop test, which is false for a stopped service.
                    if (Equals(service.Status, ServiceControllerStatus.Stopped) ||
                        Equals(service.Status, ServiceControllerStatus.StopPending))
                    {
                        LogInfo(pObject, "StartLantedorServerEx: DEBUG-> LantedorServer service is stopped or stop pending");
                        return ActionResult.Success;
                    }

                    try
                    {
                        // Only a running or start-pending service that accepts stop requests is
                        // stopped. A paused service, or one with CanStop false, falls to the else
                        // branch and is left as it is.
                        if ((Equals(service.Status, ServiceControllerStatus.Running) ||
                            Equals(service.Status, ServiceControllerStatus.StartPending)) && service.CanStop)
                        {
                            LogInfo(pObject,
                                $"StopLantedorServerEx: DEBUG-> Attempting to stop the LantedorServer service.");

                            // WaitForStatus blocks for at most 400 seconds and throws a
                            // System.ServiceProcess.TimeoutException if Stopped is not reached.
                            // The general catch below logs it, and the action still reports
                            // success.
                            var timeSpan = TimeSpan.FromSeconds(400);
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, timeSpan);
                            LogInfo(pObject, $"StopLantedorServerEx: DEBUG-> LantedorServer service has been stopped");
                            service.Dispose();
                        }
                        else
                        {
                            LogInfo(pObject,
                                "StopLantedorServerEx: LantedorServer service cannot be stopped.");
                        }
                    }
                    catch (Win32Exception win32ExceptionEx)
                    {
                        LogInfo(pObject,
                            $"StopLantedorServerEx: Win32Exception: could not stop the LantedorServer Service: (An error occurred when accessing a system API).\nException: {win32ExceptionEx}");
                    }
                    catch (Exception ex)
                    {
                        LogInfo(pObject, $"StopLantedorServerEx: DEBUG->An error has occurred while trying to stop LantedorServer service: {ex.Message}");
                    }
                }
            }

            // Success is returned whether the service was stopped, missing or unstoppable, or
            // threw, so the installer never aborts on this action.
            return ActionResult.Success;
        }

        /// <summary>
        /// Suite entry point that stops each service named in SERVICES_STOP_LIST, a
        /// semicolon-separated list such as A;B. Each running, stoppable service has its start type
        /// recorded in the property &lt;name&gt;_START_TYPE, is disabled with sc.exe, and is then
        /// stopped within 300 seconds. A service that cannot be stopped, or any exception, sets
        /// ONUPGRADE_SERVICES_STOPPED to 0 and ERROR_MESSAGE_9 to a resolved message. Only a silent
        /// or passive install then returns ErrorInstallFailure.
        /// </summary>
        public UInt32 StopServicesListSuite(object pDispatch)
        {
            ISuiteExtension pObject = GetExtensionFromDispatch(pDispatch);
            // The silent and passive flags are read before the try, so the catch block can use
            // them to choose the return code as well.
            bool bSilentProperties = pObject.get_Property("ISSilentInstall").ToBoolean();
            bool bPassiveProperties = pObject.get_Property("ISPassiveInstall").ToBoolean();

            try
            {
                string servicesToStop = pObject.get_Property("SERVICES_STOP_LIST");

                pObject.LogInfo($"DEBUG->StopServicesListSuite called with services list: {servicesToStop}");

                // Names are handled in list order. An exception on one name leaves the loop, so
                // later names in the list are not processed.
                var servicesSplit = servicesToStop.Split(';');
                foreach (string serviceSplitted in servicesSplit)
                {
                    if (ServiceOperations.IsServiceRunning(pObject, serviceSplitted))
                    {
                        ServiceController[] serviceController1 = new ServiceController[] {new ServiceController(serviceSplitted)};
                        if (serviceController1[0].CanStop)
                        {
                            string exceptionMessage;
                            // The start type is captured only while the property is still empty. A
                            // repeated call after this method has already disabled the service
                            // therefore keeps the earlier value instead of recording Disabled.
                            var startType = GetProperty(pObject, $"{serviceSplitted}_START_TYPE");

                            if(string.IsNullOrWhiteSpace(startType))
                            {
                                var serviceStartType =
                                    ServiceOperations.GetServiceStartType(serviceSplitted,pObject);

                                SetProperty(pObject, $"{serviceSplitted}_START_TYPE", serviceStartType);
                            }

                            // sc.exe from the system folder sets the start type to disabled, which
                            // keeps the service from being started again until its start type
                            // changes. A failed run is only logged, and the stop still goes ahead.
                            if (!Functions.RunProcess($@"{System.Environment.GetFolderPath(System.Environment.SpecialFolder.System)}\sc.exe", $"config {serviceSplitted} start= disabled", out exceptionMessage))
                            {
                                pObject.LogInfo(exceptionMessage);
                            }
                            else
                            {
                                pObject.LogInfo($@"DEBUG->{serviceSplitted} service was disabled.");
                            }
                            // A stop-pending service is only logged. Of the other states, only
                            // Running or StartPending leads to Stop, so a paused service is
                            // neither stopped nor logged.
                            if (!Equals(serviceController1[0].Status, ServiceControllerStatus.StopPending))
                            {
                                if (Equals(serviceController1[0].Status, ServiceControllerStatus.Running) || Equals(serviceController1[0].Status, ServiceControllerStatus.StartPending))
                                {
                                    // WaitForStatus throws when 300 seconds pass without reaching
                                    // Stopped. That exception goes to the outer catch and ends
                                    // processing of the whole list.
                                    TimeSpan timeSpan = TimeSpan.FromSeconds(300);

                                    serviceController1[0].Stop();
                                    serviceController1[0].WaitForStatus(ServiceControllerStatus.Stopped, timeSpan);
                                    pObject.LogInfo($"DEBUG->The service {serviceSplitted} has been stopped ");
                                    serviceController1[0].Dispose();
                                }
                            }
                            else
                            {
                                pObject.LogInfo($"DEBUG->{serviceSplitted} service is stopped or stop pending");
                            }

                        }
                        else
                        {
                            pObject.LogInfo($"DEBUG-> The service {serviceSplitted} cannot be stopped.");
                            pObject.set_Property("ONUPGRADE_SERVICES_STOPPED", "0");

                            string errorMessage = pObject.ResolveString("IDS_CANT_STOP_SERVICES_UPGRADE");
                            pObject.LogInfo(errorMessage);

                            pObject.set_Property("ERROR_MESSAGE_9", errorMessage);
                            // An interactive install does not return here; it keeps looping over
                            // the remaining names, leaving the failure recorded in the two
                            // properties set above.
                            if (bPassiveProperties || bSilentProperties)
                            {
                                return ErrorInstallFailure;
                            }
                        }
                    }
                    else
                    {
                        pObject.LogInfo("DEBUG->The service was not running, nothing to do.");
                    }
                }
            }
            catch (Exception ex2)
            {
                // Any exception lands here, including a stop timeout or a failure to open a listed
                // service. The same two properties are set as for an unstoppable service.
                pObject.LogInfo($"DEBUG->An error has occurred while trying to stop the service: {ex2.Message}");
                pObject.set_Property("ONUPGRADE_SERVICES_STOPPED", "0");

                string errorMessage = pObject.ResolveString("IDS_CANT_STOP_SERVICES_UPGRADE");
                pObject.LogInfo(errorMessage);
                pObject.set_Property("ERROR_MESSAGE_9", errorMessage);
                if (bPassiveProperties || bSilentProperties)
                {
                    return ErrorInstallFailure;
                }
            }
            // Zero is returned both on full success and for failures in an interactive install,
            // where the outcome is carried only by the properties set above.
            return 0u;
        }

        /// <summary>
        /// Suite wrapper that unwraps the dispatch object and passes on the ActionResult of
        /// StartLantedorServerEx as an unsigned return code.
        /// </summary>
        public UInt32 StartLantedorServerSuite(object pDispatch)
        {
            return (uint)StartLantedorServerEx(GetExtensionFromDispatch(pDispatch));
        }

        /// <summary>
        /// Start Lantedor Service
        /// </summary>
        /// <param name="pObject">MSI Installation data</param>
        /// <returns>ActionResult.Success or ActionResult.Failure</returns>
        public static ActionResult StartLantedorServerEx(object pObject)
        {

            LogInfo(pObject, "DEBUG->StartLantedorServerEx called");

            ServiceController[] serviceController = ServiceController.GetServices();
            foreach (var service in serviceController)
            {
                if (service.ServiceName.Equals(LantedorServerServiceName))
                {
                    // A running or start-pending service counts as already started and is left
                    // untouched.
                    if (Equals(service.Status, ServiceControllerStatus.Running) ||
                        Equals(service.Status, ServiceControllerStatus.StartPending))
                    {
                        LogInfo(pObject, "StartLantedorServerEx: DEBUG->LantedorServer service is running or a start pending");
                        return ActionResult.Success;
                    }

                    try
                    {
                        var timeSpan = TimeSpan.FromSeconds(400);
                        LogInfo(pObject, "StartLantedorServerEx: LantedorServer status is: " + service.Status);
                        // Start is attempted for Stopped and StopPending alike, then the call
                        // waits up to 400 seconds for Running. Any other state, such as Paused, is
                        // only logged. A start error or timeout is caught and logged, and success
                        // is still returned.
                        if (Equals(service.Status, ServiceControllerStatus.Stopped) ||
                            Equals(service.Status, ServiceControllerStatus.StopPending))
                        {
                            service.Start();
                            service.WaitForStatus(ServiceControllerStatus.Running, timeSpan);
                            LogInfo(pObject, "StartLantedorServerEx: DEBUG->LantedorServer service has been started ");
                            service.Dispose();
                        }
                        else
                        {
                            LogInfo(pObject, "StartLantedorServerEx: Cannot start LantedorServer service. It is not stopped.");
                        }
                    }
                    catch (Win32Exception win32ExceptionEx)
                    {
                        LogInfo(pObject,
                            "StartLantedorServerEx: Win32Exception: could not start the LantedorServer Service: (An error occurred when accessing a system API).\nException: " +
                            win32ExceptionEx);
                    }
                    catch (Exception ex)
                    {
                          LogInfo(pObject, "StartLantedorServerEx: DEBUG->An error has occurred while trying to start LantedorServer service " + ex.Message);
                    }
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Suite wrapper around ValidateLantedorServerRunningEx, which reports its result only
        /// through ERRORMSG.
        /// </summary>
        public UInt32 ValidateLantedorServerServiceRunningSuite(object pDispatch)
        {
            return (uint)ValidateLantedorServerRunningEx(GetExtensionFromDispatch(pDispatch));
        }

        /// <summary>
        /// When the service exists but is neither running nor start-pending, the resolved
        /// ID_LANTEDORSERVERSERVNOTRUNNING text is stored in ERRORMSG; an exception does the same.
        /// When the service is not installed, ERRORMSG is not touched. Resolving the string casts
        /// pObject to ISuiteExtension, so a suite extension object must be passed.
        /// </summary>
        private static ActionResult ValidateLantedorServerRunningEx(object pObject)
        {
            LogInfo(pObject, "DEBUG->ValidateLantedorServerRunningEx called");
            try
            {
                ServiceController[] serviceController = ServiceController.GetServices();
                foreach (var service in serviceController)
                {
                    if (service.ServiceName.Equals(LantedorServerServiceName))
                    {
                        if (Equals(service.Status, ServiceControllerStatus.Running) ||
                        Equals(service.Status, ServiceControllerStatus.StartPending))
                        {
                            LogInfo(pObject,
                        $"ValidateLantedorServerRunningEx: DEBUG->LantedorServer service is running or a start is pending, status is: {service.Status}");
                             return ActionResult.Success;
                        }

                        LogInfo(pObject,
                            $"ValidateLantedorServerRunningEx: DEBUG->Setup detected that the LantedorServer service is not running. You must restart the service manually, status is: {service.Status}");

                        var errorMsg = ((ISuiteExtension) pObject).ResolveString("ID_LANTEDORSERVERSERVNOTRUNNING");
                        SetProperty(pObject, "ERRORMSG", errorMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                LogInfo(pObject,
                    $"ValidateLantedorServerRunningEx: DEBUG->An error has occurred while trying to validate if the LantedorServer service is running {ex.Message}");

                var errorMsg = ((ISuiteExtension) pObject).ResolveString("ID_LANTEDORSERVERSERVNOTRUNNING");
                SetProperty(pObject, "ERRORMSG", errorMsg);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Request sending to GUS client executable
        /// </summary>
        /// <param name="pObject">MSI Session data</param>
        /// <returns>ActionResult.Success or ActionResult.Failure</returns>
        public static ActionResult SendRequestToGusCA(
           object pObject)
        {
            string processToInvoke = "";

            try    
            {
                // SETUPSUPPORTDIR is joined by plain concatenation, so it must end with a path
                // separator for the executable path to be valid.
                processToInvoke = GetProperty(pObject, "SETUPSUPPORTDIR") +
                                  "SendRequestToGUS.exe";
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                //Set the process start info.
                processStartInfo.FileName = processToInvoke;
                // Only the server admin password is passed. It is escaped by EscapeProcessArgument
                // and wrapped in double quotes, so it arrives as one argument even when it holds
                // spaces or quotes.
                processStartInfo.Arguments = $"-p \"{EscapeProcessArgument(GetProperty(pObject, "SERVERADMIN_PASSWORD"))}\"";
                processStartInfo.CreateNoWindow = false;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;


                Process proc = new Process();
                proc.StartInfo = processStartInfo;

                LogInfo(pObject, "DEBUG->notify GUS " + processStartInfo.FileName);

                proc.Start();
                // The tool gets 120000 ms, two minutes. A timeout or a nonzero exit code is only
                // logged; WaitForExit does not end the process, and the action still returns
                // success.
                if (!proc.WaitForExit(120000))
                {
                    LogInfo(pObject, "DEBUG->fail to notify GUS timeout issue");
                }
                else
                {
                    if (proc.ExitCode != 0)
                    {
                        LogInfo(pObject, "DEBUG->fail to notify GUS exit code issue");
                    }
                }
            }
            catch (Exception ex)
            {
                LogInfo(pObject,
                    $"DEBUG->An error has occurred while {processToInvoke} was called: {ex.Message}");
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Suite wrapper; the Session-based entry point below forwards to the same
        /// SendRequestToGusEx, which reads properties and logs through object-typed helpers.
        /// </summary>
        public UInt32 SendRequestToGusSuite(object pDispatch)
        {
            return (uint)SendRequestToGusEx(GetExtensionFromDispatch(pDispatch));
        }

        /// <summary>
        /// Windows Installer entry point for the same GUS notification as the suite wrapper above.
        /// </summary>
        [CustomAction]
        public static ActionResult SendRequestToGusMsi(Session session)
        {
            return SendRequestToGusEx(session);
        }

        /// <summary>
        /// Request sending to GUS client executable
        /// </summary>
        /// <param name="pObject">MSI Session data</param>
        /// <returns>ActionResult.Success or ActionResult.Failure</returns>
        private static ActionResult SendRequestToGusEx(object pObject)
        {
            // Builds the SendRequestToGUS.exe command line from installer properties, adding each
            // option only when its property is set. It then runs the tool hidden, with the support
            // directory as working folder, and waits two minutes. Example: a password,
            // GUSNOTIFYCODE E, COLLECT Anonymous, and DISPLAYCHECKFORUPDATES true with
            // PRODUCT_UPDATES empty give -p "…" -e E -c 1 -u true.
            var processToInvoke = string.Empty;
            var gusCommandLine = string.Empty;

            try
            {
                var supportDirectory = GetProperty(pObject, "SETUPSUPPORTDIR");

                processToInvoke = Path.Combine(supportDirectory, "SendRequestToGUS.exe");

                var password = GetProperty(pObject, "SERVERADMIN_PASSWORD");

                var usageDataEntryPoint = GetProperty(pObject, "GUSNOTIFYCODE");

                var usageDataCollectPolicy = GetProperty(pObject, "COLLECT");

                var usageDataCheckForUpdates = GetProperty(pObject, "DISPLAYCHECKFORUPDATES");

                var usageDataAvailableIntegrations = GetProperty(pObject, "DISPLAYGUSINTEGRATION");


                if (!string.IsNullOrWhiteSpace(password))
                {
                    LogInfo(pObject, "SendRequestToGusEx: DEBUG-> Adding ServerAdmin password to GUS arguments");
                    // The password option carries no leading space, while every later option
                    // starts with one, so with no password the command line begins with a space.
                    gusCommandLine += $"-p \"{EscapeProcessArgument(password)}\"";
                }

                if (!string.IsNullOrWhiteSpace(usageDataEntryPoint))
                {
                    LogInfo(pObject, "SendRequestToGusEx: DEBUG-> Adding GUS notify code to GUS arguments");
                    // The notify code is added without quotes or escaping, so it arrives as a
                    // single argument only if it contains no spaces.
                    gusCommandLine += $" -e {usageDataEntryPoint}";
                }

                // Only set collection policy if available. All other commands are optional.
                if (!string.IsNullOrWhiteSpace(usageDataCollectPolicy))
                {
                    int? collectionPolicyCommandValue = null;

                    LogInfo(pObject, "SendRequestToGusEx: DEBUG-> Adding collect policy to GUS arguments");
                    // Maps the COLLECT text to a number: Off to 0, Anonymous to 1, On to 2.
                    // Matching is case-sensitive. Any other text leaves the nullable empty, and
                    // interpolation writes nothing for it, so the line gets -c with no value.
                    switch (usageDataCollectPolicy)
                    {
                        case "Off":
                            collectionPolicyCommandValue = 0;
                            break;
                        case "Anonymous":
                            collectionPolicyCommandValue = 1;
                            break;
                        case "On":
                            collectionPolicyCommandValue = 2;
                            break;

                    }
                    gusCommandLine += $" -c {collectionPolicyCommandValue}";
                }

                // Only set if available. It's already ignored if Server admin password & entry point are missing.
                if (!string.IsNullOrWhiteSpace(usageDataCheckForUpdates) && Convert.ToBoolean(usageDataCheckForUpdates))
                {
                    // Reached only when DISPLAYCHECKFORUPDATES converts to true. Convert.ToBoolean
                    // accepts just true or false in any letter case, and other text throws a
                    // FormatException that skips starting the tool.
                    var checkForUpdates = GetProperty(pObject, "PRODUCT_UPDATES");
                    LogInfo(pObject, $"SendRequestToGusEx: DEBUG-> PRODUCT_UPDATES={checkForUpdates}");
                    if (string.IsNullOrWhiteSpace(checkForUpdates))
                    {
                        // Treat it like an opt out approach.
                        checkForUpdates = "true";
                    }

                    // An empty PRODUCT_UPDATES becomes true, and the value is lowercased, so True
                    // is passed as true. Any other non-empty text is passed through without
                    // validation.
                    gusCommandLine += $" -u {checkForUpdates.ToLower()}";
                }

                // Only set if available. It's already ignored if Server admin password & entry point are missing.
                if (!string.IsNullOrWhiteSpace(usageDataAvailableIntegrations) && Convert.ToBoolean(usageDataAvailableIntegrations))
                {
                    // Same rules as for -u: an empty GUS_INTEGRATION defaults to true, and the
                    // value is lowercased for the -i option.
                    var availableIntegrations = GetProperty(pObject, "GUS_INTEGRATION");
                    LogInfo(pObject, $"SendRequestToGusEx: DEBUG-> GUS_INTEGRATION={availableIntegrations}");
                    if (string.IsNullOrWhiteSpace(availableIntegrations))
                    {
                        // Treat it like an opt out approach.
                        availableIntegrations = "true";
                    }

                    gusCommandLine += $" -i {availableIntegrations.ToLower()}";
                }

                // CreateNoWindow together with a hidden window style keeps a console from
                // appearing. WorkingDirectory makes the support folder the tool's current
                // directory.
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = processToInvoke,
                    Arguments = gusCommandLine,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = supportDirectory
                };

                var proc = new Process { StartInfo = processStartInfo };

                LogInfo(pObject, $"SendRequestToGusEx: DEBUG-> Notify GUS path: {processStartInfo.FileName}");

                // Hide the password in the log
                var loggedArguments = processStartInfo.Arguments;
                if (!string.IsNullOrWhiteSpace(password))
                {
                    // The replacement searches for exactly the escaped and quoted form added
                    // above, so the logged line shows -p "xxxxxxxx" in place of the password.
                    loggedArguments = loggedArguments.Replace($"-p \"{EscapeProcessArgument(password)}\"", "-p \"xxxxxxxx\"");
                }

                LogInfo(pObject, $"SendRequestToGusEx: DEBUG-> Arguments: {loggedArguments}");

                proc.Start();
                // ExitCode is read only after WaitForExit returned true, when the process has
                // ended. A timeout or a nonzero code is only logged.
                if (!proc.WaitForExit(120000))
                {
                    LogInfo(pObject, "SendRequestToGusEx: DEBUG-> Failed to notify GUS timeout issue");
                }
                else
                {
                    var exitCode = proc.ExitCode;

                    LogInfo(pObject, $"SendRequestToGusEx: DEBUG-> SendRequestToGUS.exe exit code: {exitCode}");

                    if (exitCode != 0)
                    {
                        LogInfo(pObject, "SendRequestToGusEx: DEBUG-> Failed to notify GUS exit code issue.");
                    }
                }
            }
            catch (Exception ex)
            {
                LogInfo(pObject, $"SendRequestToGusEx: DEBUG-> An error has occurred while {processToInvoke} was called: {ex.Message}");
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Escapes a value so that it is passed as a single quoted process argument
        /// </summary>
        /// <param name="argument">The raw argument value</param>
        /// <returns>The escaped value, to be placed between double quotes</returns>
        private static string EscapeProcessArgument(string argument)
        {
            // Follows the Windows command-line quoting rules. A run of backslashes before a double
            // quote is doubled and the quote gets its own backslash: a"b becomes a\"b, and a\"b
            // becomes a\\\"b, which the parser reads back as a\"b.
            var escaped = Regex.Replace(argument, @"(\\*)""", @"$1$1\""");
            // Backslashes at the very end are doubled, so c\ becomes c\\ and the closing quote
            // that the caller adds is not read as escaped.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// Get last MicrosoftSQL database backup time in hours based
        /// on a UTC timestamp formatted as {FormatProvider(en-US]) dd\/mm\/yyyy hh:mm:ss
        /// </summary>
        /// <param name="pObject">MSI Installation data</param>
        /// <returns>ActionResult.Success or ActionResult.Failure</returns>
        public static ActionResult GetLastDatabaseBackupHours(object pObject)
        {
            // Stores the whole hours since the backup in HOURS_SINCE_LAST_BACKUP. The cast
            // truncates toward zero, so 47.9 hours gives 47, and a future time gives a negative
            // number because no clamp is applied. Empty or unparsable text makes GetTimeSpan
            // throw, and the raw string is copied to LAST_DATABASE_BACKUP_UKNOWN_OR_NEVER.
            LogInfo(pObject, "DEBUG->GetLastDatabaseBackup called");

            string time = GetProperty(pObject, "LAST_DATABASE_BACKUP_DATE_UTC");

            try
            {
                var ts = GetTimeSpan(time);
                var hoursSinceLastBackup = (int)ts.TotalHours;

                SetProperty(pObject, "HOURS_SINCE_LAST_BACKUP", hoursSinceLastBackup.ToString());
            }
            catch (Exception ex)
            {
                LogInfo(pObject, ex.Message);
                SetProperty(pObject, "LAST_DATABASE_BACKUP_UKNOWN_OR_NEVER", time);
            }
            return ActionResult.Success;
        }


        /// <summary>
        /// Get last MicrosoftSQL database backup time in days based
        /// on a UTC timestamp formatted as {FormatProvider(en-US]) dd\/mm\/yyyy hh:mm:ss
        /// </summary>
        /// <param name="pDispatch">MSI Installation data</param>
        /// <returns>ActionResult.Success or ActionResult.Failure</returns>
        public UInt32 GetLastDatabaseBackupDays(object pDispatch)
        {
            // Suite wrapper around GetLastDatabaseBackupDaysEx.
            return (uint)GetLastDatabaseBackupDaysEx(GetExtensionFromDispatch(pDispatch));
        }

        /// <summary>
        /// Windows Installer entry point for the same computation as the suite wrapper above.
        /// </summary>
        [CustomAction]
        public static ActionResult GetLastDatabaseBackupDaysMsi(Session session)
        {
            return GetLastDatabaseBackupDaysEx(session);
        }

        public static ActionResult GetLastDatabaseBackupDaysEx(object pObject)
        {
            LogInfo(pObject, "DEBUG->GetLastDatabaseBackupDays called");


            var time = GetProperty(pObject, "LAST_DATABASE_BACKUP_DATE_UTC");

            // An empty value becomes Unknown, which DateTime.Parse rejects, so the catch below
            // records Unknown in LAST_DATABASE_BACKUP_UKNOWN_OR_NEVER rather than an empty string.
            if (string.IsNullOrEmpty(time))
            {
                time = "Unknown";
            }

            LogInfo(pObject, $"DEBUG->Get number of days since {time}");

            try
            {
                var ts = GetTimeSpan(time);
                // TotalDays is truncated, so 1.99 days gives 1. A backup time later than now would
                // give a negative count and is clamped to 0.
                var daysSinceLastBackup = (int)ts.TotalDays;
                if (daysSinceLastBackup < 0)
                {
                    daysSinceLastBackup = 0;
                }

                SetProperty(pObject, "DAYS_SINCE_LAST_BACKUP",
                            daysSinceLastBackup.ToString());
            }
            catch (Exception ex)
            {
                LogInfo(pObject, ex.Message);
                SetProperty(pObject, "LAST_DATABASE_BACKUP_UKNOWN_OR_NEVER", time);
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Checks if previous Config file exists - Security Center configuration files
        /// are stored in C:\ProgramData\Lantedor Security Center {VersionNumber}\ConfigurationFiles
        /// </summary>
        /// <param name="session">MSI Installation data</param>
        /// <returns>ActionResult.Success or ActionResult.Failure</returns>
        [CustomAction]
        public static ActionResult DetectConfigFilesExist(
            Session session)
        {
            session.Log("DEBUG->Begin DetectConfigFilesExist");
            // Sets CONFIGFILESEXIST to YES only when the ConfigurationFiles folder under
            // INSTALLDIR holds at least one file directly inside it; subfolders are not searched.
            // If the folder is missing, GetFiles throws DirectoryNotFoundException, the property
            // stays unset and the action still succeeds.
            try
            {
                // Resolve folders
                string sINSTALLDIR = session["INSTALLDIR"];
                session.Log($"DEBUG->INSTALLDIR : {sINSTALLDIR}");
                // resolve configs path
                var configpath = Path.Combine(sINSTALLDIR, ConfigurationFiles);

                // check if directory is empty
                if (Directory.GetFiles(configpath).Length != 0)
                {
                    // set flag
                    SetProperty(session, "CONFIGFILESEXIST", "YES");
                }

                
            }
            catch (Exception ex)
            {
                session.Log("DEBUG->Exception in DetectConfigFilesExist : " + ex.Message);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Renames the ConfigurationFiles folder under INSTALLDIR to a timestamped sibling through
        /// Backup, so nothing remains at the original path afterwards. A missing folder is only
        /// logged, and a rename error is logged without failing the action.
        /// </summary>
        [CustomAction]
        public static ActionResult BackupConfigurationFilesFolder(Session session)
        {
            try
            {
                // resolve path to config folder
                var sINSTALLDIR = session["INSTALLDIR"];
                var configpath = Path.Combine(sINSTALLDIR, ConfigurationFiles);

                // take backup of config folder if exists - before merge module is installed, which will overwrite configs
                if (Directory.Exists(configpath))
                {
                    var backupConfigFolder = Backup(configpath);

                    LogInfo(session, $"Directory backed up to: {backupConfigFolder}");
                }
                else
                {
                    LogInfo(session, $"Directory does not exist: {configpath}");
                }
            }
            catch (Exception exception)
            {
                LogInfo(session, $"Exception when backing up the configurations on disk. {exception.Message}");
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Get latest db badkup timestamp for MSSQL jobs
        /// based on provider based language (en-US)
        /// formatted as {FormatProvider(en-US]) dd\/mm\/yyyy hh:mm:ss
        /// </summary>
        /// <param name="time">UTC formatted date time string</param>
        /// <returns>A timestamp in UTC in TimeSpan</returns>
        private static TimeSpan GetTimeSpan(string time)
        {
            // The time is parsed with the invariant culture, which reads a numeric date month
            // first. Text without zone information parses with Kind Unspecified and is compared
            // with UTC now. Text with Z or an offset is converted to local time with Kind Local
            // and is compared with local now. Empty or malformed text throws, which both callers
            // catch.
            var currentTime = DateTime.UtcNow;
            var databaseBackupUtcFileTime = DateTime.Parse(time, CultureInfo.InvariantCulture);
            if (databaseBackupUtcFileTime.Kind == DateTimeKind.Local)
            {
                // For non-English locale, the timestamp may be wrong, but that's the best we can do.
                currentTime = DateTime.Now;
            }

            return currentTime - databaseBackupUtcFileTime;
        }


        /// <summary>
        /// Backup the current ConfigurationFiles folder by renaming them
        /// </summary>
        /// <param name="directoryPath">The absolute path to the folder</param>
        /// <returns>The new path of the folder containing the backup</returns>
        private static string Backup(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                // Avoid throwing an exception if the directory doesn't exist.
                return string.Empty;
            }

            // The folder is moved, not copied, to <name>_yyyyMMddHHmmss beside it using local
            // time, so ConfigurationFiles becomes ConfigurationFiles_ followed by 14 digits. Two
            // backups within the same second target the same name, and MoveTo then throws an
            // IOException.
            var configDirectoryInfo = new DirectoryInfo(directoryPath);
            var configDirectoryInfoName = configDirectoryInfo.Name;
            var dateString = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            var backupDirectoryName = Path.Combine(configDirectoryInfo.Parent.FullName, string.Format("{0}_{1}", configDirectoryInfoName, dateString));
            configDirectoryInfo.MoveTo(backupDirectoryName);
            return backupDirectoryName;
        }

        /// <summary>
        /// Deferred action that reads INSTALLDIR, ProductVersion and UpgradeCode from
        /// CustomActionData. It points the machine-level GSC_SDK variable at this install unless a
        /// related product with a higher version exists.
        /// </summary>
        [CustomAction]
        public static ActionResult SetSdkEnvVariableNew(Session session)
        {
            try
            {
                session.Log("SetSdkEnvVariableNew: DEBUG->Begin SetSdkEnvVariableNew");
                CustomActionData data = session.CustomActionData;
                var installdir = data["INSTALLDIR"];
                var productVersion = data["ProductVersion"];
                var upgradeCode = data["UpgradeCode"];

                // A trailing backslash is added so GSC_SDK always names a folder ending in a
                // separator; a value like ...\Sdk becomes ...\Sdk\.
                if (!installdir.EndsWith(@"\"))
                {
                    installdir += @"\";
                }

                var currentValue = Environment.GetEnvironmentVariable("GSC_SDK", EnvironmentVariableTarget.Machine);
                // There are problems if we install a new version on top an uninstalled version that has no 
                // proper way to find installed versions. In that case we must clean the env variable
                if (!string.IsNullOrWhiteSpace(currentValue) &&
                    !File.Exists(Path.Combine(currentValue, "Lantedor.Sdk.dll")))
                {
                    // If the previous path does not exist we delete the variable that points to that non existent location
                    Environment.SetEnvironmentVariable("GSC_SDK", null, EnvironmentVariableTarget.Machine);
                    session.Log($"SetSdkEnvVariableNew: DEBUG->Deleted older GSC_SDK environment variable: {currentValue}, it was not installed.");
                }

                // The variable is read again because the step above may have removed it, which
                // sends a stale value down the no-SDK branch.
                currentValue = Environment.GetEnvironmentVariable("GSC_SDK", EnvironmentVariableTarget.Machine);
                if (string.IsNullOrEmpty(currentValue))
                {
                    // No SDK in previos version, simply create the GSC_SDK environment variable
                    Environment.SetEnvironmentVariable("GSC_SDK", installdir, EnvironmentVariableTarget.Machine);
                    session.Log($"SetSdkEnvVariableNew: DEBUG->No other SDK present, set GSC_SDK environment variable to: {installdir}.");
                }
                else
                {
                    // Another version is present, use the latest one
                    Version currentVersion = new Version(productVersion);
                    // new Version needs two to four numeric parts, so a ProductVersion like
                    // 5.11.100 parses, while other text throws and the catch leaves GSC_SDK as it
                    // was.
                    session.Log($"SetSdkEnvVariableNew: DEBUG->Installing version number of SDK: {currentVersion}.");

                    var relatedProducts =
                        ProductInstallation.GetRelatedProducts(upgradeCode);

                    if (relatedProducts != null)
                    {
                        foreach (ProductInstallation prod in relatedProducts)
                        {
                            // Worked case: installing 5.10 with related product 5.9 sets GSC_SDK
                            // on the 5.9 pass. With related products 5.9 and 5.11, the Any test is
                            // true and nothing is set, so the newer install keeps the variable. An
                            // empty list also sets nothing, and the existing value stays. The
                            // write may repeat once per older product, always with the same path.
                            session.Log($"SetSdkEnvVariableNew: DEBUG-> version {prod.ProductVersion} found.");
                            // GSC_SDK is set if this version is newer than this related product
                            // and no related product is newer than this version.
                            if (currentVersion > prod.ProductVersion && !relatedProducts.Any(p => p.ProductVersion > currentVersion))
                            {
                                Environment.SetEnvironmentVariable("GSC_SDK", installdir, EnvironmentVariableTarget.Machine);
                                session.Log($"SetSdkEnvVariableNew: DEBUG->Updated GSC_SDK environment variable to: {installdir}.");
                            }
                        }
                    }
                    else
                    {
                        // A null list from GetRelatedProducts is treated as having no competing
                        // version, and GSC_SDK is overwritten.
                        Environment.SetEnvironmentVariable("GSC_SDK", installdir, EnvironmentVariableTarget.Machine);
                        session.Log($"SetSdkEnvVariableNew: DEBUG->Set the GSC_SDK environment variable to: {installdir}.");
                    }
                }
            }
            catch (Exception ex)
            {
                session.Log($"SetSdkEnvVariableNew: DEBUG->Exception in SetSdkEnvVariableNew : {ex.Message}");
            }

            session.Log($"SetSdkEnvVariableNew: DEBUG->Finished SetSdkEnvVariableNew");
            return ActionResult.Success;
        }

        /// <summary>
        /// Removal counterpart that counts the related products of the upgrade code. With none,
        /// GSC_SDK is set to an empty string, which removes the variable. Otherwise it is pointed
        /// at the install location of a related product whose version differs from the one being
        /// removed.
        /// </summary>
        [CustomAction]
        public static ActionResult DeleteSdkEnvVariableNew(Session session)
        {
            try
            {
                session.Log($"DeleteSdkEnvVariableNew: DEBUG->Begin DeleteSdkEnvVariableNew");
                CustomActionData data = session.CustomActionData;

                var productVersion = data["ProductVersion"];
                var upgradeCode = data["UpgradeCode"];

                session.Log($"DeleteSdkEnvVariableNew: DEBUG->ProductVersion of SDK is {productVersion}.");
                session.Log($"DeleteSdkEnvVariableNew: DEBUG->UpgradeCode for SDK {upgradeCode}.");

                var relatedProducts = ProductInstallation.GetRelatedProducts(upgradeCode);

                var numberOfSdks = relatedProducts.Count();

                session.Log($"DeleteSdkEnvVariableNew: DEBUG->Number of SDKs installed is: {numberOfSdks}.");

                if (numberOfSdks == 0)
                {
                    Environment.SetEnvironmentVariable("GSC_SDK", string.Empty, EnvironmentVariableTarget.Machine);
                    session.Log($"DeleteSdkEnvVariableNew: DEBUG->Only this SDK is installed, deleted GSC_SDK environment variable.");
                }
                else
                { 
                    session.Log($"DeleteSdkEnvVariableNew: DEBUG-> another version of the SDK was found, we will set GSC_SDK to that version.");
                    Version currentVersion = new Version(productVersion);

                    foreach (ProductInstallation prod in relatedProducts)
                    {
                        session.Log($"DeleteSdkEnvVariableNew: DEBUG-> version {prod.ProductVersion} found.");
                        // Each related product with a different version overwrites GSC_SDK in
                        // turn, so with several remaining installs the last one enumerated wins.
                        // InstallLocation gets a trailing backslash, as INSTALLDIR does in the set
                        // actions.
                        if (currentVersion != prod.ProductVersion)
                        {
                            var installDir = prod.InstallLocation;
                            if (!installDir.EndsWith(@"\"))
                            {
                                installDir += @"\";
                            }

                            Environment.SetEnvironmentVariable("GSC_SDK", installDir, EnvironmentVariableTarget.Machine);
                            session.Log($"DeleteSdkEnvVariableNew: DEBUG->Updated GSC_SDK environment variable to: {installDir}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                session.Log($"DEBUG->Exception in DeleteSDKEnvVariableNew : {ex.Message}");
            }

            session.Log($"DeleteSdkEnvVariableNew: DEBUG->Finished DeleteSdkEnvVariableNew");
            return ActionResult.Success;
        }




        /// <summary>
        /// Update the version SDK environment variable.
        /// LantedorSDK_2_1
        /// </summary>
        /// <param name="session">MSI Installation data</param>
        /// <returns>ActionResult.Success or ActionResult.Failure</returns>
        [CustomAction]
        public static ActionResult SetSDKEnvVariables(Session session)
        {
            // Writes two machine variables: one whose name is the SDKVERSION value, pointing at
            // INSTALLDIR, and GSC_SDK. Unlike SetSdkEnvVariableNew, it does not clear a GSC_SDK
            // pointing at a missing install, and a null related-product list leaves a non-empty
            // GSC_SDK unchanged.
            try
            {
                CustomActionData data = session.CustomActionData;
                var installdir = data["INSTALLDIR"];
                var sdkVersion = data["SDKVERSION"];
                var productVersion = data["ProductVersion"];
                var upgradeCode = data["UpgradeCode"];

                if (!installdir.EndsWith(@"\"))
                {
                    installdir += @"\";
                }

                // The per-version variable is skipped when SDKVERSION is blank, because its value
                // is used as the variable name.
                if (!String.IsNullOrWhiteSpace(sdkVersion))
                {
                    Environment.SetEnvironmentVariable(sdkVersion, installdir, EnvironmentVariableTarget.Machine);
                    session.Log("DEBUG->Set  " + sdkVersion + " environment variable to " + installdir);
                }

                var currentValue = System.Environment.GetEnvironmentVariable("GSC_SDK", EnvironmentVariableTarget.Machine);
                if (String.IsNullOrEmpty(currentValue))
                {
                    // No SDK in previos version, simply update the general GSC_SDK environment variable
                    Environment.SetEnvironmentVariable("GSC_SDK", installdir, EnvironmentVariableTarget.Machine);
                    session.Log("DEBUG->Setting  GSC_SDK environment variable to " + installdir);
                }
                else
                {
                    // Another version is present, use the latest one
                    Version currentVersion = new Version(productVersion);
                    // Same rule as in SetSdkEnvVariableNew: GSC_SDK moves here only when this
                    // version is newer than a related product and no related product is newer than
                    // this version.
                    var relatedProducts =
                        ProductInstallation.GetRelatedProducts(upgradeCode);

                    if (relatedProducts != null)
                    {
                        foreach (ProductInstallation prod in relatedProducts)
                        {
                            session.Log("DEBUG-> version " + prod.ProductVersion.ToString() + " found");
                            if (currentVersion > prod.ProductVersion && !relatedProducts.Any(p => p.ProductVersion > currentVersion))
                            {
                                Environment.SetEnvironmentVariable("GSC_SDK", installdir, EnvironmentVariableTarget.Machine);
                                session.Log("DEBUG->Updated GSC_SDK environment variable to " + installdir);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                session.Log("DEBUG->Exception in SetSDKEnvVariables : " + ex.Message);
            }

            return ActionResult.Success;
        }


        /// <summary>
        /// Delete the version SDK environment variable
        /// LantedorSDK_2_1
        /// </summary>
        /// <param name="session">MSI Installation data</param>
        /// <returns>ActionResult.Success or ActionResult.Failure</returns>
        [CustomAction]
        public static ActionResult DeleteSDKEnvVariable(Session session)
        {
            try
            {
                // SDKVERSION names the variable to remove, and setting it to an empty string
                // deletes it. A blank name makes SetEnvironmentVariable throw ArgumentException,
                // which is logged.
                var sdkVersion = session.CustomActionData["SDKVERSION"];
                Environment.SetEnvironmentVariable(sdkVersion, string.Empty, EnvironmentVariableTarget.Machine);
                session.Log("DEBUG->Delete  " + sdkVersion + " environment variable.");
            }
            catch (Exception ex)
            {
                session.Log("DEBUG->Exception in DeleteSDKEnvVariable : " + ex.Message);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Validate if the execution has Administrator Elevation
        /// for some specific tasks.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns>ActionResult.Success</returns>
        public static ActionResult ValidateAdminElevation(object pObject)
        {
            // IsInRole checks the current token, so under UAC a member of Administrators running
            // without elevation yields false. isAdmin is set to the text true or false in both
            // cases.
            var currentIdentity = WindowsIdentity.GetCurrent();
            var currentPrincipal = new WindowsPrincipal(currentIdentity);
            var result = currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator);

            if (result)
            {
                SetProperty(pObject, "isAdmin", "true");
            }
            else
            {
                SetProperty(pObject, "isAdmin", "false");
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Sets the property MAINSERVER ENDPOINT to the value required by logoff, contained in
        /// the properties MAINSERVER_ADDRESS and MAINSERVER_PORT
        /// </summary>
        /// <param name="pDispatch"></param>
        /// <returns></returns>
        public UInt32 SetMainserverEndpointSuite(object pDispatch)
        {
            GetExtensionFromDispatch(pDispatch);

            // Builds MAINSERVER_ENDPOINT from address and port: address A and port P give A:P, or
            // [A]:P when IsValidIPv6Address accepts A, which keeps the port's colon apart from
            // those inside an IPv6 address. Only the address is trimmed; the port is used as read.
            var mainserverAddress = GetProperty(pDispatch, "MAINSERVER_ADDRESS" );
            var mainserverPort = GetProperty(pDispatch, "MAINSERVER_PORT");
            
            /* Trim the extra spaces in the mainservers IP address. An invalid IP could cause 
             * logoff invoke to fail later on.
             */
            mainserverAddress = mainserverAddress.Trim();
            string mainserverEndpoint = mainserverAddress + ":" + mainserverPort;

            // If the address is an IPv6 address we put the address between square brackets in the endpoint
            try
            {
                // If the IPv6 check throws, the error is logged and the unbracketed A:P form is
                // kept.
                if (IsValidIPv6Address(mainserverAddress))
                {
                    ((ISuiteExtension)pDispatch).LogInfo($"Main server IP address is an IPv6 address");
                    mainserverEndpoint = "[" + mainserverAddress + "]" + ":" + mainserverPort;
                }
            }
            catch (Exception ex)
            {
                ((ISuiteExtension)pDispatch).LogInfo($"DEBUG->An error has occurred while trying to detect mainserver ip address family: {ex.Message}");
            }

            SetProperty(pDispatch, "MAINSERVER_ENDPOINT", mainserverEndpoint);

            // Always returns 0; the endpoint property is the only result.
            return 0;
        }
    }
}
