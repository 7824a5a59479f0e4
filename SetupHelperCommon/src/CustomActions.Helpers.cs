namespace SetupHelperCommon
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using Microsoft.Deployment.WindowsInstaller;

    /// <summary>Helpers shared by the custom actions: properties and logging on an installer Session or a suite
    /// extension, firewall rules, services, hotfixes and ports.</summary>
    public partial class CustomActions
    {
        private const string ConfigurationFiles = "ConfigurationFiles";

        /// <summary>The Windows Installer error code for a fatal error during installation (ERROR_INSTALL_FAILURE).</summary>
        private const uint ErrorInstallFailure = 1603;

        /// <summary>Gets the suite extension behind the dispatch object the install suite hands to a suite action.</summary>
        /// <param name="pDispatch">The dispatch object from the suite</param>
        /// <returns>The suite extension</returns>
        public static ISuiteExtension GetExtensionFromDispatch(object pDispatch)
        {
            return (ISuiteExtension)pDispatch;
        }

        /// <summary>Writes a line to the log of a Session, a suite extension or a dispatch object.</summary>
        /// <param name="pObject">Session, ISuiteExtension or the suite's dispatch object</param>
        /// <param name="message">The line to log</param>
        public static void LogInfo(object pObject, string message)
        {
            if (pObject is Session session)
            {
                session.Log(message);
            }
            else
            {
                GetExtensionFromDispatch(pObject).LogInfo(message);
            }
        }

        /// <summary>Reads a property from a Session, a suite extension or a dispatch object.</summary>
        /// <param name="pObject">Session, ISuiteExtension or the suite's dispatch object</param>
        /// <param name="name">The property name</param>
        /// <returns>The property value</returns>
        public static string GetProperty(object pObject, string name)
        {
            if (pObject is Session session)
            {
                return session[name];
            }

            return GetExtensionFromDispatch(pObject).get_Property(name);
        }

        /// <summary>Sets a property on a Session, a suite extension or a dispatch object.</summary>
        /// <param name="pObject">Session, ISuiteExtension or the suite's dispatch object</param>
        /// <param name="name">The property name</param>
        /// <param name="value">The new value</param>
        public static void SetProperty(object pObject, string name, string value)
        {
            if (pObject is Session session)
            {
                session[name] = value;
            }
            else
            {
                GetExtensionFromDispatch(pObject).set_Property(name, value);
            }
        }

        /// <summary>Splits a ';'-separated list and puts the install folder in place of [INSTALLDIR] in each entry.</summary>
        /// <param name="list">The list, for example "[INSTALLDIR]A.exe;5004*TCP*in"</param>
        /// <param name="installDir">The install folder</param>
        /// <returns>The entries</returns>
        private static string[] ObtainPathList(string list, string installDir)
        {
            return list.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Replace("[INSTALLDIR]", installDir))
                .ToArray();
        }

        /// <summary>The firewall rule name of an exception for a product.</summary>
        /// <param name="exceptionName">The name of the port or program exception</param>
        /// <param name="productName">The product the rule belongs to</param>
        /// <returns>The rule name</returns>
        private static string ExceptionName(string exceptionName, string productName)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", productName, exceptionName);
        }

        /// <summary>Windows Vista (VersionNT 600) and newer have the advanced firewall.</summary>
        /// <param name="versionNT">The VersionNT installer property</param>
        /// <returns>True from Vista on</returns>
        private static bool IsVistaOrNewer(int versionNT)
        {
            return versionNT >= 600;
        }

        /// <summary>Looks for a firewall rule by name.</summary>
        /// <returns>0 when the rule exists, 1 when it does not, -1 when the firewall could not be asked</returns>
        private static int CheckRule(Session session, string ruleName, bool isVistaOrNewer)
        {
            try
            {
                string message;
                if (isVistaOrNewer)
                {
                    // netsh exits with 1 when no rule matches the name.
                    bool found = Functions.RunProcess(NetshPath, $"advfirewall firewall show rule name=\"{ruleName}\"", out message);
                    session.Log(message);
                    return found ? 0 : 1;
                }

                if (!Functions.RunProcess(NetshPath, "firewall show config", out message))
                {
                    session.Log(message);
                    return -1;
                }

                return message.Contains(ruleName) ? 0 : 1;
            }
            catch (Exception ex)
            {
                session.Log($"CheckRule: {ruleName} Exception: {ex.Message}");
                return -1;
            }
        }

        /// <summary>Opens a port, or a port range such as 5000-5010, in the firewall. Port 0 opens the whole protocol.</summary>
        private static bool OpenPort(Session session, string ruleName, string port, string protocol, string direction, bool isVistaOrNewer)
        {
            string localPort = port == "0" ? string.Empty : $" localport={port}";
            return Functions.CreateRule(NetshPath, isVistaOrNewer
                ? $"advfirewall firewall add rule name=\"{ruleName}\" dir={direction} action=allow protocol={protocol}{localPort}"
                : $"firewall add portopening protocol={protocol} port={port} name=\"{ruleName}\" mode=ENABLE", session);
        }

        /// <summary>Removes a port exception from the firewall.</summary>
        private static bool DeletePort(Session session, string ruleName, string port, string protocol, bool isVistaOrNewer)
        {
            return Functions.DeleteRule(NetshPath, isVistaOrNewer
                ? $"advfirewall firewall delete rule name=\"{ruleName}\""
                : $"firewall delete portopening protocol={protocol} port={port}", session);
        }

        /// <summary>Lets a program through the firewall for incoming traffic.</summary>
        private static bool OpenApp(Session session, string ruleName, string appPath, bool isVistaOrNewer)
        {
            return OpenApp(session, ruleName, appPath, "in", isVistaOrNewer);
        }

        /// <summary>Lets a program through the firewall in one direction (in or out).</summary>
        private static bool OpenApp(Session session, string ruleName, string appPath, string direction, bool isVistaOrNewer)
        {
            return Functions.CreateRule(NetshPath, isVistaOrNewer
                ? $"advfirewall firewall add rule name=\"{ruleName}\" dir={direction} action=allow program=\"{appPath}\" enable=yes"
                : $"firewall add allowedprogram program=\"{appPath}\" name=\"{ruleName}\" mode=ENABLE", session);
        }

        /// <summary>Removes a program exception from the firewall.</summary>
        private static bool DeleteApp(Session session, string ruleName, string appPath, bool isVistaOrNewer)
        {
            return Functions.DeleteRule(NetshPath, isVistaOrNewer
                ? $"advfirewall firewall delete rule name=\"{ruleName}\""
                : $"firewall delete allowedprogram program=\"{appPath}\"", session);
        }

        private static string NetshPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "netsh.exe");

        /// <summary>Splits DOMAIN\user. A name without a domain, or .\user, is an account of this computer (".").</summary>
        private static void SplitDomainUserName(string domainUserName, ref string computerName, ref string userName)
        {
            int separator = domainUserName.IndexOf('\\');
            computerName = separator > 0 ? domainUserName.Substring(0, separator) : ".";
            userName = domainUserName.Substring(separator + 1);
        }

        /// <summary>Stops a service, waiting at most timeoutSeconds, then removes it with sc.exe.</summary>
        private static void DeleteService(Session session, string serviceName, int timeoutSeconds)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(timeoutSeconds));
                    }
                }

                Functions.RunProcess(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "sc.exe"), $"delete \"{serviceName}\"", out string message);
                session.Log($"DeleteService: {message}");
            }
            catch (Exception ex)
            {
                session.Log($"DeleteService: {serviceName} Exception: {ex.Message}");
            }
        }

        /// <summary>Asks WMI whether a hotfix is installed.</summary>
        /// <param name="kbNumber">The hotfix id, for example KB3106993</param>
        /// <param name="pObject">Session or suite extension, for the log</param>
        /// <returns>True when the hotfix is installed</returns>
        private static bool detectKb(string kbNumber, object pObject)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher($"SELECT HotFixID FROM Win32_QuickFixEngineering WHERE HotFixID = '{kbNumber}'"))
                using (ManagementObjectCollection hotfixes = searcher.Get())
                {
                    LogInfo(pObject, $"detectKb: {kbNumber} found {hotfixes.Count} time(s)");
                    return hotfixes.Count > 0;
                }
            }
            catch (Exception ex)
            {
                LogInfo(pObject, $"detectKb: {kbNumber} Exception: {ex.Message}");
                return false;
            }
        }

        /// <summary>A port is available when nothing listens on it and no TCP connection uses it locally.</summary>
        internal static bool isPortAvailable(int port)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            return !properties.GetActiveTcpListeners().Any(endPoint => endPoint.Port == port)
                && !properties.GetActiveTcpConnections().Any(connection => connection.LocalEndPoint.Port == port);
        }

        /// <summary>Deletes a system certificate store (crypt32).</summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CertUnregisterSystemStore(string pvSystemStore, uint dwFlags);
    }
}
