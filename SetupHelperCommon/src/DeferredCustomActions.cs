/*
 * Deferred Windows Installer custom actions that show an upgrade prompt, remove local-machine
 * certificate stores whose names contain a given string, and write, disable or delete per-plugin
 * registry entries. Each action reads its inputs from the session or from CustomActionData, logs
 * its progress and reports an ActionResult. The plugin actions split '+'-separated name lists and
 * pass them to private helpers that work on one registry view at a time. On a 64-bit OS each
 * helper runs for the 64-bit view and then the 32-bit view, so both registry views end up with the
 * same entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;

namespace SetupHelperCommon
{
    public class DeferredCustomActions
    {
        /// <summary>
        /// Nested registry paths, from the root key down to the Plugins key; each plugin gets its
        /// own subkey under regPlugins, and DeletePluginRegistries removes these three keys
        /// bottom-up once they are empty.
        /// </summary>
        private static string regRoot = @"SOFTWARE\Lantedor";
        private static string regSC = @"SOFTWARE\Lantedor\Security Center";
        private static string regPlugins = @"SOFTWARE\Lantedor\Security Center\Plugins";

        /// <summary>
        /// Asks the user, in English or French, whether to continue with an upgrade; answering No
        /// returns UserExit, Yes returns Success, and any exception (including a null session)
        /// returns Failure.
        /// </summary>
        [CustomAction]
        public static ActionResult DisplayUpgradeMessage(Session session)
        {
            try
            {
                if (session == null)
                {
                    throw new ArgumentNullException(nameof(session));
                }

                string productName = session["ProductName"];
                CustomActions.Language language;
                // If ProductLanguage does not parse, TryParse leaves language at the enum's
                // default value; any language other than English selects the French resource text.
                Enum.TryParse(session["ProductLanguage"], out language);
                session.Log($"DisplayUpgradeMessage: ProductLanguage is {language}");

                // The User message type combined with YesNo buttons, warning icon and first
                // default button makes this call block until the user picks Yes or No.
                MessageResult result = session.Message(
                    InstallMessage.User | (InstallMessage)MessageButtons.YesNo | (InstallMessage)MessageIcon.Warning | (InstallMessage)MessageDefaultButton.Button1,
                    new Record(Array.Empty<object>()) { FormatString = language == CustomActions.Language.English ? string.Format(EN_Resource.upgradeDetectedMsg, productName) : string.Format(FR_Resource.upgradeDetectedMsg, productName) });

                if (result == MessageResult.No)
                {
                    return ActionResult.UserExit;
                }
            }
            catch (Exception ex)
            {
                session?.Log("DisplayUpgradeMessage failed: ", ex);
                return ActionResult.Failure;
            }

            session.Log($"DisplayUpgradeMessage succeeded...");
            return ActionResult.Success;
        }

        /// <summary>
        /// Empties and unregisters every LocalMachine certificate store whose registry subkey name
        /// under SystemCertificates contains STORE_NAME from CustomActionData.
        /// </summary>
        [CustomAction]
        public static ActionResult RemoveProductCertificatesAndStores(Session session)
        {
            int CERT_SYSTEM_STORE_LOCATION_SHIFT = 16;
            int CERT_SYSTEM_STORE_LOCAL_MACHINE_ID = 2;
            uint CERT_STORE_DELETE_FLAG = 0x10;
            // 2 << 16 = 0x20000; OR'd with the delete flag 0x10, the flags passed when
            // unregistering are 0x20010.
            uint CERT_SYSTEM_STORE_LOCAL_MACHINE = (uint)(CERT_SYSTEM_STORE_LOCAL_MACHINE_ID << CERT_SYSTEM_STORE_LOCATION_SHIFT);

            try
            {
                if (session == null)
                {
                    throw new ArgumentNullException(nameof(session));
                }

                // The STORE_NAME value is matched as a substring, so a value of "ProdCA" also
                // selects a store named "ProdCA_Backup".
                var STORE_NAME = session.CustomActionData["STORE_NAME"];

                using (RegistryKey baseRegKey = Registry.LocalMachine.OpenSubKey($@"SOFTWARE\Microsoft\SystemCertificates"))
                {
                    if (baseRegKey != null)
                    {
                        string[] subKeys = baseRegKey.GetSubKeyNames();
                        foreach (string s in subKeys)
                        {
                            if (s.Contains(STORE_NAME))
                            {
                                var store = new X509Store(s, StoreLocation.LocalMachine);
                                // ReadWrite access is needed so that Remove can delete each
                                // certificate; the store is closed before it is unregistered
                                // below.
                                store.Open(OpenFlags.ReadWrite);

                                foreach (var item in store.Certificates)
                                {
                                    session.Log($"RemoveProductCertificatesAndStores certificate name is: {item.SubjectName}");
                                    store.Remove(item);
                                }

                                store.Close();
                                session.Log($"RemoveProductCertificatesAndStores store name is: {s}");
                                // Runs only after the store has been emptied and closed, passing
                                // the store name with the combined local-machine and delete flags.
                                CustomActions.CertUnregisterSystemStore(s, CERT_STORE_DELETE_FLAG | CERT_SYSTEM_STORE_LOCAL_MACHINE);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                session?.Log("RemoveProductCertificatesAndStores failed: ", ex);
                return ActionResult.Failure;
            }

            session.Log($"RemoveProductCertificatesAndStores succeeded...");
            return ActionResult.Success;
        }

        /// <summary>
        /// Registers the plugins from CustomActionData: PLUGIN_NAME and PLUGIN_DLL_PATH are
        /// '+'-separated lists matched by position, INSTALLDIR is the base folder for the DLL
        /// paths, and SETREG_ADDFOLDERSTOASSEMBLYPROBE is optional.
        /// </summary>
        [CustomAction]
        public static ActionResult CreatePluginRegistryEntriesDeferred(Session session)
        {
            session.Log("CreatePluginRegistryEntriesDeferred: Start");
            string installDir = string.Empty;
            string pluginNames = string.Empty;
            string pluginPaths = string.Empty;
            string addFoldersToAssemblyProbe;

            try
            {
                // These three keys are required; if reading any of them throws, the exception
                // message is shown to the user and the action fails before any registry write.
                installDir = session.CustomActionData["INSTALLDIR"];
                pluginNames = session.CustomActionData["PLUGIN_NAME"];
                pluginPaths = session.CustomActionData["PLUGIN_DLL_PATH"];
            }
            catch (Exception ex)
            {
                session.Log("CreatePluginRegistryEntriesDeferred: " + ex.Message);
                MessageBox(session, ex.Message, InstallMessage.User);
                return ActionResult.Failure;
            }

            // The probe flag defaults to "0", so when the key is absent the catch only logs and no
            // AddFoldersToAssemblyProbe value is written.
            addFoldersToAssemblyProbe = "0";
            try
            {
                addFoldersToAssemblyProbe = session.CustomActionData["SETREG_ADDFOLDERSTOASSEMBLYPROBE"];
            }
            catch
            {
                session.Log("No addFoldersToAssemblyProbe");
            }

            try
            {
                // The 64-bit view is written first; if it throws, the 32-bit view is not written
                // and the action fails with a message to the user.
                if (Environment.Is64BitOperatingSystem)
                {
                    CreatePluginRegistries(session, pluginNames, installDir, pluginPaths, addFoldersToAssemblyProbe, RegistryView.Registry64);
                    CreatePluginRegistries(session, pluginNames, installDir, pluginPaths, addFoldersToAssemblyProbe, RegistryView.Registry32);
                }
                else
                {
                    CreatePluginRegistries(session, pluginNames, installDir, pluginPaths, addFoldersToAssemblyProbe, RegistryView.Registry32);
                }
            }
            catch (Exception ex)
            {
                session.Log("CreatePluginRegistryEntriesDeferred: Exception");
                string errMsg = string.Format("An exception has occurred. For details, please check the installation log. {0}", ex.Message);
                MessageBox(session, errMsg, InstallMessage.User);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Sets Enabled to "False" for each plugin named in the '+'-separated PLUGIN_NAME_DISABLED
        /// list, in both registry views on a 64-bit OS.
        /// </summary>
        [CustomAction]
        public static ActionResult SetPluginRegistryEntriesDisabledDeferred(Session session)
        {
            session.Log("SetPluginRegistryEntriesDisabledDeferred: Start");
            string pluginNamesDisabled = string.Empty;

            try
            {
                pluginNamesDisabled = session.CustomActionData["PLUGIN_NAME_DISABLED"];
            }
            catch (Exception ex)
            {
                session.Log("SetPluginRegistryEntriesDisabledDeferred: " + ex.Message);
                MessageBox(session, ex.Message, InstallMessage.User);
                return ActionResult.Failure;
            }

            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    SetPluginRegistryEntriesDisabled(session, pluginNamesDisabled, RegistryView.Registry64);
                    SetPluginRegistryEntriesDisabled(session, pluginNamesDisabled, RegistryView.Registry32);
                }
                else
                {
                    SetPluginRegistryEntriesDisabled(session, pluginNamesDisabled, RegistryView.Registry32);
                }
            }
            catch (Exception ex)
            {
                session.Log("SetPluginRegistryEntriesDisabledDeferred: Exception");
                string errMsg = string.Format("An exception has occurred. For details, please check the installation log. {0}", ex.Message);
                MessageBox(session, errMsg, InstallMessage.User);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Removes module values and, once empty, the plugin keys and their parent keys;
        /// CLIENTSERVER ("Client", "Server" or "Both") chooses which module value goes.
        /// </summary>
        [CustomAction]
        public static ActionResult DeletePluginRegistryEntriesDeferred(Session session)
        {
            session.Log("DEBUG->Begin DeletePluginRegistryEntries");
            // PLUGIN_NAME is required here; unlike the two optional keys below, it has no fallback
            // value.
            string pluginNames = session.CustomActionData["PLUGIN_NAME"];
            string addFoldersToAssemblyProbe = "0";
            try
            {
                addFoldersToAssemblyProbe = session.CustomActionData["SETREG_ADDFOLDERSTOASSEMBLYPROBE"];
            }
            catch
            {
                session.Log("No addFoldersToAssemblyProbe");
            }

            // Defaults to "Both", so both ClientModule and ServerModule are deleted when
            // CLIENTSERVER is absent; any value other than the three recognised ones deletes
            // neither.
            string clientServer = "Both";
            try
            {
                clientServer = session.CustomActionData["CLIENTSERVER"];
            }
            catch
            {
                session.Log("No clientServer");
            }

            if (Environment.Is64BitOperatingSystem)
            {
                DeletePluginRegistries(session, pluginNames, addFoldersToAssemblyProbe, RegistryView.Registry64, clientServer);
                DeletePluginRegistries(session, pluginNames, addFoldersToAssemblyProbe, RegistryView.Registry32, clientServer);
            }
            else
            {
                DeletePluginRegistries(session, pluginNames, addFoldersToAssemblyProbe, RegistryView.Registry32, clientServer);
            }
            // Returns Success once both views are processed, because failures inside
            // DeletePluginRegistries are only logged.
            return ActionResult.Success;
        }

        /// <summary>
        /// Writes each plugin's subkey in one registry view, pairing the i-th name with the i-th
        /// path entry, so the path list needs at least as many entries as the name list.
        /// </summary>
        private static void CreatePluginRegistries(Session session, string pluginNames, string installDir, string pluginPaths, string addFoldersToAssemblyProbe, RegistryView registryView)
        {
            RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            if (regKey != null)
            {
                // Split the plugin names into an array.
                var arrPluginNames = pluginNames.Split('+');

                bool useFolders = false;
                if (!string.IsNullOrEmpty(addFoldersToAssemblyProbe) && addFoldersToAssemblyProbe == "1")
                {
                    useFolders = true;
                }

                // Each path entry is either "client.dll|server.dll" or a single DLL used for both
                // roles.
                var arrPluginPaths = pluginPaths.Split('+');
                int i = 0;
                foreach (string name in arrPluginNames)
                {
                    var regFolder = regKey.CreateSubKey(regPlugins + "\\" + name);
                    if (regFolder != null)
                    {
                        
                        string clientDLL;
                        string serverDLL;
                        // With names "A+B" and paths "a.dll|as.dll+b.dll", A gets ClientModule
                        // a.dll and ServerModule as.dll, and B gets b.dll for both, each joined to
                        // installDir.
                        if (arrPluginPaths[i].Contains('|'))
                        {
                            var paths = arrPluginPaths[i].Split('|');
                            clientDLL = paths[0];
                            serverDLL = paths[1];
                        }
                        else
                        {
                            clientDLL = serverDLL = arrPluginPaths[i];
                        }
                        
                        session.Log("DEBUG->plugin name is " + name);
                        session.Log("DEBUG->client dll is " + clientDLL);
                        session.Log("DEBUG->server dll is " + serverDLL);
                        regFolder.SetValue("Enabled", "True");
                        // An empty half is skipped, so "|srv.dll" writes only ServerModule and
                        // leaves any existing ClientModule value as it is.
                        if (!string.IsNullOrWhiteSpace(clientDLL))
                        {
                            regFolder.SetValue("ClientModule", Path.Combine(installDir, clientDLL));
                        }

                        if (!string.IsNullOrWhiteSpace(serverDLL))
                        {
                            regFolder.SetValue("ServerModule", Path.Combine(installDir, serverDLL));
                        }

                        // Written as a DWORD 1 only when the flag is "1"; otherwise an existing
                        // value is left untouched.
                        if(useFolders)
                        {
                            regFolder.SetValue("AddFoldersToAssemblyProbe", 1, RegistryValueKind.DWord);
                            session.Log("DEBUG->set registry setting AddFoldersToAssemblyProbe to 1");
                        }
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Creates the plugin subkey if it is missing, so disabling a plugin that was never
        /// registered still leaves a key holding only Enabled = "False".
        /// </summary>
        private static void SetPluginRegistryEntriesDisabled(Session session, string pluginNames, RegistryView registryView)
        {
            RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            if (regKey != null)
            {
                // Split the plugin names into an array.
                var arrPluginNames = pluginNames.Split('+');

                foreach (string name in arrPluginNames)
                {
                    // This literal path is the same as regPlugins.
                    var regFolder = regKey.CreateSubKey(@"SOFTWARE\Lantedor\Security Center\Plugins\" + name);
                    if (regFolder != null)
                    {
                        regFolder.SetValue("Enabled", "False");
                        session.Log(string.Format("DEBUG->set Enabled to false for {0}", name));
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected module values for each named plugin in one view, then removes the
        /// plugin key and its parents once they hold nothing else; each failed delete is logged and
        /// does not stop the loop.
        /// </summary>
        private static void DeletePluginRegistries(Session session, string pluginNames, string addFoldersToAssemblyProbe, RegistryView registryView, string clientServer)
        {
            RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            if (regKey != null)
            {
                bool useFolders = false;
                if (!string.IsNullOrEmpty(addFoldersToAssemblyProbe) && addFoldersToAssemblyProbe == "1")
                {
                    useFolders = true;
                }

                var arrPluginNames = pluginNames.Split('+');
                foreach (string name in arrPluginNames)
                {
                    var regFolder = regKey.OpenSubKey(regPlugins + "\\" + name, true);
                    if (regFolder != null)
                    {
                        session.Log("DEBUG->Deleting plugin registry entries...");

                        try
                        {
                            // For a key holding Enabled, ClientModule and ServerModule, "Client"
                            // removes only ClientModule, so two values remain and the key is kept
                            // for the server part.
                            if(clientServer == "Client" || clientServer == "Both")
                            {
                                regFolder.DeleteValue("ClientModule");
                            }
                        }
                        catch (Exception ex)
                        {
                            session.Log("DEBUG->Unable to delete plugin registry key value ClientModule... " + ex.Message);
                        }

                        try
                        {
                            if (clientServer == "Server" || clientServer == "Both")
                            {
                                regFolder.DeleteValue("ServerModule");
                            }
                        }
                        catch (Exception ex)
                        {
                            session.Log("DEBUG->Unable to delete plugin registry key value ServerModule... " + ex.Message);
                        }

                        if (useFolders)
                        {
                            try
                            {
                                regFolder.DeleteValue("AddFoldersToAssemblyProbe");
                            }
                            catch (Exception ex)
                            {
                                session.Log("DEBUG->Unable to delete plugin registry key value AddFoldersToAssemblyProbe... " + ex.Message);
                            }
                        }

                        // A single remaining value is taken to be Enabled; if Enabled is not
                        // present, DeleteValue throws and the exception is only logged.
                        if (regFolder.ValueCount == 1)
                        {
                            try
                            {
                                regFolder.DeleteValue("Enabled");
                            }
                            catch (Exception ex)
                            {
                                session.Log("DEBUG->Unable to delete plugin registry key value Enabled... " + ex.Message);
                            }
                        }

                        // DeleteSubKey is only reached when the key has no values left, so a
                        // plugin that still has other values keeps its key.
                        if (regFolder.ValueCount == 0)
                        {
                            regKey.DeleteSubKey(regPlugins + "\\" + name);
                            session.Log("Deleted " + regPlugins + "\\" + name);
                        }
                    }

                }

                // Delete the registry keys we may have created, but only if they are now empty.
                // Try to remove the empty sub plugins key now.
                try
                {
                    // Parents are removed bottom-up and only when they have no subkeys left; if
                    // one of them is missing, OpenSubKey yields null, and the resulting exception
                    // is caught and logged.
                    if (regKey.OpenSubKey(regPlugins, true).SubKeyCount == 0)
                    {
                        regKey.DeleteSubKey(regPlugins, false);
                        session.Log("Deleted " + regPlugins);

                        if (regKey.OpenSubKey(regSC, true).SubKeyCount == 0)
                        {
                            regKey.DeleteSubKey(regSC, false);
                            session.Log("Deleted " + regSC);

                            if (regKey.OpenSubKey(regRoot, true).SubKeyCount == 0)
                            {
                                regKey.DeleteSubKey(regRoot, false);
                                session.Log("Deleted " + regRoot);
                        }
                    }
                }
                }
                catch (Exception ex)
                {
                    session.Log("DEBUG->Unable to delete plugin registry keys..." + ex.Message);
                }

            }
        }

        /// <summary>
        /// Wraps msg in a field-less Record as its format string and sends it to the installer with
        /// the given message type.
        /// </summary>
        internal static void MessageBox(Session session, string msg, InstallMessage type)
        {
            Record record = new Record();
            record.FormatString = msg;
            session.Message(type, record);
        }
    }
}
