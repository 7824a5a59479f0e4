/*
 * Installer custom actions that validate the server administrator password, probe SQL Server and
 * Azure SQL, revoke xp_dirtree permission, check whether TLS 1.0 is disabled, read two display
 * flags from a local REST service, and detect or clean up an older control panel product. Dispatch
 * entry points turn their argument into an ISuiteExtension with GetExtensionFromDispatch and hand
 * it to static helpers, while Session entry points pass the session itself; both are read and
 * written through GetProperty, SetProperty and LogInfo. Most outcomes are reported through
 * properties such as _IsSqlValidationPassed, PWD_SH or DISPLAYCHECKFORUPDATES, and the action then
 * returns Success.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System.Net.Http.Headers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

/// <summary>
/// CustomActions namespace
/// </summary>
namespace SetupHelperCommon
{
	/// <summary>
	/// CustomActions class.
	/// </summary>
	public partial class CustomActions
	{
		/// <summary>
		/// ValidateServerPasswordEx: Checks whether or not the password is valid.
		/// </summary>
		/// <param name="pObject">Retrieved Dispatch or MSI</param>
		/// <param name="isSilentOrPassive">Specifies if the current install in silent or passive</param>
		/// <returns>ActionResult</returns>
		public static ActionResult ValidateServerPasswordEx(object pObject, bool isSilentOrPassive)
		{
			LogInfo(pObject, "DEBUG-> ValidateServerPasswordEx called");
			try
			{
				// Clears the three result flags first so values from an earlier run cannot
				// survive: PWD_SH marks a length problem, SERVERADMIN_PASSWORD_INVALID a content
				// or match problem, and PWDNOMATCH a mismatch with the confirmation field.
				SetProperty(pObject, "PWD_SH", "0");
				SetProperty(pObject, "SERVERADMIN_PASSWORD_INVALID", "");
				SetProperty(pObject, "PWDNOMATCH", "");

				// Get the values from dispatch
				string serverAdminPassword = GetProperty(pObject, "SERVERADMIN_PASSWORD");

				if (!string.IsNullOrEmpty(serverAdminPassword))
				{
					int serverPasswordLength = serverAdminPassword.Length;
					// Accepted lengths are 8 through 199 characters; 7 or 200 characters set
					// PWD_SH. In silent or passive mode this returns Failure, otherwise it returns
					// Success and leaves the flag for the caller to read.
					if (serverPasswordLength < 8 || serverPasswordLength >= 200)
					{
						SetProperty(pObject, "PWD_SH", "1");
						LogInfo(pObject, "SERVERADMIN_PASSWORD: Password is not long enough or longer than 200 characters.");
						return isSilentOrPassive ? ActionResult.Failure : ActionResult.Success;
					}
				}
				else
				{
					SetProperty(pObject, "PWD_SH", "1");
					LogInfo(pObject, "SERVERADMIN_PASSWORD: Password is empty.");
					// A null or empty password is handled like a length failure and sets PWD_SH,
					// with the same Failure-or-Success choice.
					return isSilentOrPassive ? ActionResult.Failure : ActionResult.Success;
				}

				int upperCaseCounter = 0;
				int lowerCaseCounter = 0;
				int digitCounter = 0;
				int specialCharCounter = 0;
				bool hasSpace = false;
				bool hasDoubleQuote = false;

				// Each character counts in exactly one of four buckets, tested as upper, lower,
				// digit, then other; whitespace and the double quote land in the other bucket, so
				// they are also flagged on their own. Example: Abcdef1! gives 1 upper, 5 lower, 1
				// digit, 1 special and passes.
				foreach (char c in serverAdminPassword)
				{
					if (char.IsUpper(c))
						upperCaseCounter++;
					else if (char.IsLower(c))
						lowerCaseCounter++;
					else if (char.IsDigit(c))
						digitCounter++;
					else
						specialCharCounter++;

					if (char.IsWhiteSpace(c))
						hasSpace = true;
					if (c.Equals('"'))
						hasDoubleQuote = true;
				}

				// Every class must appear at least once, and a space or double quote rejects the
				// password even when all four counts are met; for example, Abcdef1 with a trailing
				// space has a special character but still fails.
				if (upperCaseCounter < 1 || lowerCaseCounter < 1 || digitCounter < 1 || specialCharCounter < 1 || hasSpace || hasDoubleQuote)
				{
					SetProperty(pObject, "SERVERADMIN_PASSWORD_INVALID", "1");
					LogInfo(pObject, "SERVERADMIN_PASSWORD: Password does not meet requirements. The password requires 1 or more upper case letters, 1 or more lower case letters, 1 or more numerical characters, 1 or more special characters and cannot contain a space character or a double quote.");
					return isSilentOrPassive ? ActionResult.Failure : ActionResult.Success;
				}

				// The confirmation is compared only in interactive mode, ordinally and
				// case-sensitively; in silent or passive mode a password that reached this point
				// is accepted without it.
				if (!isSilentOrPassive)
				{
					string serverAdminConfirmPassword = GetProperty(pObject, "CONFIRM_PASSWORD");
					if (string.CompareOrdinal(serverAdminPassword, serverAdminConfirmPassword) != 0)
					{
						// A mismatch sets both flags and falls through to the final return, so it
						// still yields Success; the caller learns of it only through the
						// properties.
						SetProperty(pObject, "SERVERADMIN_PASSWORD_INVALID", "1");
						SetProperty(pObject, "PWDNOMATCH", "1");
						LogInfo(pObject, "SERVERADMIN_PASSWORD: Passwords do not match.");
					}
					else
					{
						return ActionResult.Success;
					}
				}
				else
				{
					return ActionResult.Success;
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged and reported as Success, keeping whatever flags were set
				// before it occurred.
				LogInfo(pObject, "DEBUG->" + ex.Message);
				return ActionResult.Success;
			}
			// Reached only after an interactive confirmation mismatch.
			return ActionResult.Success;
		}

		/// <summary>
		/// ValidateServerPasswordSuite: Checks whether or not the password is valid (dispatch version)
		/// </summary>
		/// <param name="pDispatch">Session dispatch</param>
		/// <returns>status</returns>
		public uint ValidateServerPasswordSuite(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			// Passes false for isSilentOrPassive, so from this entry point the confirmation check
			// always runs and every failure comes back as Success with flags set.
			return (uint)ValidateServerPasswordEx(extension, false);
		}

		/// <summary>
		/// ValidatePasswordsMatch: Checks whether or not the password match.
		/// </summary>
		/// <param name="pDispatch">The current Install Session</param>
		/// <returns>ActionResult</returns>
		public uint ValidatePasswordsMatch(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			LogInfo(extension, "DEBUG-> ValidatePasswordsMatch called");

			try
			{
				// Checks only the match, without the length and character rules; the method
				// returns 0 whether the passwords match, differ or an exception occurs.
				SetProperty(extension, "PWDNOMATCH", "");
				SetProperty(extension, "SERVERADMIN_PASSWORD_INVALID", "");

				// Get the values from dispatch
				string serverAdminPassword = GetProperty(extension, "SERVERADMIN_PASSWORD");
				string serverAdminConfirmPassword = GetProperty(extension, "CONFIRM_PASSWORD");

				if (string.CompareOrdinal(serverAdminPassword, serverAdminConfirmPassword) != 0)
				{
					SetProperty(extension, "SERVERADMIN_PASSWORD_INVALID", "1");
					SetProperty(extension, "PWDNOMATCH", "1");
					LogInfo(extension, "SERVERADMIN_PASSWORD: Passwords do not match.");
				}
			}
			catch (Exception ex)
			{
				LogInfo(extension, "DEBUG->" + ex.Message);
			}

			return 0;
		}

		/// <summary>
		/// ValidateSilentInstallParameters: Validates the parameters of a silent install (dispatch version)
		/// </summary>
		/// <param name="pDispatch">Session dispatch</param>
		/// <returns>status</returns>
		public uint ValidateSilentInstallParameters(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			// The ActionResult from ValidateSilentInstallParamEx is cast straight to the uint
			// status.
			return (uint)ValidateSilentInstallParamEx(extension);
		}

		/// <summary>
		/// IsValidIPv6Address: Check if the address is an IPv6 Address
		/// </summary>
		public bool IsValidIPv6Address(string address)
		{
			bool valid = false;
			IPAddress realized;
			if (IPAddress.TryParse(address, out realized))
			{
				if (realized.AddressFamily == AddressFamily.InterNetworkV6)
				{
					valid = true;
				}
			}

			return valid;
		}

		/// <summary>
		/// SqlVersion (Windows Authentication)
		/// </summary>
		/// <param name="pObject">Retrieved Dispatch or MSI</param>
		/// <param name="serverName">SQL Server Name</param>
		/// <param name="minorVersion">SQL Minor version</param>
		/// <returns>Major SQL version</returns>
		internal static int SQLVersion(object pObject, string serverName, out int minorVersion)
		{
			// -1 in both outputs means the version could not be read; callers test the major value
			// against -1.
			int majorVersion = -1;
			minorVersion = -1;

			try
			{
				// Windows authentication against the master database of the given server; only the
				// server name is logged.
				SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
				connectionString.DataSource = serverName;
				connectionString.InitialCatalog = "master";
				connectionString.IntegratedSecurity = true;
				LogInfo(pObject, string.Format("SqlVersion: The connection string is: Data source is: {0}", serverName));

				string fullVersion = "-1";

				using (SqlConnection conn = new SqlConnection(connectionString.ConnectionString))
				using (SqlCommand cmd = conn.CreateCommand())
				{
					conn.Open();
					cmd.CommandText = "select CAST(SERVERPROPERTY('productversion') AS varchar(30))";
					// SERVERPROPERTY('productversion') yields a dotted string such as 12.0.2000.8;
					// reading it with 'as string' turns a null or non-string result into null.
					fullVersion = cmd.ExecuteScalar() as string;
				}

				// Return the full version in a property named "FullSqlVersion"
				SetProperty(pObject, "FullSqlVersion", fullVersion);

				// FullSqlVersion is written before this check, so it receives the raw result even
				// when that is null. Splitting 12.0.2000.8 on dots gives major 12 and minor 0.
				if (fullVersion != null)
				{
					string[] versions = fullVersion.Split('.');
					majorVersion = Convert.ToInt32(versions[0]);
					minorVersion = Convert.ToInt32(versions[1]);
					LogInfo(pObject, string.Format("SqlVersion: The SQL version is {0}", fullVersion));
				}
			}
			catch (SqlException ex)
			{
				// Each SqlError is logged on its own line; a failed connect or query leaves both
				// versions at -1. A conversion error goes to the general handler, possibly after
				// majorVersion was already assigned.
				foreach (SqlError err in ex.Errors)
				{
					LogInfo(pObject, string.Format("SQLVersion: A SQL exception has occurred. Details: {0}", err.Message));
				}
			}
			catch (Exception ex)
			{
				LogInfo(pObject, string.Format("SQLVersion: An exception has occurred. Details: {0}", ex.Message));
			}

			return majorVersion;
		}

		/// <summary>
		/// SqlVersion (SQL authentication)
		/// </summary>
		/// <param name="pObject">Retrieved Dispatch or MSI</param>
		/// <param name="serverName">SQL Server Name</param>
		/// <param name="sqlUserName">SQL user name</param>
		/// <param name="sqlPassword">SQL password name</param>
		/// <param name="minorVersion">SQL Minor version</param>
		/// <returns>Major SQL version</returns>
		internal static int SqlVersionMixed(object pObject, string serverName, string sqlUserName, string sqlPassword, out int minorVersion)
		{
			// Same flow as SQLVersion, but with SQL Server authentication using the given user
			// name and password.
			int majorVersion = -1;
			minorVersion = -1;

			try
			{
				SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
				connectionString.UserID = sqlUserName;
				connectionString.Password = sqlPassword;
				connectionString.InitialCatalog = "master";
				connectionString.DataSource = serverName;
				connectionString.IntegratedSecurity = false;
				// The password is masked in the log; only user and server names are written.
				LogInfo(pObject, string.Format("SqlVersionMixed: The connection string is: User name: {0}, Password is: xxxxxxxx, Data source is: {1}", sqlUserName, serverName));

				string fullVersion;

				using (SqlConnection conn = new SqlConnection(connectionString.ConnectionString))
				using (SqlCommand cmd = conn.CreateCommand())
				{
					conn.Open();
					cmd.CommandText = "select CAST(SERVERPROPERTY('productversion') AS varchar(30))";
					fullVersion = cmd.ExecuteScalar() as string;
				}

				// Return the full version in a property named "FullSqlVersion"
				SetProperty(pObject, "FullSqlVersion", fullVersion);

				if (fullVersion != null)
				{
					string[] versions = fullVersion.Split('.');
					majorVersion = Convert.ToInt32(versions[0]);
					minorVersion = Convert.ToInt32(versions[1]);
					LogInfo(pObject, string.Format("SqlVersionMixed: The SQL version is {0}", fullVersion));
				}
			}
			catch (SqlException ex)
			{
				foreach (SqlError err in ex.Errors)
				{
					LogInfo(pObject, string.Format("SqlVersionMixed: A SQL exception has occurred. Details: {0}", err.Message));
				}
			}
			catch (Exception ex)
			{
				LogInfo(pObject, string.Format("SqlVersionMixed: An exception has occurred. Details: {0}", ex.Message));
			}

			return majorVersion;
		}

		/// <summary>
		/// Test the SQL Azure connection.
		/// </summary>
		/// <param name="pObject">Retrieves the dispatch or the MSI object</param>
		/// <returns>returns true if sucess. returns false if not.</returns>
		private static bool TestSQLAzureConnection(object pObject)
		{
			// Makes up to four attempts. Before attempts 2, 3 and 4 it sleeps 10, 15 and 22
			// seconds (Convert.ToInt32 rounds 22.5 to even), 47 seconds of waiting in all besides
			// each attempt's 30-second connect timeout.
			bool connectSuccessful = false;
			int delay = 10; // seconds
			const int CONNECTION_RETRIES = 4;
			string serverName = GetProperty(pObject, "DATABASE_URL");
			string user = GetProperty(pObject, "DATABASE_USER");
			string password = GetProperty(pObject, "DATABASE_PASSWORD");

			for (int tryNumber = 1; tryNumber <= CONNECTION_RETRIES; tryNumber++)
			{
				try
				{
					if (tryNumber > 1)
					{
						// Retry progress goes to the console, not to LogInfo.
						Console.Write(string.Format("Retrying {0} of {1} ...", tryNumber, CONNECTION_RETRIES));
						System.Threading.Thread.Sleep(1000 * delay);

						// Start at 10sec and increase by 50% on each loop.
						delay = Convert.ToInt32(delay * 1.5);
					}

					// A successful connect and version query sets the result and, with no
					// exception, reaches the break that ends the loop.
					using (SqlConnection conn = new SqlConnection(GetAzureSqlConnectionString(serverName, user, password)))
					using (SqlCommand cmd = conn.CreateCommand())
					{
						conn.Open();
						cmd.CommandText = "select CAST(SERVERPROPERTY('productversion') AS varchar(30))";
						string fullVersion = cmd.ExecuteScalar() as string;

						// Return the full version in a property named "FullSqlVersion"
						SetProperty(pObject, "FullSqlVersion", fullVersion);

						connectSuccessful = true;
					}
				}
				// Errors are documented here http://msdn.microsoft.com/en-us/library/bb726612.aspx
				catch (SqlException e)
				{
					// listTransientErrorNumbers is the class's set of SQL error numbers worth
					// retrying; any other SqlException is logged and falls through to the break,
					// ending with false after that one attempt.
					if (listTransientErrorNumbers.Contains(e.Number))
					{
						LogInfo(pObject, string.Format("TestSQLAzureConnection: Transient error has occurred. Error Number {0}: {1}", e.Number, e.Message));
						continue; // Go to next iteration
					}
					else
					{
						LogInfo(pObject, string.Format("TestSQLAzureConnection: An exception has occurred. Error Number {0}: {1}", e.Number, e.Message));
					}
				}
				catch (Exception ex)
				{
					// Non-SQL exceptions are retried as well, so only a non-transient SqlException
					// stops the retries early.
					LogInfo(pObject, string.Format("TestSQLAzureConnection: An exception has occurred. Details: {0}", ex.Message));
					continue; // Go to next iteration
				}

				break; // We only end the loop here, if everything went well
			}

			return connectSuccessful;
		}

		/// <summary>
		/// GetAzureSqlConnectionString
		/// </summary>
		/// <param name="serverName">Server name</param>
		/// <param name="user">user name</param>
		/// <param name="password">password</param>
		/// <returns>The connection string object</returns>
		private static string GetAzureSqlConnectionString(string serverName, string user, string password)
		{
			// SQL-authenticated connection to master with Encrypt on and a 30-second connect
			// timeout.
			return new SqlConnectionStringBuilder
			{
				DataSource = serverName,
				InitialCatalog = "master",
				UserID = user,
				Password = password,
				IntegratedSecurity = false,
				Encrypt = true,
				ConnectTimeout = 30
			}.ToString();
		}

		/// <summary>
		/// DetectSQLEXPRESSCInstance
		/// </summary>
		/// <param name="pDispatch">Current Install Session.</param>
		/// <returns>The action result</returns>
		public uint DetectSQLEXPRESSCInstance(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			string sqlServer = GetProperty(extension, "IS_SQLSERVER_SERVER");

			// TrimEnd removes every trailing backslash, not just one, and the trimmed name is
			// stored back in IS_SQLSERVER_SERVER so later actions read the same value.
			if (sqlServer.EndsWith("\\"))
			{
				sqlServer = sqlServer.TrimEnd('\\');
				SetProperty(extension, "IS_SQLSERVER_SERVER", sqlServer);
			}

			int minorVersion;
			// Any readable version selects ExistingServer; when the server cannot be reached,
			// SQLSERVER_GROUP is left as it was.
			int majorVersion = SQLVersion(extension, sqlServer, out minorVersion);
			if (majorVersion != -1)
			{
				SetProperty(extension, "SQLSERVER_GROUP", "ExistingServer");
			}

			return (uint)ActionResult.Success;
		}

		/// <summary>
		/// ValidateNewSqlInstallation
		/// </summary>
		/// <param name="pDispatch">Current Install Session.</param>
		/// <returns>The action result</returns>
		public uint ValidateNewSqlInstallation(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			try
			{
				string strInstanceName = GetProperty(extension, "SQL_INSTANCE_NAME");
				// Targets a named instance on this machine; an instance name of SQLEXPRESS gives
				// (local)\SQLEXPRESS.
				string serverName = "(local)" + "\\" + strInstanceName;
				int minorVersion;
				int majorVersion = SQLVersion(extension, serverName, out minorVersion);

				// No reachable instance counts as a pass. Version 12 and below fails and clears
				// FullSqlVersion; version 13 and up leaves _IsSqlValidationPassed unchanged,
				// because this method does not set it beforehand.
				if (majorVersion == -1)
				{
					SetProperty(extension, "_IsSqlValidationPassed", "1");
				}
				else
				{
					if (majorVersion <= 12)
					{
						SetProperty(extension, "_IsSqlValidationPassed", "0");
						SetProperty(extension, "FullSqlVersion", "");
					}
				}
			}
			catch (Exception ex)
			{
				LogInfo(extension, "An exception has occurred. Details: " + ex.Message);

				// Block the install since we cannot verify the instance version.
				SetProperty(extension, "_IsSqlValidationPassed", "0");
			}

			return (uint)ActionResult.Success;
		}

		/// <summary>
		/// ValidateUseExistingDatabase
		/// </summary>
		/// <param name="pDispatch">Current Install Session.</param>
		/// <returns>The action result</returns>
		public uint ValidateUseExistingDatabase(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			try
			{
				// Starts from a pass and only downgrades it, so every path below ends with a
				// definite value.
				SetProperty(extension, "_IsSqlValidationPassed", "1");

				string sqlServer = GetProperty(extension, "IS_SQLSERVER_SERVER");
				if (sqlServer.EndsWith("\\"))
				{
					sqlServer = sqlServer.TrimEnd('\\');
					SetProperty(extension, "IS_SQLSERVER_SERVER", sqlServer);
				}

				LogInfo(extension, "IS_SQLSERVER_SERVER is:" + sqlServer);

				int minorVersion;
				int majorVersion = SQLVersion(extension, sqlServer, out minorVersion);

				// Stop installation if the database was not found or if its version is lower than 10.50
				if (majorVersion == -1 || majorVersion <= 10 && minorVersion < 50)
				{
					SetProperty(extension, "_IsSqlValidationPassed", "0");
				}
			}
			catch (Exception ex)
			{
				LogInfo(extension, "An exception has occurred. Details: " + ex.Message);
				SetProperty(extension, "_IsSqlValidationPassed", "0");
			}

			return (uint)ActionResult.Success;
		}

		/// <summary>
		/// ValidateUseAzureSQLDatabase
		/// </summary>
		/// <param name="pDispatch">Current Install Session.</param>
		/// <returns>The action result</returns>
		public uint ValidateUseAzureSQLDatabase(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			try
			{
				// Same pass-then-downgrade pattern; the retries inside TestSQLAzureConnection can
				// hold this action for the sleeps plus each attempt's connect timeout.
				SetProperty(extension, "_IsSqlValidationPassed", "1");
				if (!TestSQLAzureConnection(extension))
				{
					SetProperty(extension, "_IsSqlValidationPassed", "0");
				}
			}
			catch (Exception ex)
			{
				LogInfo(extension, "An exception has occurred. Details: " + ex.Message);
				SetProperty(extension, "_IsSqlValidationPassed", "0");
			}

			return (uint)ActionResult.Success;
		}

		/// <summary>
		/// RevokeXp_dirTree
		/// </summary>
		/// <param name="pDispatch">Current Install Session.</param>
		/// <returns>The action result</returns>
		public uint RevokeXp_dirTree(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			try
			{
				// Connects with Windows authentication to the local named instance and removes the
				// public role's EXECUTE permission on xp_dirtree.
				string strInstanceName = GetProperty(extension, "SQL_INSTANCE_NAME");
				string serverName = "(local)" + "\\" + strInstanceName;

				SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
				connectionString.DataSource = serverName;
				connectionString.InitialCatalog = "master";
				connectionString.IntegratedSecurity = true;

				using (SqlConnection conn = new SqlConnection(connectionString.ConnectionString))
				using (SqlCommand cmd = conn.CreateCommand())
				{
					conn.Open();
					cmd.CommandText = "REVOKE EXECUTE ON xp_dirtree to Public";
					cmd.ExecuteNonQuery();
				}

				LogInfo(extension, string.Format("RevokeXp_dirTree: Successfully disabled xp_dirtree stored procedure on: {0}", serverName));
			}
			catch (Exception ex)
			{
				// Failures are only logged; the action returns Success whether or not the
				// permission changed.
				LogInfo(extension, string.Format("RevokeXp_dirTree: An exception has occurred. Details: {0}", ex.Message));
			}

			return (uint)ActionResult.Success;
		}

		/// <summary>
		/// RevokeXp_dirTreeMixed
		/// </summary>
		/// <param name="pDispatch">Current Install Session.</param>
		/// <returns>The action result</returns>
		public uint RevokeXp_dirTreeMixed(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			try
			{
				// Same statement as RevokeXp_dirTree, authenticated with SQLSERVER_USERNAME and
				// SQLSERVER_PASSWORD instead of Windows authentication.
				string strInstanceName = GetProperty(extension, "SQL_INSTANCE_NAME");
				string serverName = "(local)" + "\\" + strInstanceName;
				string sqlUserName = GetProperty(extension, "SQLSERVER_USERNAME");
				string sqlPassword = GetProperty(extension, "SQLSERVER_PASSWORD");

				SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
				connectionString.UserID = sqlUserName;
				connectionString.Password = sqlPassword;
				connectionString.InitialCatalog = "master";
				connectionString.DataSource = serverName;
				connectionString.IntegratedSecurity = false;

				using (SqlConnection conn = new SqlConnection(connectionString.ConnectionString))
				using (SqlCommand cmd = conn.CreateCommand())
				{
					conn.Open();
					cmd.CommandText = "REVOKE EXECUTE ON xp_dirtree to Public";
					cmd.ExecuteNonQuery();
				}

				LogInfo(extension, string.Format("RevokeXp_dirTreeMixed: Successfully disabled xp_dirtree stored procedure on: {0}", serverName));
			}
			catch (Exception ex)
			{
				LogInfo(extension, string.Format("RevokeXp_dirTreeMixed: An exception has occurred. Details: {0}", ex.Message));
			}

			return (uint)ActionResult.Success;
		}

		/// <summary>
		/// Reads the SCHANNEL TLS 1.0 Client and Server keys to set TLS10Disabled, and when TLS 1.0
		/// is disabled checks the hotfix matching Windows 6.1, 6.2 or 6.3; it returns
		/// ErrorInstallFailure only for a silent or passive install where that hotfix is missing.
		/// </summary>
		public uint IsTLS10Disabled(object pDispatch)
		{
			// These defaults stand for an absent key or value: enabled and not disabled by
			// default, which counts as TLS 1.0 still available.
			int tls10ClientEnabled = 1;
			int tls10ServerEnabled = 1;
			int tls10ClientDisabledByDefault = 0;
			int tls10ServerDisabledByDefault = 0;
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);

			// Property defaults are written first so they hold on the early return; the KB
			// properties stay Yes unless the matching OS lacks its hotfix.
			SetProperty(extension, "TLS10Disabled", "No");
			SetProperty(extension, "KB3106991", "Yes");
			SetProperty(extension, "KB3106992", "Yes");
			SetProperty(extension, "KB3106993", "Yes");

			bool TLS10Disabled = false;
			bool bThrowErrorForWin7 = true;
			bool bThrowErrorForWin2012 = true;
			bool bThrowErrorForWin2012R2 = true;

			try
			{
				RegistryKey tls10client = Registry.LocalMachine.OpenSubKey(
					"SYSTEM\\CurrentControlSet\\Control\\SecurityProviders\\SCHANNEL\\Protocols\\TLS 1.0\\Client",
					RegistryKeyPermissionCheck.ReadSubTree);
				if (tls10client != null)
				{
					// The (int) cast needs a DWORD value; anything else throws, the catch logs it,
					// and values not yet read keep their defaults.
					tls10ClientEnabled = (int)tls10client.GetValue("Enabled", 1);
					LogInfo(extension, "tls10ClientEnabled: " + tls10ClientEnabled);

					tls10ClientDisabledByDefault = (int)tls10client.GetValue("DisabledByDefault", 0);
					LogInfo(extension, "tls10ClientDisabledByDefault: " + tls10ClientDisabledByDefault);

					tls10client.Close();
				}

				RegistryKey tls10server = Registry.LocalMachine.OpenSubKey(
					"SYSTEM\\CurrentControlSet\\Control\\SecurityProviders\\SCHANNEL\\Protocols\\TLS 1.0\\Server",
					RegistryKeyPermissionCheck.ReadSubTree);
				if (tls10server != null)
				{
					tls10ServerEnabled = (int)tls10server.GetValue("Enabled", 1);
					LogInfo(extension, "tls10ServerEnabled: " + tls10ServerEnabled);

					tls10ServerDisabledByDefault = (int)tls10server.GetValue("DisabledByDefault", 0);
					LogInfo(extension, "tls10ServerDisabledByDefault: " + tls10ServerDisabledByDefault);

					tls10server.Close();
				}
			}
			catch (Exception ex)
			{
				LogInfo(extension, ex.Message);
			}
			finally
			{
				// Runs after the catch too, using whatever was read. All four conditions are
				// required: Enabled 0 and DisabledByDefault 1 under both Client and Server; a
				// fully disabled Client with no Server key still gives false.
				if (tls10ClientEnabled == 0 && tls10ServerEnabled == 0 && tls10ClientDisabledByDefault == 1 && tls10ServerDisabledByDefault == 1)
				{
					TLS10Disabled = true;
					SetProperty(extension, "TLS10Disabled", "Yes");
				}

				LogInfo(extension, "TLS10Disabled: " + TLS10Disabled.ToString());
			}

			if (TLS10Disabled == false)
			{
				// With TLS 1.0 available there is nothing more to check, and the KB properties
				// keep their Yes defaults.
				return (uint)ActionResult.Success;
			}

			PlatformID pid = Environment.OSVersion.Platform;
			int version = Environment.OSVersion.Version.Major;
			int minorVersion = Environment.OSVersion.Version.Minor;

			// Now we check the OS platform and KB Hotfixes status.
			if (pid == PlatformID.Win32NT && version == 6 && minorVersion == 3)  // Windows Server 2012 R2, Windows 8.1
			{
				// Version 6.3 maps to KB3106993, 6.2 to KB3106992 and 6.1 to KB3106991; at most
				// one of these branches matches, and a missing hotfix sets its property to No and
				// clears that OS's flag.
				if (!detectKb("KB3106993", extension))
				{
					SetProperty(extension, "KB3106993", "No");
					bThrowErrorForWin2012R2 = false;
				}
			}
			if (pid == PlatformID.Win32NT && version == 6 && minorVersion == 2)  // Windows Server 2012, Windows 8
			{
				if (!detectKb("KB3106992", extension))
				{
					SetProperty(extension, "KB3106992", "No");
					bThrowErrorForWin2012 = false;
				}
			}
			if (pid == PlatformID.Win32NT && version == 6 && minorVersion == 1)  // Windows Server 2008 R2, Windows 7
			{
				if (!detectKb("KB3106991", extension))
				{
					SetProperty(extension, "KB3106991", "No");
					bThrowErrorForWin7 = false;
				}
			}

			// we throw error/warning message here if KB hotfix not installed
			if (StringExtensions.ToBoolean(GetProperty(extension, "ISSilentInstall")) ||
				StringExtensions.ToBoolean(GetProperty(extension, "ISPassiveInstall")))
			{
				// Interactive installs never fail here and only receive the KB properties; in
				// silent or passive mode any cleared flag returns ErrorInstallFailure instead of
				// Success.
				if (bThrowErrorForWin7 == false || bThrowErrorForWin2012 == false || bThrowErrorForWin2012R2 == false)
				{
					LogInfo(extension, "TLS 1.0 is disabled. You need to install Hotfix rollup 3106993 for the .NET Framework 2.0 SP2 in Windows Server 2012 R2 and Windows 8.1 or Hotfix rollup 3106992 for the .NET Framework 2.0 SP2 on Windows Server 2012 and Windows 8 or Hotfix rollup 3106991 for the .NET Framework 2.0 SP2 in Windows Server 2008 R2 SP1 and Windows 7 SP1, depending on your OS, before installing SQL Server 2014 SP2. The installation will abort.");

					return ErrorInstallFailure;
				}
			}

			return (uint)ActionResult.Success;
		}

		/// <summary>
		/// SetDisplayCheckForGUSIntegrationSuite: Calls REST API
		/// </summary>
		/// <param name="pDispatch">MSI dispatch</param>
		/// <returns>status</returns>
		public uint SetDisplayCheckForGUSIntegrationSuite(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			return (uint)SetDisplayCheckForGUSIntegrationEx(extension);
		}

		/// <summary>
		/// SetDisplayCheckForGUSIntegrationEx: Retrieve GUS Integration flag from REST API and set property in MSI
		/// </summary>
		/// <param name="pObject">MSI dispatch</param>
		/// <returns>Action result</returns>
		private static ActionResult SetDisplayCheckForGUSIntegrationEx(object pObject)
		{
			LogInfo(pObject, "DEBUG-> SetDisplayCheckForGUSIntegrationEx called");
			// The flag starts true and stays true when the request throws or returns a non-success
			// status.
			bool displayCheckForGUSIntegration = true; //Default Value
			try
			{
				var handler = new WebRequestHandler();
				handler.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
				{
					return true;
				};
				// Sends a request to a local HTTPS service on port 4595 with a ScAuthentication
				// authorization header; .Result blocks until the response arrives.
				using (var client = new HttpClient(handler))
				{
					//Authentication Header
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ScAuthentication", "<API_KEY>");

					//Base URL
					client.BaseAddress = new Uri("https://localhost:4595/");

					//Service URL
					HttpResponseMessage response = client.GetAsync("api/v1/settings/SecurityCenterGusIntegration").Result;

					if (response.IsSuccessStatusCode)
					{
						// bool.TryParse writes false when parsing fails, so a successful response
						// whose body is not True or False (any case, surrounding whitespace
						// allowed) turns the flag off: a body of true keeps it on, yes turns it
						// off.
						bool.TryParse(response.Content.ReadAsStringAsync().Result, out displayCheckForGUSIntegration);
					}

					LogInfo(pObject, string.Format("DEBUG-> IsSuccessStatusCode={0}, displayCheckForGUSIntegration: {1}", response.IsSuccessStatusCode, displayCheckForGUSIntegration));
				}
			}
			catch (Exception ex)
			{
				LogInfo(pObject, "DEBUG-> " + ex.Message);
			}

			// DISPLAYGUSINTEGRATION ends up as the string true or false, and the action returns
			// Success either way.
			if (displayCheckForGUSIntegration)
			{
				SetProperty(pObject, "DISPLAYGUSINTEGRATION", "true");
			}
			else
			{
				SetProperty(pObject, "DISPLAYGUSINTEGRATION", "false");
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// SetDisplayCheckForUpdatesSuite: Calls REST API
		/// </summary>
		/// <param name="pDispatch">MSI dispatch</param>
		/// <returns>status</returns>
		public uint SetDisplayCheckForUpdatesSuite(object pDispatch)
		{
			ISuiteExtension extension = GetExtensionFromDispatch(pDispatch);
			return (uint)SetDisplayCheckForUpdatesEx(extension);
		}

		/// <summary>
		/// DisplayCheckForUpdatesOption: Retrieve Display Check For Update flag from REST API and set property in MSI
		/// </summary>
		/// <param name="session">MSI session</param>
		/// <returns>status</returns>
		[CustomActionAttribute]
		public static ActionResult SetDisplayCheckForUpdates(Session session)
		{
			// Session entry point: the MSI session itself serves as the property object, whereas
			// SetDisplayCheckForUpdatesSuite passes an extension built from the dispatch.
			return SetDisplayCheckForUpdatesEx(session);
		}

		/// <summary>
		/// DisplayCheckForUpdatesOption: Retrieve Display Check For Update flag from REST API and set property in MSI
		/// </summary>
		/// <param name="pObject">MSI dispatch</param>
		/// <returns>Action result</returns>
		private static ActionResult SetDisplayCheckForUpdatesEx(object pObject)
		{
			LogInfo(pObject, "DEBUG-> DisplayCheckForUpdatesOption called");
			// Same request-and-parse flow as the GUS flag, against the DisplayBackgroundCheck
			// setting: true is kept on an exception or a non-success status, and an unparsable
			// successful body sets false.
			bool displayCheckForUpdates = true; //Default Value
			try
			{
				var handler = new WebRequestHandler();
				handler.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
				{
					return true;
				};
				using (var client = new HttpClient(handler))
				{
					//Authentication Header
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ScAuthentication", "<API_KEY>");

					//Base URL
					client.BaseAddress = new Uri("https://localhost:4595/");

					//Service URL
					HttpResponseMessage response = client.GetAsync("api/v1/setting/DisplayBackgroundCheck").Result;

					if (response.IsSuccessStatusCode)
					{
						bool.TryParse(response.Content.ReadAsStringAsync().Result, out displayCheckForUpdates);
					}

					LogInfo(pObject, string.Format("DEBUG-> IsSuccessStatusCode={0}, displayCheckForUpdates: {1}", response.IsSuccessStatusCode, displayCheckForUpdates));
				}
			}
			catch (Exception ex)
			{
				LogInfo(pObject, "DEBUG-> " + ex.Message);
			}

			if (displayCheckForUpdates)
			{
				// DISPLAYCHECKFORUPDATES always receives true or false.
				SetProperty(pObject, "DISPLAYCHECKFORUPDATES", "true");
			}
			else
			{
				SetProperty(pObject, "DISPLAYCHECKFORUPDATES", "false");
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Detects if a version of SVControlPanel up to 2.4.69 is installed
		/// </summary>
		/// <param name="session">Install session</param>
		/// <returns>action result</returns>
		[CustomActionAttribute]
		public static ActionResult DetectSVControlPanelOldVersion(Session session)
		{
			Version limitRealVersion = new Version("2.4.69.0");
			Version installedVersion = new Version("0.0.0.0");
			try
			{
				// Looks up installed products that share this upgrade code.
				IEnumerable<ProductInstallation> installs = ProductInstallation.GetRelatedProducts("{C97AE093-C765-4E50-A450-3F84955C1DE7}");
				if (installs.Count() > 0)
				{
					// With several related products, SVCONTROLPANEL_VERSION and the comparison
					// reflect the last one enumerated; 2.4.60 followed by 2.5.0 leaves 2.5.0 and
					// no old-version flag.
					foreach (var product in installs)
					{
						installedVersion = product.ProductVersion;
						SetProperty(session, "SVCONTROLPANEL_VERSION", installedVersion.ToString());
					}
					if (installedVersion <= limitRealVersion)
					{
						SetProperty(session, "SVCONTROLPANEL_OLDVERSION_DETECTED", "YES");
					}
				}
				else
				{
					// When nothing is found, neither property is set.
					session.Log("DetectSVControlPanelVersion: No SVControlPanel found");
				}
			}
			catch (Exception ex)
			{
				session.Log("DEBUG->" + ex.Message);
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Deletes the SVControlPanel update plugin registry key.
		/// </summary>
		/// <param name="session">Install session</param>
		/// <returns>action result</returns>
		[CustomActionAttribute]
		public static ActionResult DisableSVControlPanelUpdatePlugin(Session session)
		{
			string svControlPanelRegKey = @"SOFTWARE\Lantedor\Security Center\Plugins\UpdateNotification";
			try
			{
				// Removes the subkey from the 32-bit registry view, where an absent subkey does
				// not throw, and then from the 64-bit view on 64-bit Windows.
				RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				if (key != null)
				{
					key.DeleteSubKey(svControlPanelRegKey, false);
					session.Log(string.Format("Deleted SVControlPanelRegKey (32bit) {0}", svControlPanelRegKey));
				}

				if (Environment.Is64BitOperatingSystem)
				{
					key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
					if (key != null)
					{
						key.DeleteSubKey(svControlPanelRegKey);
						session.Log(string.Format("Deleted SVControlPanelRegKey (64bit) {0}", svControlPanelRegKey));
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged, and the action still returns Success.
				session.Log("DEBUG->" + ex.Message);
			}

			return ActionResult.Success;
		}
	}
}
