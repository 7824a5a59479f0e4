/*
 * Windows Installer custom actions that set up firewall rules, grant the logon-as-a-service right,
 * and install or remove Windows services during setup. Immediate actions read session properties
 * directly. Deferred actions read CustomActionData, either split on '|' and read by position or
 * read by key, so the authoring that builds that data and the index reads here must change
 * together. Firewall rules are handled through shared helpers that check, open or delete rules, or
 * by running netsh.exe from the 32-bit system folder. Services are installed with InstallUtil.exe
 * from the running .NET runtime folder or created with sc. Several actions log a failed step and
 * still return Success, so those failures show up only in the installer log or a warning.
 */
namespace SetupHelperCommon
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Text;
    using Microsoft.Deployment.WindowsInstaller;
    using Microsoft.Win32;

    /// <summary>Custom Action class for Firewall</summary>
    public partial class CustomActions
    {
        /// <summary>
        /// InstallGMSAService matches each path against this value to choose the server's sc
        /// arguments. The service name inside those arguments is written out literally, so changing
        /// this value changes only the match.
        /// </summary>
        private const string LantedorServerServiceName = "LantedorServer";

        /// <summary>Validate Firewall Port 5004 by comparing the previous version's Lantedor Server exceptions property to the current installer's one.
        /// We do this validation on the Client and Server MSIs because they both contain the Port 5004 rule.</summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Was this successful or not</returns>
        [CustomAction]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage(
            "Reliability",
            "CA2000:Dispose objects before losing scope",
            Justification = "The returned object from RegistryKey.OpenSubKey is disposed with the using statement.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult ValidateFirewallPort5004OnUpgrade(Session session)
        {
            try
            {
                // The null check sits inside the try, so a null session does not escape. The
                // catch's null-conditional log skips logging, and the action returns Failure.
                if (session == null)
                {
                    throw new ArgumentNullException(nameof(session));
                }

                session.Log("ValidateFirewallPort5004OnUpgrade: DEBUG->Begin ValidateFirewallPort5004OnUpgrade");
                // The first property is the current exception list. The second is read below as a
                // single port*protocol*direction entry that may be added to it.
                string firewallExceptionList = session["FIREWALLEXCEPTIONLIST"];
                string firewallExceptionListUpgrade = session["FIREWALLEXCEPTIONLIST_UPGRADE"];

                // A VersionNT value that is not an integer makes Convert throw, and the catch
                // turns that into Failure.
                int versionNT = Convert.ToInt32(session["VersionNT"]);
                string fullOldVersion = session["OLD_FULL_CLIENT_VERSION"];

                //Fallback in case the server upgrade value is being used
                if(string.IsNullOrWhiteSpace(fullOldVersion))
                {
                    // Only a blank client version falls through to the server version. If both are
                    // blank, the else branch logs the problem and the action still succeeds.
                    fullOldVersion = session["OLD_FULL_SERVER_VERSION"];
                }
               
                // All three values must be present before anything is parsed. If any one is blank,
                // the lists are left unchanged.
                if (!string.IsNullOrWhiteSpace(fullOldVersion) && !string.IsNullOrWhiteSpace(firewallExceptionList) && !string.IsNullOrWhiteSpace(firewallExceptionListUpgrade))
                {
                    string[] tmpFullOldVersion = fullOldVersion.Split(new Char[] { '.' });
                    string tmpOldVersion = tmpFullOldVersion[0] + "." + tmpFullOldVersion[1];

                    // This suffix is the second argument to ExceptionName when looking up the
                    // existing rule. It ties the lookup to the version already installed, not to
                    // the current product name.
                    string exceptionNameComponent = "Lantedor Security Center " + tmpOldVersion;
                    session.Log($"ValidateFirewallPort5004OnUpgrade: DEBUG-> The previous version of Security Center is: {exceptionNameComponent}");
                    // For "5004*UDP*In", port is "5004", protocol is "UDP" and direction is "In".
                    // An entry with fewer than three '*' fields throws on indexing and returns
                    // Failure.
                    string[] firewallExceptionItem = firewallExceptionListUpgrade.Split(new Char[] { '*' });

                    string port = firewallExceptionItem[0];
                    string protocol = firewallExceptionItem[1];
                    string direction = firewallExceptionItem[2];

                    // This produces "Port 5004 - UDP", the same format ManageFirewallExceptions
                    // builds for a nonzero numeric port. Keeping the two formats identical lets
                    // the lookup find rules created there.
                    string exceptionName = string.Format(CultureInfo.InvariantCulture, "Port {0} - {1}", port, protocol);
                    session.Log($"ValidateFirewallPort5004OnUpgrade: DEBUG->Rule name: {exceptionName}");
                    session.Log($"ValidateFirewallPort5004OnUpgrade: DEBUG->Port: {port}");
                    session.Log($"ValidateFirewallPort5004OnUpgrade: DEBUG->Protocol: {protocol}");
                    session.Log($"ValidateFirewallPort5004OnUpgrade: DEBUG->Direction: {direction}");
                    session.Log($"ValidateFirewallPort5004OnUpgrade: DEBUG->VersionNT: {versionNT}");

                    // If CheckRule returns anything other than 1 or -1, the old rule is treated as
                    // present. Only then is the upgrade entry carried into the new list.
                    int oldRuleResult = CheckRule(session, ExceptionName(exceptionName, exceptionNameComponent), IsVistaOrNewer(versionNT));
                    if (oldRuleResult == 1 || oldRuleResult == -1) //1 and -1 means failure from the CheckRule function
                    {
                        // A missing old rule is not an error. The list stays as it was and the
                        // action still returns Success.
                        session.Log($"ValidateFirewallPort5004OnUpgrade: DEBUG->ValidateFirewallPort5004OnUpgrade: {exceptionName} was not found");                        
                    }
                    else                     
                    {
                        // The upgrade entry is appended with a ';' separator: "A;B" plus
                        // "5004*UDP*In" gives "A;B;5004*UDP*In".
                        string fullFirewall = firewallExceptionList + ";" + firewallExceptionListUpgrade;
                        session.Log($"ValidateFirewallPort5004OnUpgrade: DEBUG->ValidateFirewallPort5004OnUpgrade: {exceptionName} does exist, Appended to the FIREWALLEXCEPTIONLIST, result is: {fullFirewall}");
                        if(!string.IsNullOrWhiteSpace(fullFirewall))
                        {
                            // The combined string replaces FIREWALLEXCEPTIONLIST in the session,
                            // so later steps that read that property see the extra entry.
                            SetProperty(session, "FIREWALLEXCEPTIONLIST", fullFirewall);                        
                        }
                    } 
                }
                else
                {
                    session.Log("ValidateFirewallPort5004OnUpgrade: DEBUG-> Couldn't find a previous version or the firewall exception list property was invalid.");
                }               
            }
            catch (Exception e)
            {
                // The session may be null here, because the null check throws inside the try.
                session?.Log($"ValidateFirewallPort5004OnUpgrade: DEBUG->ValidateFirewallPort5004OnUpgrade Caught exception: {e.Message}");
                return ActionResult.Failure;
            }

            // Reached both when the entry was appended and when nothing needed to change.
            return ActionResult.Success;
        }

        /// <summary>Handles the deletion or creation of firewall exceptions</summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Was this successful or not</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [CustomAction]
        public static ActionResult ManageFirewallExceptions(Session session)
        {
            // This method has no try block. Exceptions from parsing, indexing or the helpers
            // propagate to the installer instead of being turned into a result.
            session.Log("DEBUG->Begin ManageFirewallExceptions");

            //Get values from deferred custom action without needing to run immediately
            string customActionData = session["CustomActionData"];
            session.Log($"DEBUG->CustomActionData value is: {customActionData}");

            // Expected layout is appList|installDir|versionNT|productName, with an optional fifth
            // remove field. Fewer than four fields returns Failure before any rule is touched, and
            // fields after the fifth are ignored.
            string[] tmpCustomActionData = customActionData.Split(new Char[] { '|' });
            if (Enumerable.Count(tmpCustomActionData) < 4)
            {
                session.Log("DEBUG->missing CustomActionData input parameters");
                return ActionResult.Failure;
            }

            string appList = tmpCustomActionData[0];
            session.Log($"DEBUG->Application List: {appList}");
            string pInstallDir = tmpCustomActionData[1];

            string pVersionNT = tmpCustomActionData[2];
            // A non-numeric VersionNT field throws here, because this method has no try block.
            int versionNT = Convert.ToInt32(pVersionNT);

            string pProductName = tmpCustomActionData[3];
            session.Log(string.Format(CultureInfo.InvariantCulture, "DEBUG->Variables values InstallDir: {0}, Version NT: {1}, ProductName: {2}", pInstallDir, pVersionNT, pProductName));

            // The remove field stays empty unless supplied. "ALL" (any case) deletes every listed
            // rule. A value equal to a bare application path deletes only that path's rule.
            string remove = string.Empty;
            if (tmpCustomActionData.Length > 4)
            {
                remove = tmpCustomActionData[4];
                session.Log($"DEBUG->Remove: {remove}");
            }

            int oldRuleResult;

            // Each entry from ObtainPathList is handled on its own, and blank entries are skipped.
            // One entry's outcome does not stop the others.
            string[] pathList = ObtainPathList(appList, pInstallDir);
            for (int scan = 0; scan < Enumerable.Count(pathList); scan++)
            {
                string exceptionItem = pathList[scan];
                if (!string.IsNullOrWhiteSpace(exceptionItem))
                {
                    // An entry is either firstPart*protocol*direction, where firstPart is a port,
                    // a port range or an application path, or a bare application path with no '*'.
                    string[] tmpExceptionItem = exceptionItem.Split(new Char[] { '*' });

                    string firstPart = tmpExceptionItem[0];
                    string exceptionName = firstPart;
                    string port = "N/A";
                    string protocol = "N/A";
                    string direction = "N/A";
                    string appPath = string.Empty;

                    // An entry containing '*' must have at least three fields, or reading protocol
                    // and direction throws.
                    int portValue = -1;
                    if (Enumerable.Contains(exceptionItem, '*'))
                    {
                        protocol = tmpExceptionItem[1];
                        direction = tmpExceptionItem[2];

                        if (int.TryParse(firstPart, out portValue))
                        {
                            // Port 0 gives a name made of a space and the protocol, such as "
                            // ICMP". Port stays "0", so the entry is still handled as a port rule.
                            if (portValue == 0)
                            {
                                exceptionName = string.Format(CultureInfo.InvariantCulture, " {0}", protocol);
                            }
                            else
                            {
                                // A nonzero port gives a name such as "Port 5004 - UDP". The same
                                // text is rebuilt by ValidateFirewallPort5004OnUpgrade.
                                exceptionName = string.Format(CultureInfo.InvariantCulture, "Port {0} - {1}", portValue, protocol);
                            }

                            port = firstPart;
                        }
                        else if (Enumerable.Contains(firstPart, '-'))
                        {
                            // The '-' test guarantees portRange has at least two elements. Only
                            // when both ends parse as integers is the text a range.
                            // "7000-7010*TCP*In" becomes "Port 7000-7010 - TCP".
                            int start = -1;
                            int end = -1;
                            string[] portRange = firstPart.Split(new Char[] { '-' });
                            if (int.TryParse(portRange[0], out start) && int.TryParse(portRange[1], out end))
                            {
                                port = firstPart;
                                exceptionName = string.Format(CultureInfo.InvariantCulture, "Port {0} - {1}", firstPart, protocol);
                            }
                            else
                            {
                                // A path that contains '-' fails the range parse and becomes an
                                // application rule. For example, "C:\My-App\a.exe*TCP*In" gets the
                                // name "a.exe (In)".
                                exceptionName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", Path.GetFileName(firstPart), direction);
                                appPath = firstPart;

                                session.Log($"DEBUG->exceptionItem is: {appPath}");
                            }
                        }
                        else
                        {
                            // Any first field that is neither a number nor a dash is treated as an
                            // application path. The rule name is the file name plus the direction.
                            exceptionName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", Path.GetFileName(firstPart), direction);
                            appPath = firstPart;

                            session.Log($"DEBUG->exceptionItem is: {appPath}");
                        }
                    }
                    else
                    {
                        // For a bare path, exceptionName is left equal to the whole entry and port
                        // stays "N/A". Later branches use the path itself as the rule name.
                        appPath = exceptionItem;
                        session.Log($"DEBUG->appPath is: {appPath}");
                    }

                    session.Log("DEBUG->Rule name: " + exceptionName);
                    session.Log("DEBUG->Port: " + port);
                    session.Log("DEBUG->Protocol: " + protocol);
                    session.Log("DEBUG->Direction: " + direction);

                    // Removal runs for "ALL" and whenever the installer is in rollback. During
                    // rollback, rules this action would create are deleted instead. Port is still
                    // "N/A" exactly when no port or range was parsed.
                    if (string.Compare(remove, "ALL", true) == 0 || session.GetMode(InstallRunMode.Rollback))
                    {
                        if (port != "N/A")
                        {
                            // DeletePort receives the raw port or range text from firstPart, not
                            // the formatted rule name.
                            DeletePort(session, ExceptionName(exceptionName, pProductName), firstPart, protocol, IsVistaOrNewer(versionNT));
                        }
                        else
                        {
                            DeleteApp(session, ExceptionName(exceptionName, pProductName), appPath, IsVistaOrNewer(versionNT));
                        }
                    }
                    else if (Enumerable.Contains(exceptionItem, '*'))
                    {
                        oldRuleResult = CheckRule(session, ExceptionName(exceptionName, pProductName), IsVistaOrNewer(versionNT));
                        if (oldRuleResult == 1 || oldRuleResult == -1) //1 and -1 means failure from the CheckRule function
                        {
                            session.Log("DEBUG->The exception " + ExceptionName(exceptionName, pProductName) + " doesn't exist");
                            if (port != "N/A")
                            {
                                OpenPort(session, ExceptionName(exceptionName, pProductName), firstPart, protocol, direction, IsVistaOrNewer(versionNT));
                            }
                            else
                            {
                                // An application rule with a missing executable is deleted instead
                                // of opened, so no rule is added for a file that is not on disk.
                                if (!File.Exists(appPath))
                                {
                                    session.Log($"DEBUG->The path to {appPath} does not exist (with a port)");
                                    DeleteApp(session, ExceptionName(exceptionName, pProductName), appPath, IsVistaOrNewer(versionNT));
                                }
                                else
                                {
                                    OpenApp(session, ExceptionName(exceptionName, pProductName), appPath, direction, IsVistaOrNewer(versionNT));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Bare path entries are handled in this order: a missing file deletes the
                        // rule, a remove value equal to the path deletes it, and otherwise the
                        // rule is created if it is absent.
                        if (!File.Exists(appPath))
                        {
                            session.Log($"DEBUG->The path to {appPath} does not exist (without a port)");
                            DeleteApp(session, ExceptionName(exceptionName, pProductName), appPath, IsVistaOrNewer(versionNT));
                        }
                        else if (remove == appPath)
                        {
                            session.Log($"DEBUG->The path to file {appPath} exist but the installer will delete the firewall rule associated to it");
                            DeleteApp(session, ExceptionName(exceptionName, pProductName), appPath, IsVistaOrNewer(versionNT));
                        }
                        else
                        {
                            session.Log($"DEBUG->The path to {appPath} exist");
                            // The rule name is built from appPath. For bare entries this matches
                            // the exceptionName used in the delete branches, so creation and
                            // removal address the same rule.
                            oldRuleResult = CheckRule(session, ExceptionName(appPath, pProductName), IsVistaOrNewer(versionNT));
                            if (oldRuleResult == 1 || oldRuleResult == -1) //1 and -1 means failure from the CheckRule function
                            {
                                session.Log("DEBUG->The exception " + ExceptionName(appPath, pProductName) + " doesn't exist");
                                // This OpenApp call passes no direction, unlike the call for '*'
                                // entries, because bare entries carry none.
                                OpenApp(session, ExceptionName(appPath, pProductName), appPath, IsVistaOrNewer(versionNT));
                            }
                        }
                    }
                }
            }

            // Success is returned after the loop. The outcomes of the open and delete helpers are
            // not inspected.
            return ActionResult.Success;
        }

        /// <summary>Create a firewall exception</summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Returns ReturnCode.SUCCESS if successful and ReturnCode.FAILURE for failures</returns>
        [CustomAction]
        [SuppressMessage("Microsoft.Performance", "CA1806", Justification = "We ignore the result because the custom action returns only success or failure")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult CreateFirewallExceptions(Session session)
        {
            // This null check is outside the try, so a null session throws out of the action
            // instead of returning Failure.
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("CreateFirewallExceptions: Begin CreateFirewallExceptions");
            try
            {
                string customActionData = session["CustomActionData"];
                session.Log($"CreateFirewallExceptions: CustomActionData value: {customActionData}");
                string[] tmpCustomActionData = customActionData.Split(new char[] { '|' });
                // The eight fields are
                // prefix|programPath|installDir|port|protocol|profile|action|direction. Fewer than
                // eight returns Failure, and extra fields are ignored.
                if (Enumerable.Count(tmpCustomActionData) < 8)
                {
                    session.Log("CreateFirewallExceptions: Missing CustomActionData input parameters");
                    return ActionResult.Failure;
                }

                string ruleNamePrefix = tmpCustomActionData[0];
                string programPath = tmpCustomActionData[1];
                string installDir = tmpCustomActionData[2];
                string portNumber = tmpCustomActionData[3];
                string protocol = tmpCustomActionData[4];
                string profile = tmpCustomActionData[5];
                string action = tmpCustomActionData[6];
                string direction = tmpCustomActionData[7];

                // Only the literal token "[INSTALLDIR]" is replaced. A path without the token is
                // used as given.
                string programPathWithDir = programPath.Replace("[INSTALLDIR]", installDir);

                session.Log(string.Format(CultureInfo.InvariantCulture, "CreateFirewallExceptions: Variables values; rule name: {0}, program path: {1}, port number: {2}, protocol: {3}, profile: {4}, action: {5}, direction: {6}.", ruleNamePrefix, programPathWithDir, portNumber, protocol, profile, action, direction));

                // SystemX86 resolves to the 32-bit system folder on 64-bit Windows and to System32
                // on 32-bit Windows.
                string cmdLineExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "netsh.exe");
                // The rule name is "prefix port": prefix "App" with port "5004" gives name="App
                // 5004". DeleteFirewallException rebuilds the same name from its own prefix and
                // port, so both must receive matching values. Only name and program are quoted, so
                // the other values must not contain spaces.
                string cmdLineArgs = $"advfirewall firewall add rule name=\"{ruleNamePrefix} {portNumber}\" program=\"{programPathWithDir}\" dir={direction} action={action} protocol={protocol} localport={portNumber} profile={profile}";

                session.Log($"CreateFirewallExceptions: Firewall rule name is: {cmdLineArgs}");

                // If CreateRule reports false, the action returns whatever
                // ReturnFailureAndDisplayMessage yields, and the success log below is skipped.
                if (!Functions.CreateRule(cmdLineExe, cmdLineArgs, session))
                {
                    return Functions.ReturnFailureAndDisplayMessage(session, $"CreateFirewallExceptions: Could not create {cmdLineArgs} firewall exception rule.");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a missing CustomActionData property, ends the action
                // with Failure.
                session.Log("CreateFirewallExceptions: An exception occurred. Details: " + ex.Message);
                return ActionResult.Failure;
            }

            session.Log("CreateFirewallExceptions: Successfully created firewall rule.");
            return ActionResult.Success;
        }

        /// <summary>Delete a firewall exception</summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Returns ReturnCode.SUCCESS if successful and ReturnCode.FAILURE for failures</returns>
        [CustomAction]
        [SuppressMessage("Microsoft.Performance", "CA1806", Justification = "We ignore the result because the custom action returns only success or failure")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult DeleteFirewallException(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("DeleteFirewallException: Begin DeleteFirewallException");
            try
            {
                string customActionData = session["CustomActionData"];
                session.Log("DeleteFirewallException: CustomActionData value: " + customActionData);
                // At least two '|' fields are needed. With only one, indexing throws, the catch
                // logs it and the action still returns Success.
                string[] tmpCustomActionData = customActionData.Split(new char[] { '|' });
                string ruleNamePrefix = tmpCustomActionData[0];
                string portNumber = tmpCustomActionData[1];

                // This name must equal the one CreateFirewallExceptions built, "prefix port", or
                // netsh finds no rule to delete.
                string ruleName = $"{ruleNamePrefix} {portNumber}";

                string cmdLineExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "netsh.exe");
                string cmdLineArgs = $"advfirewall firewall delete rule name=\"{ruleName}\"";

                session.Log($"DeleteFirewallException: Delete firewall rule command is: {ruleName}");

                // A failed delete is only logged, so removing a rule never fails the install or
                // uninstall.
                if (!Functions.DeleteRule(cmdLineExe, cmdLineArgs, session))
                {
                    session.Log($"DeleteFirewallException: failed to delete firewall rule {cmdLineArgs}.");
                }
            }
            catch (Exception ex)
            {
                session.Log("DeleteFirewallException: An exception occurred. Details: " + ex.Message);
            }

            // Success is returned on every path, including the exceptions caught above.
            return ActionResult.Success;
        }

        /// <summary>Enables built-in firewall rules</summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Was this successful or not</returns>
        [CustomAction]
        [SuppressMessage("Microsoft.Performance", "CA1806", Justification = "We ignore the result because the custom action returns only success or failure")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult EnableFireWallRuleCoreNetworkingIgmp(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("EnableFireWallRuleCoreNetworkingIgmp: Begin EnableFireWallRuleCoreNetworkingIgmp");

            try
            {
                /* 
                 * 1) Retrieve the value of the registry key 
                   HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules
                   >reg query "HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules" /v CoreNet-IGMP-In   
                   * This will give us one line with this firewall configuration :
                   > CoreNet-IGMP-In  REG_SZ  v2.25|Action=Allow|Active=TRUE|Dir=In|Protocol=2|LPort=0|App=%SystemRoot%\system32\svchost.exe|Svc=netsvcs|Name=@FirewallAPI.dll,-25013|Desc=@FirewallAPI.dll,-25014|Profile=Domain|
                   * "Active=TRUE" means the firewall rule is enabled!
                 * 2) If "Active=FALSE" -> Enable the firewall by using netsh.exe :
                   >netsh advfirewall firewall set rule name="Core Networking - Internet Group Management Protocol (IGMP-In)" new enable=yes
                   * Do the same for value CoreNet-IGMP-Out
                */
                string cmdLineExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "netsh.exe");
                // The In and Out rules are handled one after the other with identical steps. A
                // failure while enabling the In rule returns before the Out rule is examined.
                session.Log($"EnableFireWallRuleCoreNetworkingIgmp: Set path to netsh.exe: {cmdLineExe}");

                //IGMP-In Firewall
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules"))
                {
                    // If the registry key or the value is missing, the null-conditionals yield
                    // null, the blank check skips the rule, and nothing is changed.
                    string igmpRegisterValueIn = key?.GetValue("CoreNet-IGMP-In")?.ToString();

                    if (!string.IsNullOrWhiteSpace(igmpRegisterValueIn))
                    {
                        //Rule is disabled
                        if (igmpRegisterValueIn.Contains("Active=FALSE"))
                        {
                            session.Log("EnableFireWallRuleCoreNetworkingIgmp: The rule IGMP-In Firewall is NOT enabled.");

                            //Enable the rule
                            string cmdLineArgsIn = string.Format("advfirewall firewall set rule name=\"{0}\" new enable=yes", "Core Networking - Internet Group Management Protocol (IGMP-In)");

                            session.Log($"EnableFireWallRuleCoreNetworkingIgmp: Firewall rule netsh command is: {cmdLineArgsIn}");

                            // Enabling goes through the same CreateRule helper used to add rules,
                            // since it just runs netsh with the given arguments.
                            if (Functions.CreateRule(cmdLineExe, cmdLineArgsIn, session))
                            {
                                session.Log(string.Format("EnableFireWallRuleCoreNetworkingIgmp: Enabled '{0}'", "Core Networking - Internet Group Management Protocol (IGMP-In)"));
                            }
                            else
                            {
                                // Returns early with the helper's result. The Out rule below is
                                // left as it is.
                                return Functions.ReturnFailureAndDisplayMessage(session, string.Format("EnableFireWallRuleCoreNetworkingIgmp: Could not enable {0} firewall exception rule.", "Core Networking - Internet Group Management Protocol (IGMP-In)"));
                            }
                        }
                        //Rule is enabled
                        else
                        {
                            session.Log(string.Format("EnableFireWallRuleCoreNetworkingIgmp: '{0}' was already enabled", "Core Networking - Internet Group Management Protocol (IGMP-In)"));
                        }
                    }
                }

                //IGMP-Out Firewall
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules"))
                {
                    // The key is opened again, read-only, for the Out rule, so the Out check does
                    // not depend on the first using block.
                    var igmpRegisterValueOut = key?.GetValue("CoreNet-IGMP-Out")?.ToString();

                    if (!string.IsNullOrWhiteSpace(igmpRegisterValueOut))
                    {
                        //Rule is disabled
                        if (igmpRegisterValueOut.Contains("Active=FALSE"))
                        {
                            session.Log("EnableFireWallRuleCoreNetworkingIgmp: The rule IGMP-Out Firewall is NOT enabled.");

                            //Enable the rule
                            string cmdLineArgsOut = string.Format("advfirewall firewall set rule name=\"{0}\" new enable=yes", "Core Networking - Internet Group Management Protocol (IGMP-Out)");

                            session.Log($"EnableFireWallRuleCoreNetworkingIgmp: Firewall rule netsh command is: {cmdLineArgsOut}");

                            if (Functions.CreateRule(cmdLineExe, cmdLineArgsOut, session))
                            {
                                session.Log(string.Format("EnableFireWallRuleCoreNetworkingIgmp: Enabled '{0}'", "Core Networking - Internet Group Management Protocol (IGMP-Out)"));
                            }
                            else
                            {
                                return Functions.ReturnFailureAndDisplayMessage(session, string.Format("EnableFireWallRuleCoreNetworkingIgmp: Could not enable {0} firewall exception rule.", "Core Networking - Internet Group Management Protocol (IGMP-Out)"));
                            }
                        }
                        //Rule is enabled
                        else
                        {
                            session.Log(string.Format("EnableFireWallRuleCoreNetworkingIgmp: '{0}' was already enabled", "Core Networking - Internet Group Management Protocol (IGMP-Out)"));
                        }
                    }
                }

                session.Log("EnableFireWallRuleCoreNetworkingIgmp: Successfully enabled firewall rules (if it had been disabled).");
            }
            catch (Exception ex)
            {
                // A registry or process exception is only logged. The action still returns
                // Success, so the install continues with the rules unchanged.
                session.Log("EnableFireWallRuleCoreNetworkingIgmp: An exception occurred. Details: " + ex.Message);
            }

            return ActionResult.Success;
        }

        /// <summary>Grants right to current account.</summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Was this successful or not</returns>
        [CustomAction]
        [SuppressMessage("Microsoft.Performance", "CA1806", Justification = "We ignore the result because the custom action returns only success or failure")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult GrantLogonAsServiceRight(Session session)
        {
            session.Log("DEBUG->Begin GrantLogonAsServiceRight");

            // This immediate variant reads SERVICEUSERNAME as a session property. The deferred
            // variant below reads the same name from CustomActionData, because deferred actions
            // cannot read ordinary properties.
            string username = session["SERVICEUSERNAME"];
            string computerName = string.Empty;
            string userName = string.Empty;
            // SplitDomainUserName fills both outputs through ref. When the computer part is ".",
            // only the user part is passed to LSA. Any other computer part keeps the full original
            // string.
            SplitDomainUserName(username, ref computerName, ref userName);
            if (computerName != ".")
            {
                // user is in a network domain
                userName = username;
            }

            try
            {
                // Creating the wrapper and setting the right share one try. Any failure is only
                // logged and the action returns Success.
                LsaWrapper lsaWrapper = new LsaWrapper();
                lsaWrapper.SetRight(userName, "SeServiceLogonRight");

                session.Log("Logon as a Service right is granted successfully to " + userName);
            }
            catch (Exception ex)
            {
                session.Log(ex.Message);
            }

            session.Log("DEBUG->End GrantLogonAsServiceRight");
            return ActionResult.Success;
        }

        /// <summary>Grants right to user.</summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Was this successful or not</returns>
        [CustomAction]
        [SuppressMessage("Microsoft.Performance", "CA1806", Justification = "We ignore the result because the custom action returns only success or failure")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult GrantLogonAsServiceRightDeferred(Session session)
        {
            session.Log("DEBUG->Begin GrantLogonAsServiceRight");

            // CustomActionData is read here as key=value pairs by name, not split by position.
            string username = session.CustomActionData["SERVICEUSERNAME"];
            string computerName = string.Empty;
            string userName = string.Empty;
            SplitDomainUserName(username, ref computerName, ref userName);
            if (computerName != ".")
            {
                // user is in a network domain
                userName = username;
            }

            try
            {
                LsaWrapper lsaWrapper = new LsaWrapper();
                lsaWrapper.SetRight(userName, "SeServiceLogonRight");

                session.Log("Logon as a Service right is granted successfully to " + userName);
            }
            catch (Exception ex)
            {
                session.Log(ex.Message);
            }

            session.Log("DEBUG->End GrantLogonAsServiceRight");
            return ActionResult.Success;
        }

        /// <summary>Installing .NET service from a list</summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Was this successful or not</returns>
        [CustomAction]
        [SuppressMessage("Microsoft.Performance", "CA1806", Justification = "We ignore the result because the custom action returns only success or failure")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult InstallNETService(Session session)
        {
            string serviceList = session["SERVICES_INSTALL_LIST"];

            // GetRuntimeDirectory returns a path that ends in a separator, which is why plain
            // concatenation with "installutil.exe" below forms a valid path.
            string framwordDir = RuntimeEnvironment.GetRuntimeDirectory();

            session.Log("DEBUG->Installing .NET Service : " + serviceList);
            session.Log("DEBUG->NETFrameworkDir = " + framwordDir);

            bool errorInInstall = false;

            string[] pathList = ObtainPathList(serviceList, session["INSTALLDIR"]);
            foreach (string servicePath in pathList)
            {
                try
                {
                    //create the process info
                    ProcessStartInfo p = new ProcessStartInfo();
                    p.WindowStyle = ProcessWindowStyle.Hidden;
                    p.FileName = framwordDir + "installutil.exe";
                    // The service path is wrapped in quotes so paths containing spaces reach
                    // InstallUtil as one argument.
                    p.Arguments = "\"" + servicePath + "\"";

                    //Create the process
                    Process run = new Process();
                    run.StartInfo = p;

                    session.Log(string.Format("DEBUG->Installing service command : {0} {1}", p.FileName, p.Arguments));

                    bool result = run.Start();
                    session.Log("DEBUG->Start result = " + result.ToString());

                    // The wait is 60 seconds. On timeout the process is not stopped and the loop
                    // moves on. ExitCode is read only in the else branch, after the process has
                    // exited.
                    if (!run.WaitForExit(60000))
                    {
                        session.Log("DEBUG->fail to install service " + servicePath + " Timeout issue");
                        errorInInstall = true;
                    }
                    else if (run.ExitCode != 0)
                    {
                        session.Log("DEBUG->fail to install service " + servicePath + " exit code issue");
                        errorInInstall = true;
                    }
                }
                catch (Exception ex)
                {
                    session.Log("DEBUG->Exception in InstallNETService :" + ex.Message);
                    // A failure with one service flags the error and the loop continues with the
                    // next service.
                    errorInInstall = true;
                }
            }

            if (errorInInstall)
            {
                // One warning is shown after all services, whatever the number of failures, and
                // the action still returns Success.
                DeferredCustomActions.MessageBox(session, "SERVICE_INSTALL_ISSUE_MSG", InstallMessage.Warning);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Installing .NET service from a list
        /// InstallUtil.exe /username="username" /password="azer" "service_path" 
        /// </summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Was this successful or not</returns>
        [CustomAction]
        [SuppressMessage("Microsoft.Performance", "CA1806", Justification = "We ignore the result because the custom action returns only success or failure")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult InstallNETServiceWithPassword(Session session)
        {
            string username = session["SERVICEUSERNAME"];
            string password = session["SERVICEPASSWORD"];
            string services = session["SERVICES_INSTALL_LIST"];

            string framwordDir = RuntimeEnvironment.GetRuntimeDirectory();

            session.Log("DEBUG->Installing .NET Service : " + services);
            session.Log("DEBUG->NETFrameworkDir = " + framwordDir);

            bool errorInInstall = false;

            string[] pathList = ObtainPathList(services, session["INSTALLDIR"]);
            foreach (string servicePath in pathList)
            {
                try
                {
                    //create the process info
                    ProcessStartInfo p = new ProcessStartInfo();
                    p.WindowStyle = ProcessWindowStyle.Hidden;
                    p.FileName = framwordDir + "installutil.exe";
                    // Username and password are escaped so quotes or backslashes in them cannot
                    // end their quoted arguments early. The service path is quoted but not
                    // escaped.
                    p.Arguments = " /UserName=\"" + EscapeQuotedArgument(username) + "\" /Password=\"" + EscapeQuotedArgument(password) + "\" \"" + servicePath + "\"";

                    //Create the process
                    Process run = new Process();
                    run.StartInfo = p;

                    // The log line rebuilds the command with the password masked, so the real
                    // value never reaches the installer log.
                    session.Log("DEBUG->Installing service... " + p.FileName + " /UserName=\"" + username + "\" /Password=\"xxxxxxxx\" \"" + servicePath + "\"");

                    bool result = run.Start();
                    session.Log("DEBUG->Start result = " + result.ToString());

                    if (!run.WaitForExit(60000))
                    {
                        session.Log("DEBUG->fail to install service " + servicePath + " Timeout issue");
                        errorInInstall = true;
                    }
                    else
                    {
                        if (run.ExitCode != 0)
                        {
                            session.Log("DEBUG->fail to install service " + servicePath + " exit code issue");
                            errorInInstall = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    session.Log("DEBUG->Exception in InstallNETServiceWithPassword :" + ex.Message);
                    errorInInstall = true;
                }
            }

            if (errorInInstall)
            {
                string SUITESilent = session["SUITESILENT"];
                // The warning is shown only when SUITESILENT is empty or "false" in any case. Any
                // other value suppresses it.
                if (string.IsNullOrEmpty(SUITESilent) || SUITESilent.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                {
                    Language lang = Language.English;
                    // If ProductLanguage does not parse, TryParse overwrites lang with the enum's
                    // zero value. Any value other than English then selects the French text below.
                    Enum.TryParse(session["ProductLanguage"], out lang);

                    session.Log($"{nameof(InstallNETServiceWithPassword)}: ProductLanguage is {lang}");

                    string serviceInstallIssueMsg = lang == Language.English ? EN_Resource.serviceInstallIssueMsg : FR_Resource.serviceInstallIssueMsg;

                    Functions.DisplayWarningMessage(session, serviceInstallIssueMsg);
                }
            }

            return ActionResult.Success;
        }

        /// <summary>Escapes a value so it stays a single argument when placed between double quotes on a command line.</summary>
        /// <param name="value">The value to escape</param>
        /// <returns>The escaped value</returns>
        private static string EscapeQuotedArgument(string value)
        {
            // Null and empty values are returned unchanged, so the caller places nothing between
            // the quotes.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            // Backslashes are counted, not copied at once, because their meaning depends on the
            // next character. Under Windows argument parsing, backslashes are literal unless a
            // double quote follows them.
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes before a quote are doubled and one more escapes the quote. For
                // example, a\"b becomes a\\\"b, while backslashes before any other character are
                // copied unchanged.
                escaped.Append('\\', c == '"' ? (backslashes * 2) + 1 : backslashes);
                backslashes = 0;
                escaped.Append(c);
            }

            // Trailing backslashes are doubled so they cannot escape the closing quote the caller
            // adds. For example, C:\dir\ becomes C:\dir\\.
            escaped.Append('\\', backslashes * 2);
            return escaped.ToString();
        }

        /// <summary>Uninstall .NET services using InstallUtil.exe and /u to uninstall the app.</summary>
        /// <param name="session">The Session that we get from the installer framework</param>
        /// <returns>Was this successful or not</returns>
        [CustomAction("UninstallNETServices")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult UninstallNETServices(Session session)
        {
            try
            {
                // Like the firewall check above, this check sits inside the try, so a null session
                // leads to the final Success with no logging.
                if (session == null)
                {
                    throw new ArgumentNullException(nameof(session));
                }

                string servicesUninstallList = session["SERVICES_UNINSTALL_LIST"];
                session.Log($"DEBUG->UnInstallNETService called with services list: {servicesUninstallList}");

                string netFrameworkDir = RuntimeEnvironment.GetRuntimeDirectory();
                string cmdLineExe = Path.Combine(netFrameworkDir, "InstallUtil.exe");
                session.Log(string.Format("UninstallNETServices: the CmdLineExe is: {0}", cmdLineExe));
                // The list holds bare service names separated by ';'. Each name becomes
                // INSTALLDIR\name.exe, so "SvcA;SvcB" uninstalls SvcA.exe and SvcB.exe.
                string[] services = servicesUninstallList.Split(new Char[] { ';' });
                foreach (var service in services)
                {
                    string path = Path.Combine(session["INSTALLDIR"], $"{service}.exe");
                    string cmdLineParams = $"/u \"{path}\"";
                    session.Log(string.Format("UninstallNETServices: the CmdLineParameters are: {0}", cmdLineParams));

                    // This wait has no timeout, unlike the 60-second waits in the install actions,
                    // so a hung InstallUtil blocks the action.
                    var psi = new ProcessStartInfo
                    {
                        UseShellExecute = true,
                        WorkingDirectory = netFrameworkDir,
                        Arguments = cmdLineParams,
                        FileName = cmdLineExe,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                    };

                    using (Process process = Process.Start(psi))
                    {
                        process?.WaitForExit();

                        if (process != null && process.ExitCode != 0)
                        {
                            // If for some reason the InstallUtil.exe process fails, try to delete the service another way.
                            session.Log($"UninstallNETServices: The InstallUtil.exe process to delete the service failed so now running DeleteService method.");
                            // The fallback receives the bare service name from the list, not the
                            // executable path.
                            DeleteService(session, service, 300);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here abandons the remaining services. The success message below is
                // still logged and Success is returned.
                session?.Log($"UninstallNETServices: failed: {ex}");
            }

            session?.Log("UninstallNETServices: succeeded...");
            return ActionResult.Success;
        }

        /// <summary>
        /// This deferred action creates services with sc. It reads SERVICEUSERNAME,
        /// GMSA_SERVICES_INSTALL_LIST and INSTALLDIR from CustomActionData keys. The list holds
        /// '|'-separated binary paths that may contain the [INSTALLDIR] token.
        /// </summary>
        [CustomAction]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Link demands appear on Microsoft.Deployment.WindowsInstaller code")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The Session object is being disposed by the calling process and should not be handled.")]
        public static ActionResult InstallGMSAService(Session session)
        {         
            session.Log("InstallGMSAService: DEBUG-> Started");
            CustomActionData customActionData= session.CustomActionData;

            session.Log($"InstallGMSAService: DEBUG->customActionData : {customActionData}");
            string serviceUsername = customActionData["SERVICEUSERNAME"];

            session.Log($"InstallGMSAService: DEBUG->serviceUsername : {serviceUsername}");
            string serviceList = customActionData["GMSA_SERVICES_INSTALL_LIST"];

            session.Log($"InstallGMSAService: DEBUG->serviceList : {serviceList}");
            string installDir = customActionData["INSTALLDIR"];

            session.Log($"InstallGMSAService: DEBUG->installdir : {installDir}");
            // The token is replaced before splitting, so every path in the list gets the same
            // install directory.
            string[] tmpgmsaServiceList = serviceList.Replace("[INSTALLDIR]", installDir).Split(new Char[] { '|' });

            foreach (string service in tmpgmsaServiceList)
            {
                try
                {
                    //create the process info
                    ProcessStartInfo p = new ProcessStartInfo();
                    p.WindowStyle = ProcessWindowStyle.Hidden;
                    p.FileName = "sc";
                    p.RedirectStandardOutput = true;
                    // Redirecting standard output requires UseShellExecute to be false.
                    p.UseShellExecute = false;

                    // Only paths containing LantedorWatchdog or LantedorServer get arguments. Any
                    // other entry starts sc with no arguments, and only the log shows that.
                    if(service.Contains("LantedorWatchdog"))
                    {
                        // sc requires a space after each "option=". The quoted binPath is the full
                        // list entry, and obj= runs the service under the given account.
                        p.Arguments = " create LantedorWatchdog binPath= \"" + service + "\" DisplayName= \"Lantedor Watchdog (SC)\" obj= \"" + serviceUsername + "\" start= \"auto\"";
                    }
                    else if (service.Contains(LantedorServerServiceName))
                    {
                        // LantedorServer is created with a dependency on LantedorWatchdog and
                        // Winmgmt, so the list should create the watchdog first.
                        p.Arguments = " create LantedorServer binPath= \"" + service + "\" DisplayName= \"Lantedor Server\" obj= \"" + serviceUsername + "\" start= \"auto\" depend= \"LantedorWatchdog/Winmgmt\"";
                    }

                    //Create the process
                    Process run = new Process();
                    run.StartInfo = p;

                    session.Log($"InstallGMSAService: DEBUG->Installing service... {p.Arguments}");

                    bool result = run.Start();
                    session.Log($"InstallGMSAService: DEBUG->Start result = {result.ToString()}");

                    // Output is read only after the 60-second wait. ReadToEnd returns when sc
                    // closes its output, and standard error is not captured.
                    bool hasExited = run.WaitForExit(60000);
                    string stdoutstdError = run.StandardOutput.ReadToEnd();
                    session.Log($"InstallGMSAService: DEBUG->sc command log: {stdoutstdError}");

                    // Timeouts and nonzero exit codes are only logged, so a service that fails to
                    // be created does not stop the loop or fail the action.
                    if (!hasExited)
                    {
                        session.Log($"InstallGMSAService: DEBUG->fail to install service {service} Timeout issue");
                    }
                    else if (run.ExitCode != 0)
                    {
                        session.Log($"InstallGMSAService: DEBUG->fail to install service {service} exit code issue");
                    }
                }
                catch (Exception ex)
                {
                    session.Log($"InstallGMSAService: DEBUG->Exception in installGMSAService : {ex.Message}");
                }
            }
            // Success is returned whatever sc reported for each service.
            return ActionResult.Success;
        }
    }
}
