/*
 * Runs an external program with redirected output and a 15-minute limit, and reports the outcome
 * to the Windows Installer session. CreateRule and DeleteRule pass a netsh path and command line
 * to RunProcess and write the message it returns to the session log. DisplayWarningMessage shows a
 * warning dialog through the session, and ReturnFailureAndDisplayMessage lets a custom action show
 * that warning and return Failure in one step.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Diagnostics;

namespace SetupHelperCommon
{
    internal static class Functions
    {
        /// <summary>
        /// Added to InstallMessage.Warning below, this value fills the message-box style bits of
        /// the message type, so the warning is shown with the warning icon.
        /// </summary>
        private const int MB_ICONWARNING = 0x00000030;

        /// <summary>
        /// Returns true only when the process exits within the wait with exit code 0. The message
        /// is set on every path: to a summary with the captured output, to a timeout note, or to
        /// the exception text.
        /// </summary>
        internal static bool RunProcess(string fileName, string argument, out string message)
        {
            bool result = false;
            // Prepare a ProcessStartInfo object
            ProcessStartInfo psi = new ProcessStartInfo()
            {
                CreateNoWindow = true,
                FileName = fileName,
                Arguments = argument,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            // Prepare a Process object
            Process process = new Process()
            {
                StartInfo = psi
            };
            message = string.Empty;
            try
            {
                // Run the process
                process.Start();
                // Wait for 15 mins (There are multiple packages to install so it could take sometimes.)
                process.WaitForExit(900000);

                // Check if the process ran successfully
                if (process.HasExited && (process.ExitCode == 0))
                {
                    result = true;
                    message = string.Format("Successfully ran {0} with argument {1} -  ", fileName, argument) + process.StandardOutput.ReadToEnd();
                }
                else if (process.HasExited)//If there are issues, the exitcode will reflect a value different from 0, or it could not exit in 900000ms
                {
                    message = string.Format("Running {0} with argument {1} returned {2} - ", fileName, argument, process.ExitCode) + process.StandardOutput.ReadToEnd();
                }
                else
                {
                    // The process is still running after the full wait, so it is killed and waited
                    // on again; the result stays false.
                    process.Kill();
                    process.WaitForExit(900000);
                    message = string.Format("Running {0} with argument {1} did not complete successfully in {2} seconds.", fileName, argument, 900000);
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            finally
            {
                // Close releases the process resources on every path, including after an exception
                // from Start or WaitForExit.
                process.Close();
            }
            return result;
        }

        /// <summary>
        /// Returns the result of RunProcess and logs its message whether or not the run worked;
        /// DeleteRule below does the same with its own arguments.
        /// </summary>
        public static bool CreateRule(string pathToNetsh, string netshCommand, Session session)
        {
            bool result = RunProcess(pathToNetsh, netshCommand, out string message1);
            session.Log(message1); // we want verbose.
            return result;
        }

        public static bool DeleteRule(string pathToNetsh, string netshCommand, Session session)
        {
            bool result = RunProcess(pathToNetsh, netshCommand, out string message1);
            session.Log(message1); // we want verbose.
            return result;
        }

        internal static void DisplayWarningMessage(Session session, string message)
        {
            // A one-field record whose format string "[1]" prints field 1, so the message text is
            // shown exactly as given.
            Record record = new Record(1);
            record.FormatString = "[1]";
            record.SetString(1, message);
            session.Message(InstallMessage.Warning | (InstallMessage)MB_ICONWARNING, record);
        }

        /// <summary>
        /// Lets a custom action show the message and return ActionResult.Failure in a single
        /// statement.
        /// </summary>
        public static ActionResult ReturnFailureAndDisplayMessage(Session session, string message)
        {
            DisplayWarningMessage(session, message);
            return ActionResult.Failure;
        }
    }
}
