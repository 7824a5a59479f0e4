/*
 * Validates the properties of a silent install, checks the chosen port, finds which features of
 * related products are installed, asks the user questions in English or French, deletes extracted
 * SQL installer folders and reads an existing install location. Static actions marked CustomAction
 * receive the installer Session and report through session properties and ActionResult. The other
 * methods take a dispatch object that GetExtensionFromDispatch turns into an extension used for
 * logging and property reads. ValidateSilentInstallParamEx reads and writes properties through
 * GetProperty and SetProperty on an object, so the same checks serve either host. The static
 * strings, timeouts and lists are shared by every caller in the process.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

using Microsoft.Win32;
using Trinet.Core.IO.Ntfs;

namespace SetupHelperCommon
{
    /// <summary>
    /// Wrapper class to make it easier to deal with both "Setup.cs" (native msi) and "InstallerCustomActions.cs" (native bootstrapper) at once
    /// </summary>
    public partial class CustomActions {

        /// <summary>
        /// Values are Windows locale identifiers: 1033 is English (United States) and 3084 is
        /// French (Canada). This lets Enum.TryParse accept either the name or the number from
        /// ProductLanguage.
        /// </summary>
        public enum Language {
            English = 1033,
            French = 3084,
        }

        /// <summary>
        /// Win32 message box flags, ORed into InstallMessage.User so the installer shows a message
        /// box with these buttons, icon and default. For example, 0x1 | 0x30 | 0x100 gives 0x131:
        /// OK/Cancel, warning icon, Cancel selected by default.
        /// </summary>
        private const int MessageBoxOkCancel = 0x00000001;
        private const int MessageBoxYesNo = 0x00000004;
        private const int MessageBoxIconWarning = 0x00000030;
        private const int MessageBoxDefaultButton2 = 0x00000100;

        /// <summary>
        /// Log texts for each outcome of an optional component install, grouped by component. Each
        /// group has its own timeout field below.
        /// </summary>
        private static string dEInstallSuccessNeedReboot = "DEBUG->Desktop-Experience installation succeeded and needs reboot to complete.";
        private static string dEInstallSuccessNoReboot = "DEBUG->Desktop-Experience installation succeeded and does not need reboot.";
        private static string dEInstallFailureNeedReboot = "DEBUG->Desktop-Experience installation failed and needs reboot to complete.";
        private static string dEInstallFailureNoReboot = "DEBUG->Desktop-Experience installation failed and does not need reboot.";
        private static string dEInstallTimeout = "DEBUG->Desktop-Experience installation timeout (more than 60 min).";
        private static string dEInstallNoChange = "DEBUG->Desktop-Experience installation: No change - Already installed.";
        private static string dEInstallOtherError = "DEBUG->Desktop-Experience installation: Other error";
        /// <summary>
        /// Read as milliseconds, 3600000 is 60 minutes (3600000 / 60000), which matches the text of
        /// dEInstallTimeout.
        /// </summary>
        private static int timeout = 3600000;
        /// <summary>
        /// Static lists, so entries added by one call stay visible to every later call in the same
        /// process.
        /// </summary>
        private static List<string> blockedfiles = new List<string>();
        private static List<string> badfiles = new List<string>();
        private static string settingsFileName = "Settings.xml";
        private static string iEInstallSuccessNeedReboot = "DEBUG->Internet Explorer installation succeeded and needs reboot to complete.";
        private static string iEInstallSuccessNoReboot = "DEBUG->Internet Explorer installation succeeded and does not need reboot.";
        private static string iEInstallFailureNeedReboot = "DEBUG->Internet Explorer installation failed and needs reboot to complete.";
        private static string iEInstallFailureNoReboot = "DEBUG->Internet Explorer installation failed and does not need reboot.";
        private static string iEInstallTimeout = "DEBUG->Internet Explorer installation timeout (more than 5 min).";
        private static string iEInstallNoChange = "DEBUG->Internet Explorer installation: No change - Already installed.";
        private static string iEInstallOtherError = "DEBUG->Internet Explorer installation: Other error";
        /// <summary>
        /// 300000 milliseconds is 5 minutes, the figure quoted in the Internet Explorer timeout
        /// message.
        /// </summary>
        private static int ieTimeout = 300000;
        private static string wMPInstallSuccessNeedReboot = "DEBUG->WindowsMediaPlayer installation succeeded and needs reboot to complete.";
        private static string wMPInstallSuccessNoReboot = "DEBUG->WindowsMediaPlayer installation succeeded and does not need reboot.";
        private static string wMPInstallFailureNeedReboot = "DEBUG->WindowsMediaPlayer installation failed and needs reboot to complete.";
        private static string wMPInstallFailureNoReboot = "DEBUG->WindowsMediaPlayer installation failed and does not need reboot.";
        private static string wMPInstallTimeout = "DEBUG->WindowsMediaPlayer installation timeout (more than 5 min).";
        private static string wMPInstallNoChange = "DEBUG->WindowsMediaPlayer installation: No change - Already installed.";
        private static string wMPInstallOtherError = "DEBUG->WindowsMediaPlayer installation: Other error";
        private static string mPInstallSuccessNeedReboot = "DEBUG->MediaPlayback installation succeeded and needs reboot to complete.";
        private static string mPInstallSuccessNoReboot = "DEBUG->MediaPlayback installation succeeded and does not need reboot.";
        private static string mPInstallFailureNeedReboot = "DEBUG->MediaPlayback installation failed and needs reboot to complete.";
        private static string mPInstallFailureNoReboot = "DEBUG->MediaPlayback installation failed and does not need reboot.";
        private static string mPInstallTimeout = "DEBUG->MediaPlayback installation timeout (more than 5 min).";
        private static string mPInstallNoChange = "DEBUG->MediaPlayback installation: No change - Already installed.";
        private static string mPInstallOtherError = "DEBUG->MediaPlayback installation: Other error";
        /// <summary>
        /// Also 300000 milliseconds (5 minutes), matching both the WindowsMediaPlayer and
        /// MediaPlayback timeout texts.
        /// </summary>
        private static int wMPTimeout = 300000;
        /// <summary>
        /// Public, static and mutable, so any caller can change the set of numbers every other
        /// caller sees.
        /// </summary>
        public static List<int> listTransientErrorNumbers = new List<int>() { 4060, 40197, 40501, 40613, 49918, 49919, 49920, 11001 };

        #region Silent install parameters validation

        /// <summary>
        /// Checks silent-install properties without stopping at the first problem, so one run logs
        /// every invalid parameter. Any failed check clears validationSuccess. As a side effect it
        /// copies whichever server password was given into the other password property. It returns
        /// Failure if any check fails or any exception is thrown.
        /// </summary>
        public static ActionResult ValidateSilentInstallParamEx(object pObject) {
            LogInfo(pObject, "DEBUG-> ValidateSilentInstallParamEx called");

            try {
                //Collect properties-----------------------------------------------
                string securityPassword = GetProperty(pObject, "SERVERADMIN_PASSWORD");
                string mainPassword = GetProperty(pObject, "MAINSERVER_PASSWORD");
                string serverMode = GetProperty(pObject, "SERVER_TYPE");
                string oldClient = GetProperty(pObject, "OLD_FULL_CLIENT");
                string oldServer = GetProperty(pObject, "OLD_FULL_SERVER");
                // ISFeatureInstall is tested with Contains("Server"), a case-sensitive substring
                // match, so any value that includes "Server" triggers the server checks below.
                string serverInstallType = GetProperty(pObject, "ISFeatureInstall");
                string productUpdate = GetProperty(pObject, "PRODUCT_UPDATES");
                string collectPolicy = GetProperty(pObject, "COLLECTPOLICY");
                string agreeToLicense = GetProperty(pObject, "AGREETOLICENSE");
                string servicePassword = GetProperty(pObject, "SERVICEPASSWORD");
                string errorMessage = string.Empty;

                LogInfo(pObject, "ISFeatureInstall: " + serverInstallType);
                LogInfo(pObject, "OLD_FULL_CLIENT: " + oldClient);
                LogInfo(pObject, "OLD_FULL_SERVER: " + oldServer);

                //Validation-----------------------------------------------

                bool isSecurityCenter = false;
                // isSecurityCenter decides whether COLLECTPOLICY must be checked, and errorMessage
                // picks the word used in that log line.
                bool validationSuccess = true;

                // New server install -> check that a server password is provided
                if ((serverInstallType.Contains("Server")) && (oldClient == "") && (oldServer == "")) {
                    bool mainServerPasswordMissing = string.IsNullOrWhiteSpace(mainPassword);
                    bool serverAdminPasswordMissing = string.IsNullOrWhiteSpace(securityPassword);

                    if (mainServerPasswordMissing) LogInfo(pObject, "MAIN_SERVER_PASSWORD is not provided.");
                    if (serverAdminPasswordMissing) LogInfo(pObject, "SERVER_ADMIN_PASSWORD is not provided.");

                    // One password is enough, because the missing one is filled from the other
                    // just below. Validation fails only when both are blank.
                    if (mainServerPasswordMissing && serverAdminPasswordMissing) {
                        LogInfo(pObject, "Validation failed: both MAIN_SERVER_PASSWORD and SERVER_ADMIN_PASSWORD are missing.");
                        validationSuccess = false;
                    }

                    // For a Main server on a new install, COLLECTPOLICY is required, so a missing
                    // value is reported as "mandatory".
                    if (serverMode == "Main") {
                        isSecurityCenter = true;
                        errorMessage = " mandatory";
                    }

                    LogInfo(pObject, "SERVER_TYPE: " + serverMode);

                    // MAINSERVER_PASSWORD takes precedence: if both are given,
                    // SERVERADMIN_PASSWORD is overwritten with it. If only SERVERADMIN_PASSWORD is
                    // given, it is copied the other way.
                    if (!mainServerPasswordMissing) {
                        LogInfo(pObject, "Set SERVERADMIN_PASSWORD to the value of MAINSERVER_PASSWORD");
                        SetProperty(pObject, "SERVERADMIN_PASSWORD", mainPassword);
                    } else {
                        LogInfo(pObject, "Set MAINSERVER_PASSWORD to the value of SERVERADMIN_PASSWORD");
                        SetProperty(pObject, "MAINSERVER_PASSWORD", securityPassword);
                    }

                    // Runs after the copy above, so ValidateServerPasswordEx sees both password
                    // properties holding the same value.
                    if ((serverMode == "Main") && (ValidateServerPasswordEx(pObject, true) == ActionResult.Failure))
                        validationSuccess = false;
                }

                // Server update -> validate COLLECTPOLICY parameter when it is provided in silent mode
                if (serverInstallType.Contains("Server") && !string.IsNullOrWhiteSpace(oldServer)) {
                    if ((serverMode == "Main") && !string.IsNullOrWhiteSpace(collectPolicy)) {
                        isSecurityCenter = true;
                        errorMessage = " invalid";
                    }
                }

                // Service password validation (Server install case)
                if (serverInstallType.Contains("Server") && !string.IsNullOrEmpty(servicePassword)) {
                    // A service password is rejected if it has any double quote or any whitespace
                    // character. For example, "pa ss" and "pa\"ss" both fail. An empty password
                    // skips this check.
                    bool isInvalidPassword = servicePassword.IndexOf('\"') >= 0;
                    bool isPasswordContainingWhitespaces = servicePassword.Any(char.IsWhiteSpace);
                    if (isInvalidPassword || isPasswordContainingWhitespaces) {
                        LogInfo(pObject, "Silent install error: SERVICEPASSWORD must not contain double quotes or whitespace.");
                        validationSuccess = false;
                    }
                }

                // The comparison is ordinal and case-sensitive, so "on" or "OFF" fail while "On",
                // "Off" and "Anonymous" pass.
                if (isSecurityCenter) {
                    //On parameter with validation
                    if (string.IsNullOrWhiteSpace(collectPolicy) || (
                            !string.IsNullOrWhiteSpace(collectPolicy) &&
                            !collectPolicy.Equals("On") &&
                            !collectPolicy.Equals("Off") &&
                            !collectPolicy.Equals("Anonymous")
                            )) {
                        LogInfo(pObject, "Silent Install error: COLLECTPOLICY parameter is" + errorMessage + ". Accepted values: On, Off, Anonymous.");
                        validationSuccess = false;
                    }
                }

                //On parameter with validation
                if (!string.IsNullOrWhiteSpace(productUpdate)) {
                    // Lower-cased first, so unlike COLLECTPOLICY, "True" or "FALSE" are accepted.
                    // A blank PRODUCT_UPDATES is not checked at all.
                    productUpdate = productUpdate.ToLower();
                    if (!productUpdate.Equals("true") && !productUpdate.Equals("false")) {
                        LogInfo(pObject, "Silent Install error: PRODUCT_UPDATES= " + productUpdate + " is invalid. Accepted value: true or false.");
                        validationSuccess = false;
                    }
                }

                //Always On parameter with validation
                if (!agreeToLicense.Equals("Yes")) {
                    // Reached for anything other than exactly "Yes", so "yes" and "YES" fail too.
                    LogInfo(pObject, "Silent Install error: AGREETOLICENSE parameter is mandatory. Accepted value: Yes.");
                    validationSuccess = false;
                }

                // All checks run before this point, so a run with several bad parameters logs each
                // of them and returns one Failure.
                return (validationSuccess ? ActionResult.Success : ActionResult.Failure);
            } catch (Exception ex) {
                // Any exception during reading, copying or password validation is logged and
                // turned into Failure rather than passed to the installer.
                LogInfo(pObject, "DEBUG->" + ex.Message);
                return ActionResult.Failure;
            }
        }

        #endregion Silent install parameters validation

        #region Silent install custom actions

        /// <summary>
        /// Sets LANTEDOR_PORT_VALID to "1" or "0" for LANTEDOR_PORT. An invalid port still returns
        /// Success; Failure comes only from an exception, which also clears the flag when a session
        /// exists.
        /// </summary>
        [CustomAction]
        public static ActionResult ValidatePortIsAvailable(Session session) {
            string portRangeAsString;

            try {
                if(session == null) {
                    throw new ArgumentNullException("session");
                }

                // The flag is set to "1" first, so each later check only needs to clear it. A path
                // that sets nothing leaves the port accepted.
                SetProperty(session, "LANTEDOR_PORT_VALID", "1");

                portRangeAsString = GetProperty(session, "LANTEDOR_PORT");
                session.Log("ValidatePortIsAvailable: LANTEDOR_PORT: " + portRangeAsString);

                int portNumber = 999999; //assigned to something higher than the possible port range values to guarantee failure in any case

                // Convert.ToInt32 throws on non-numeric text, which lands in the catch and leaves
                // LANTEDOR_PORT_VALID at "0" with a Failure result; null or empty text converts to
                // 0 and is rejected by the range check below.
                portNumber = Convert.ToInt32(portRangeAsString);
                // Out of range values fail without any probe. For example, 70000 or 0 set the flag
                // to "0".
                if(portNumber < 1 || portNumber > 65535) {
                    SetProperty(session, "LANTEDOR_PORT_VALID", "0");
                } else if(portNumber != 80 && isPortAvailable(portNumber) == false) {
                    // Port 80 never reaches isPortAvailable, so it stays valid even if in use. Any
                    // other in-range port, such as 8080, is cleared only if isPortAvailable
                    // returns false.
                    SetProperty(session, "LANTEDOR_PORT_VALID", "0");
                }
            } catch(System.Exception ex) {
                // With a null session, the ArgumentNullException lands here with nothing to log to
                // or set, so only Failure is returned.
                if(session != null) {
                    session.Log("ValidatePortIsAvailable: An exception occurred. Details: " + ex.Message);
                    SetProperty(session, "LANTEDOR_PORT_VALID", "0");
                }
                return ActionResult.Failure;
            }

            // Logged again after the checks so the log shows the value that was validated.
            session.Log("ValidatePortIsAvailable: LANTEDOR_PORT: " + portRangeAsString);
            return ActionResult.Success;
        }

        /// <summary>
        /// Lists every product sharing the given upgrade code, whatever its version. When the
        /// "Server" feature of one is installed locally, it stores that product code in
        /// SC_SERVER_INSTALLED. If none match, the property is left as it was.
        /// </summary>
        [CustomAction]
        public static ActionResult DetectSecurityCenterServerIsInstalled(Session session) {
            try {
                if(session == null) {
                    throw new ArgumentNullException("session");
                }

                //get related products whatever the version is
                IEnumerable<ProductInstallation> relatedproductInstallation = ProductInstallation.GetRelatedProducts("{7C505BE6-C298-4B1B-B383-DA4FD7C47AE5}");
                // If several related products have the feature installed, each match overwrites
                // the property, so the last one enumerated wins.
                foreach(ProductInstallation p in relatedproductInstallation) {
                    //feature Server is installed?
                    string productCode = p.ProductCode;
                    // Only InstallState.Local counts, so a feature that is absent, advertised or
                    // run from source is not reported.
                    FeatureInstallation serverFeature = new FeatureInstallation("Server", productCode);
                    if(serverFeature.State == InstallState.Local) {
                        session.Log("DetectSecurityCenterServerIsInstalled: SC server feature is installed");
                        SetProperty(session, "SC_SERVER_INSTALLED", productCode);
                    }
                }
            } catch(Exception ex) {
                // The null-conditional call covers the case where session itself was null and
                // caused the exception.
                session?.Log("DetectSecurityCenterServerIsInstalled: Exception: " + ex.Message);
                return ActionResult.Failure;
            }

            session.Log("DetectSecurityCenterServerIsInstalled succeeded...");
            return ActionResult.Success;
        }

        /// <summary>
        /// Same scan as DetectSecurityCenterServerIsInstalled but for the "Client" feature, storing
        /// the product code in SC_CLIENT_INSTALLED. The last match wins and nothing is set when
        /// none match.
        /// </summary>
        [CustomAction]
        public static ActionResult DetectSecurityCenterClientIsInstalled(Session session) {
            try {
                if(session == null) {
                    throw new ArgumentNullException("session");
                }

                //get related products whatever the version is
                IEnumerable<ProductInstallation> relatedproductInstallation = ProductInstallation.GetRelatedProducts("{7C505BE6-C298-4B1B-B383-DA4FD7C47AE5}");
                foreach(ProductInstallation p in relatedproductInstallation) {
                    //feature Client is installed?
                    string productCode = p.ProductCode;
                    FeatureInstallation clientFeature = new FeatureInstallation("Client", productCode);
                    if(clientFeature.State == InstallState.Local) {
                        session.Log("DetectSecurityCenterClientIsInstalled: SC Client feature is installed");
                        SetProperty(session, "SC_CLIENT_INSTALLED", productCode);
                    }
                }
            } catch(Exception ex) {
                session?.Log("DetectSecurityCenterClientIsInstalled: Exception: " + ex.Message);
                return ActionResult.Failure;
            }

            session.Log("DetectSecurityCenterClientIsInstalled succeeded...");
            return ActionResult.Success;
        }

        #endregion Silent install custom actions

        #region MSI actions

        /// <summary>
        /// Removes a folder if it exists. Any exception is logged and swallowed, so callers cannot
        /// tell whether the delete worked.
        /// </summary>
        private void DeleteDirectory(object pDispatch, string pathToDirectoryToDelete) {
            ISuiteExtension extensionFromDispatch = GetExtensionFromDispatch(pDispatch);

            extensionFromDispatch.LogInfo("deleteDirectory: DEBUG-> Started");
            try {
                if (Directory.Exists(pathToDirectoryToDelete)) {
                    extensionFromDispatch.LogInfo(string.Format("deleteDirectory: DEBUG-> Deleting folder {0}", pathToDirectoryToDelete));
                    // recursive: true removes all files and subfolders, not only an empty folder.
                    Directory.Delete(pathToDirectoryToDelete, true);
                } else {
                    extensionFromDispatch.LogInfo(string.Format("deleteDirectory: DEBUG-> Did not find folder to delete {0}", pathToDirectoryToDelete));
                }
            } catch (Exception ex) {
                extensionFromDispatch.LogInfo("deleteDirectory: DEBUG-> Exception: FAILED... " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the folder named by SQL_EXPRESS_CU_INSTALLER_FOLDER_NAME at the root of the
        /// system drive. A blank property only logs and skips the delete.
        /// </summary>
        public uint DeleteSqlServerCuExtractedInstallerDirectory(object pDispatch) {
            ISuiteExtension extensionFromDispatch = GetExtensionFromDispatch(pDispatch);
            extensionFromDispatch.LogInfo("deleteSqlServerCuExtractedInstallerDirectory: DEBUG-> Started");
            try {
                string sqlServerCuExtractedInstallerFolderName = extensionFromDispatch.get_Property("SQL_EXPRESS_CU_INSTALLER_FOLDER_NAME");
                if (!string.IsNullOrWhiteSpace(sqlServerCuExtractedInstallerFolderName)) {
                    // SystemDrive has no trailing backslash, so one is added. For example, "C:"
                    // and "CuSetup" give "C:\CuSetup". A rooted folder name would replace the
                    // drive part, because Path.Combine keeps the second path when it is rooted.
                    var pathToDirectoryToDelete = Path.Combine(Environment.GetEnvironmentVariable("SystemDrive") + @"\", sqlServerCuExtractedInstallerFolderName);
                    DeleteDirectory(pDispatch, pathToDirectoryToDelete);
                } else {
                    extensionFromDispatch.LogInfo("deleteSqlServerCuExtractedInstallerDirectory: DEBUG-> Property SQL_EXPRESS_CU_INSTALLER_FOLDER_NAME is empty, aborting");
                }
            } catch (Exception ex) {
                extensionFromDispatch.LogInfo("deleteSqlServerCuExtractedInstallerDirectory: DEBUG-> Exception: FAILED... " + ex.Message);
                // Both exits return 0, so the result is the same whether or not the folder was
                // deleted or an error occurred.
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Same as DeleteSqlServerCuExtractedInstallerDirectory but reads
        /// SQL_EXPRESS_INSTALLER_FOLDER_NAME. It also always returns 0.
        /// </summary>
        public uint DeleteSqlServerExtractedInstallerDirectory(object pDispatch) {
            ISuiteExtension extensionFromDispatch = GetExtensionFromDispatch(pDispatch);
            extensionFromDispatch.LogInfo("deleteSqlServerExtractedInstallerDirectory: DEBUG-> Started");
            try {
                string sqlServerExtractedInstallerFolderName = extensionFromDispatch.get_Property("SQL_EXPRESS_INSTALLER_FOLDER_NAME");
                if (!string.IsNullOrWhiteSpace(sqlServerExtractedInstallerFolderName)) {
                    var pathToDirectoryToDelete = Path.Combine(Environment.GetEnvironmentVariable("SystemDrive") + @"\", sqlServerExtractedInstallerFolderName);
                    DeleteDirectory(pDispatch, pathToDirectoryToDelete);
                } else {
                    extensionFromDispatch.LogInfo("deleteSqlServerExtractedInstallerDirectory: DEBUG-> Property SQL_EXPRESS_INSTALLER_FOLDER_NAME is empty, aborting");
                }
            } catch (Exception ex) {
                extensionFromDispatch.LogInfo("deleteSqlServerExtractedInstallerDirectory: DEBUG-> Exception: FAILED... " + ex.Message);
                return 0;
            }
            return 0;
        }

        #endregion MSI actions

        #region NATIVE actions

        /// <summary>
        /// Shows a localized OK/Cancel warning about uninstalling drivers. The result of Message is
        /// not read: UserExit is returned only when an InstallCanceledException comes out of the
        /// try block, and every other path returns Success.
        /// </summary>
        [CustomAction]
        public static ActionResult AskUninstall(Session session) {
            session.Log("AskUninstall: start");
            try {
                // A one-field record with FormatString "[1]" shows only field 1, which holds the
                // message text.
                Record record = new Record(1);
                record.FormatString = "[1]";
                Language productLanguate = Language.English;
                // A name or number parses: "French" or "3084" both give French. Text that does not
                // parse sets the out value to default(Language), which is 0, not English, so the
                // French message is chosen.
                Enum.TryParse(session["ProductLanguage"], out productLanguate);

                session.Log("AskUninstall: ProductLanguage is " + productLanguate);

                string message;
                StringBuilder messageStringBuilder = new StringBuilder();

                // Every value other than English, including 0 or undefined numbers such as 1036,
                // picks the French resource.
                if (productLanguate == Language.English)
                    message = EN_Resource.confirmUninstallDriversMsg;
                else
                    message = FR_Resource.confirmUninstallDriversMsg;

                messageStringBuilder.AppendLine(message);
                record.SetString(1, messageStringBuilder.ToString());
                // The message type combines User with OK/Cancel, a warning icon and the second
                // button (Cancel) as default, as worked out at the flag constants.
                session.Message(InstallMessage.User | (InstallMessage)(MessageBoxOkCancel | MessageBoxIconWarning | MessageBoxDefaultButton2), record);
            } catch(InstallCanceledException) {
                session.Log("AskUninstall: end - User canceled.");
                return ActionResult.UserExit;
            } catch(Exception ex) {
                // Other exceptions, including a failure to show the box, are only logged and the
                // action still returns Success.
                session.Log("AskUninstall: Exception: {0}", ex.Message);
            }

            session.Log("AskUninstall: end");
            return ActionResult.Success;
        }

        /// <summary>
        /// Asks whether to restart the Lantedor server, in English or French, and clears
        /// RESTART_LANTEDOR_SERVER when the answer is No. It always returns Success.
        /// </summary>
        [CustomAction]
        public static ActionResult AskRestartLantedorServer(Session session) {
            session.Log("AskRestartLantedorServer: start");
            try {
                Record record = new Record(1);
                record.FormatString = "[1]";
                Language productLanguate = Language.English;
                // Parsed as in AskUninstall: an unparsable value ends up as 0, which selects the
                // French text.
                Enum.TryParse(session["ProductLanguage"], out productLanguate);

                session.Log("AskRestartLantedorServer: ProductLanguage is " + productLanguate);

                string message;
                StringBuilder messageStringBuilder = new StringBuilder();

                if (productLanguate == Language.English) {
                    message = EN_Resource.askRestartLantedorServerMsg;
                } else {
                    message = FR_Resource.askRestartLantedorServerMsg;
                }

                messageStringBuilder.AppendLine(message);
                record.SetString(1, messageStringBuilder.ToString());

                // Yes/No with Yes as the default; only an explicit No clears
                // RESTART_LANTEDOR_SERVER, and a failed prompt leaves the property as it was.
                var userAnswer = session.Message((InstallMessage.User | (InstallMessage)(MessageBoxYesNo | MessageBoxIconWarning)) , record);

                if(userAnswer == MessageResult.No) {
                    session["RESTART_LANTEDOR_SERVER"] = string.Empty;
                }
            } catch(Exception ex) {
                // Errors are logged and swallowed, so RESTART_LANTEDOR_SERVER keeps its previous
                // value.
                session.Log("AskRestartLantedorServer: Exception: {0}", ex.Message);
            }

            session.Log("AskRestartLantedorServer: end");
            return ActionResult.Success;
        }

        /// <summary>
        /// Copies the install location of the product whose code is in SECURITYCENTERDETECTED into
        /// SCINSTALLDIR. When the code is empty or not found, SCINSTALLDIR is left untouched. It
        /// always returns Success.
        /// </summary>
        [CustomAction]
        public static ActionResult GetScinstalldir(Session session) {
            session.Log("GetSCINSTALLDIR");
            try {
                string productCode = session["SECURITYCENTERDETECTED"];
                if(!string.IsNullOrEmpty(productCode)) {
                    // The Everyone SID (S-1-1-0) with UserContexts.All asks Windows Installer for
                    // installs of this product code under every user and machine context, not just
                    // the current user.
                    var product = ProductInstallation.GetProducts(productCode, new SecurityIdentifier(WellKnownSidType.WorldSid, null).ToString(), UserContexts.All).ToList();

                    if(!product.Any()) {
                        session.Log("No product found for product code " + productCode);
                    } else {
                        // When more than one context has the product, the first entry returned
                        // supplies the location.
                        session["SCINSTALLDIR"] = product.First().InstallLocation;
                        session.Log("SC install location is " + session["SCINSTALLDIR"]);
                    }
                }
            } catch(Exception ex) {
                session.Log(">Exception in GetSCINSTALLDIR : " + ex.Message);
            }

            // Exceptions are logged above and do not change the result, so a failed lookup never
            // stops the install.
            return ActionResult.Success;
        }

        #endregion NATIVE actions
    }
}
