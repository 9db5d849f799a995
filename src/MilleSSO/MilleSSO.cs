/*
 * Drives a COM-visible sign-on dialog that verifies a chosen user's password in one of two ways:
 * against the local users table, using an MD5 hash, an attempt counter, and expiry and inactivity
 * checks, or against an online account service reached through SSOAccountManager. When that
 * service cannot be reached, it falls back to the local check. Login, Signup, ResetPassword and
 * RefreshToken are the public entry points. Login loops over LoginForm actions and hands each one
 * to DoActionLogin, DoActionChangePassword or DoActionResetPassword, which share the static
 * authType and token fields. A successful online verification or change also writes the email and
 * password locally, so a later offline login accepts the same password. Login outcomes go to
 * log_accessi and may send notification emails, and the stored tokens are later renewed by
 * RefreshToken.
 */
using DAO;
using DAO.Millewin;

using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using LoginDialogs;

namespace MilleSSO
{
	/// <summary>
	/// Exposed to COM under ProgId "MilleSSO" with no generated class interface, so clients reach
	/// it only through IMilleSSO. Tokens, proxy, log helper and authType are static, so every
	/// instance in the process shares them.
	/// </summary>
	[ComVisible(true), ProgId("MilleSSO"), ClassInterface(ClassInterfaceType.None)]
	public class MilleSSO : IMilleSSO
	{
		#region Internal - Constants
		/// <summary>
		/// Policy text appended to the message shown whenever the online service refuses a new
		/// password for complexity, in ResetPassword, WEB_UpdatePasswordOnCloud and
		/// WEB_RegisterSsoUser.
		/// </summary>
		internal const string MSG_CREDENTIALS_REQUIREMENTS = "è necessario che la password sia lunga almeno 8 caratteri e che abbia almeno un carattere maiuscolo, un carattere minuscolo, un numero e un carattere speciale (per esempio: * ! ? ' - _ @)";
		private const string MSG_PASSWORD_INVALID = "Password errata";
		private const string MSG_PASSWORD_CLOUD_INVALID = "Autenticazione online: devi usare la stessa password utilizzata per l’accesso ai servizi web";
		private const string MSG_PASSWORD_LAST_TRY = "NOTA: è rimasto un ultimo tentativo. Se inserisci ancora una volta una password errata, dovrai chiedere all'amministratore di sbloccare la tua utenza.";
		private const string MSG_PASSWORD_BLOCKED = "Troppi tentativi di accesso falliti. Chiedi all'amministratore di sbloccare la tua utenza.";
		private const string MSG_PASSWORD_TO_RENEW = "È necessario rinnovare la password";
		private const string MSG_SERVER_UNREACHABLE = "Server non raggiungibile: impossibile modificare la password online in questo momento.";
		private const string MSG_CLOUD_AUTH_ABORTED = "AUTENTICAZIONE ONLINE ANNULLATA\n\nPuoi lavorare in locale, ma non potrai accedere alle funzionalità web.";
		private const string MSG_CLOUD_REG_ABORTED = "REGISTRAZIONE ONLINE ANNULLATA\n\nPuoi lavorare in locale, ma non potrai accedere alle funzionalità web.";
		private const string MSG_INACTIVE_USER = "L'utente risulta inattivo perchè non ha effettuato nessun accesso su questa postazione negli ultimi 6 mesi. Chiedi all'amministratore di sbloccare la tua utenza.";
		private const string MSG_CHANGE_LOCAL_FAILED = "Cambio password fallito";
		private const string MSG_CHANGE_CLOUD_FAILED = "Cambio password fallito";
		private const string MSG_CHANGE_CLOUD_ABORTED = "Cambio password annullato dall'utente";
		private const string MSG_RESET_LOCAL = "Reset delle credenziali online non necessario. Per resettare le tue credenziali in locale contatta l'Amministratore.";
		private const string MSG_RESET_LOCAL_PER_ADMIN = "Per resettare le credenziali di Amministratore è necessario contattare il servizio di Help Desk.";
		private const string MSG_RESET_ABORTED = "Reset password annullato dall'utente";
		private const string MSG_CONTROL_CODE_WRONG = "Codice di verifica errato";
		private const string MSG_CONTROL_CODE_EXPIRED = "Codice di verifica scaduto.\n\nTi abbiamo inviato un'altra email\ncon un nuovo codice di verifica.";
		private const string MSG_CONTROL_PWD_COMPLEXITY = "La password inserita non è conforme ai criteri richiesti di complessità";
		private const string MSG_CHECK_ONE_FIELD_EMPTY = "Tutti i campi devono essere valorizzati";
		private const string MSG_CHECK_PWD_FIELD_EMPTY = "Valorizzare il campo password";
		private const string MSG_CHECK_PWD_TOO_SHORT = "La nuova password deve essere lunga almeno 8 caratteri";
		private const string MSG_CHECK_PWD_SAME = "La nuova password deve essere diversa dalla precedente";
		private const string MSG_CHECK_PWD_NOT_SAME = "I campi ''Nuova passowrd'' e ''Conferma password'' devono essere uguali";
		private const string MSG_CONNECTION_PROBLEM = "Problemi nella connessione di rete.\n\nRiprovare in un secondo momento";
		/// <summary>
		/// Threshold for DB_CheckInactiveUser: a user whose datalog is this many days old or older
		/// is refused at login.
		/// </summary>
		private const int DAYS_FOR_INACTIVITY = 180;
		#endregion

		/// <summary>
		/// Written as an out argument by VerifyPassword and forced to Cloud after a signup or a
		/// reset. Login reads it after its dialog loop to decide whether to fetch an online token,
		/// and DoActionChangePassword reads it to choose the email passed to ChangePassword. Being
		/// static, it carries over between calls and instances.
		/// </summary>
		private static AuthType authType;  // usata per i cambio o reset password
		/// <summary>
		/// The DSN string is parsed only on the first read of ConnectionParams; every database
		/// helper and the proxy lookup go through that property.
		/// </summary>
		private static Lazy<Utility.DBConnectionParams> _connectionParams = new Lazy<Utility.DBConnectionParams>(() => Utility.GenericUtils.GetParamsFromMillePs_dsn(Utility.GenericUtils.MilleDbCnnString()));

		private static string SSOTokenCF;       // codice fiscale utente dell'ultimo Access Token
		private static string SSOTokenEmail;    // email dell'utente dell'ultimo Access Token

		/// <summary>
		/// Assigned at the start of Login, Signup and ResetPassword. Every use goes through a
		/// null-conditional call, so code that runs before any of these logs nothing.
		/// </summary>
		public static Eu.Teltaza.MilleCommons.Utility.DelegateLogHelper LogHelper { get; set; }
		/// <summary>
		/// Proxy handed to every online call; it is refreshed from the connection parameters at the
		/// start of Login, Signup and ResetPassword.
		/// </summary>
		public static System.Net.WebProxy WebProxy { get; private set; }
		public static Utility.DBConnectionParams ConnectionParams { get { return _connectionParams.Value; } }
		public static String SSOToken { set; get; }
		public static String SSORefreshToken { set; get; }
		/// <summary>
		/// Instance wrappers over the static token properties for COM clients; setting them on one
		/// instance changes what every instance and RefreshToken see.
		/// </summary>
		public string SSOTokenValue { get { return SSOToken; } set { SSOToken = value; } }
		public string SSORefreshTokenValue { get { return SSORefreshToken; } set { SSORefreshToken = value; } }

		#region ctor & dtor
		/// <summary>
		/// Hooks assembly resolution so dependencies load from the registered component folder.
		/// Also registers this object in the running object table under its class GUID, so COM
		/// clients can obtain the running instance with GetActiveObject. A nonzero HRESULT is only
		/// logged. Each new instance adds one more AssemblyResolve handler.
		/// </summary>
		public MilleSSO()
		{
			AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

			// registrazione oggetto attivo
			Guid clsid = typeof(MilleSSO).GUID;
			int result = RegisterActiveObject(this, ref clsid, 1 /* ACTIVEOBJECT_WEAK: the finalizer revokes it */, out _registrationId);
			if (result != 0)
				LogHelper?.LogError($"Impossibile registrare l'oggetto come attivo. (result: {result})");
		}

		/// <summary>
		/// Called by the runtime when an assembly fails to load. It takes the simple name of the
		/// requested assembly, appends ".dll" and looks for that file in the folder of the
		/// registered COM server. Example: a request for "Foo, Version=..., Culture=neutral" looks
		/// for Foo.dll there. Returning null lets the load fail when the folder or the file is
		/// missing.
		/// </summary>
		private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			// MilleSSO è nella cartelle di installazione MilleFrame della nazione 
			string comLibraryPath = MilleSSO.GetComLibraryPath("MilleSSO");
			string assemblyName = new AssemblyName(args.Name).Name + ".dll";
			string assemblyPath = comLibraryPath == null ? null : Path.Combine(comLibraryPath, assemblyName);

			if (File.Exists(assemblyPath))
				return Assembly.LoadFrom(assemblyPath);

			return null;
		}
		private static string GetComLibraryPath(string className)
		{
			try
			{
				string clsid = Registry.ClassesRoot.OpenSubKey($@"{className}\CLSID")?.GetValue(null) as string;
				string dllPath = (clsid != null) 
						? Registry.ClassesRoot.OpenSubKey($@"CLSID\{clsid}\InprocServer32")?.GetValue("CodeBase") as string
						: null;
				return Path.GetDirectoryName(dllPath?.Replace("file:///", ""));
			}
			catch (Exception ex)
			{
				Console.WriteLine("Errore: " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Removes the running object table entry made by the constructor; an id of zero means no
		/// registration cookie was received.
		/// </summary>
		~MilleSSO()
		{
			if (_registrationId != 0)
				RevokeActiveObject(_registrationId, IntPtr.Zero);
		}
		#endregion

		#region Members
		/// <summary>
		/// P/Invoke pair used by the constructor and the finalizer to add and remove this object in
		/// the running object table.
		/// </summary>
		[DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
		public static extern int RegisterActiveObject([MarshalAs(UnmanagedType.Interface)] object punk, ref Guid rclsid, uint dwFlags, out int pdwRegister);

		[DllImport("oleaut32.dll")]
		public static extern int RevokeActiveObject(int dwRegister, IntPtr pvReserved);

		/// <summary>
		/// Gives RefreshToken an owner window for the interactive sign-in. It can return
		/// IntPtr.Zero, which RefreshToken replaces with the process main window.
		/// </summary>
		[DllImport("user32.dll", SetLastError = false)]
		private static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// Cookie returned by RegisterActiveObject and required by RevokeActiveObject.
		/// </summary>
		private int _registrationId;
		#endregion

		#region Public Interface functions used by IMilleSSO
		/// <summary>
		/// visualizza il login form ed esegue l'azione scelta dall'utente (login, cambio password, reset password, registrazione)
		/// </summary>
		/// <param name="callerName"></param>
		/// <param name="fileName"></param>
		/// <param name="loginOnly">se true, le funzioni di help desk e codici di attivazione non sono disponibili</param>
		/// <returns>stringa con l'azione eseguita seguita da utente, password, token e azione selezionata</returns>
		public string Login(string callerName = "MilleWin", string fileName = "millewin.exe", bool loginOnly = false)
		{
			string refToken = null;

			// Log helper and proxy are set first because every database and online helper below
			// reads them from the static properties.
			LogHelper = DAO.Millewin.DaoTools.GetLogHelper("MilleSSO");
			// The token fetch after the loop runs only while SSOToken is empty, and an online
			// verification during the loop sets it, so clearing it here keeps a token from an
			// earlier Login out of this result.
			MilleSSO.SSOToken = string.Empty;
			MilleSSO.SSORefreshToken = string.Empty;
			WebProxy = DAO.Millewin.DaoTools.GetProxy(ConnectionParams);

			// Combo utenti con selezione ultimo utente loggato
			List<Beans.IUser> usersList = MilleSSO.DB_GetUsersList()
				?.Where(u => u.Tipo == Eu.Teltaza.MilleCommons.Beans.TipoUtente.UtenteCustomer || u.Tipo == Eu.Teltaza.MilleCommons.Beans.TipoUtente.UtenteSimmetrica || u.Tipo == Eu.Teltaza.MilleCommons.Beans.TipoUtente.Medico || u.Tipo == Eu.Teltaza.MilleCommons.Beans.TipoUtente.FarmacistaCentraleAcquisti || u.Tipo == Eu.Teltaza.MilleCommons.Beans.TipoUtente.UtenteBackupAmministrativo)
				?.OrderBy(u => u.Tipo != Eu.Teltaza.MilleCommons.Beans.TipoUtente.UtenteCustomer)
				.ThenBy(u => u.IsInactive())
				.ThenBy(u => u.Cognome)
				.ThenBy(u => u.Nome)
				.ToList();
			// The user list above keeps five user types. It puts UtenteCustomer first, then active
			// users before inactive ones (false sorts before true), then sorts by surname and
			// name. A null list from the database stays null through the null-conditional chain.
			string lastUsername = (string)ManagerProxy.getInstance().PropertiesManager.getResourceForNation("", "ultimo_utente");
			// Preselects the user saved as "ultimo_utente" by an earlier action. The match is
			// exact and case-sensitive on Username, and null is passed to the form when nothing
			// matches.
			Beans.IUser lastUsedUser = (string.IsNullOrWhiteSpace(lastUsername)) ? null : usersList?.FirstOrDefault(u => lastUsername.Equals(u.Username));

			GetFileInfo(fileName, out string version, out string date, out string copyright);
			LoginForm loginForm = new LoginForm(usersList, lastUsedUser, callerName, $"versione {version}{date}", copyright);
			bool goAhead = false;
			SelectedAction selectedAction;
			string returnedPassword;
			// Each pass shows the dialog once and runs the chosen action. The loop repeats when
			// Login, Signup, ChangePassword or ResetPassword produced no password, or when
			// HelpDesk or ActivationCodes is chosen with loginOnly; any other outcome leaves it.
			// goAhead carries a demand for a new password to the next pass: after a login on a
			// provisional password, DoActionLogin switches the action to ChangePassword, and the
			// next pass opens the change-password panel.
			while (true)
			{
				if (goAhead)
					loginForm.ShowChangePasswordPanel();
				
				loginForm.ShowDialog();
				selectedAction = loginForm.GetSelectedAction();

				lastUsedUser = loginForm.GetSelectedUser();
				returnedPassword = null;
				string warningMessage = string.Empty;

				if (selectedAction.Equals(SelectedAction.Login))
				{
					returnedPassword = DoActionLogin(loginForm, out warningMessage);
					// Read again because DoActionLogin can replace the action: with ChangePassword
					// for a provisional password, or with Signup after an online registration.
					selectedAction = loginForm.GetSelectedAction();
					goAhead = SelectedAction.ChangePassword.Equals(selectedAction);

					// A login without a password always loops back to the dialog; the warning box
					// appears only when there is text to show.
					if (string.IsNullOrWhiteSpace(returnedPassword) && !string.IsNullOrWhiteSpace(warningMessage))
						MessageBox.Show(warningMessage, "ATTENZIONE", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else if (selectedAction.Equals(SelectedAction.ChangePassword))
				{
					returnedPassword = DoActionChangePassword(loginForm, out warningMessage);
					if (!string.IsNullOrWhiteSpace(returnedPassword))
						MessageBox.Show($"Cambio password effettuato con successo.");
					else if (!string.IsNullOrWhiteSpace(warningMessage))
						MessageBox.Show(warningMessage, "ATTENZIONE", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else if (selectedAction.Equals(SelectedAction.ResetPassword))
				{
					// The password returned on a successful reset is the new one typed in the
					// reset form; on failure warningMessage is shown even when it is empty.
					returnedPassword = DoActionResetPassword(loginForm, out warningMessage);
					if (!string.IsNullOrWhiteSpace(returnedPassword))
						MessageBox.Show($"Cambio password effettuato con successo.");
					else
						MessageBox.Show(warningMessage, "ATTENZIONE", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else if ((selectedAction.Equals(SelectedAction.HelpDesk) || selectedAction.Equals(SelectedAction.ActivationCodes)) & loginOnly)
				{
					MessageBox.Show("Funzionalità utilizzabile solo con Millewin", callerName, MessageBoxButtons.OK, MessageBoxIcon.Warning);					
				}

				// Example: a wrong login password returns null, so the same dialog is shown again.
				// Any action outside this list falls through to the next test.
				if (new[] { SelectedAction.Login, SelectedAction.Signup, SelectedAction.ChangePassword, SelectedAction.ResetPassword }.Contains(selectedAction) && string.IsNullOrWhiteSpace(returnedPassword))
					continue;

				// HelpDesk and ActivationCodes end the loop only when loginOnly is false; the
				// caller then receives their name as the executed action with no credentials.
				if (!(new[] { SelectedAction.HelpDesk, SelectedAction.ActivationCodes }.Contains(selectedAction) & loginOnly))
					break;
			}

			// Login, Signup and both password actions are all reported as "Login", because the
			// loop lets them out only with a password; other actions are reported by their enum
			// name.
			string executedAction = (new[] { SelectedAction.Login, SelectedAction.ChangePassword, SelectedAction.ResetPassword, SelectedAction.Signup }).Contains(selectedAction)
				? "Login"
				: selectedAction.ToString();

			// Se abbiamo password valida e online, recuperiamo il token dal IdP "Microsoft Identity Platform"
			if (!string.IsNullOrWhiteSpace(returnedPassword) && MilleSSO.authType == AuthType.Cloud && string.IsNullOrEmpty(MilleSSO.SSOToken))
			{
				// A token is fetched here only when verification stored none, as after
				// ResetPassword, which changes the password online without signing in. The email
				// comes from the form, or from the local user options when the form has none. A
				// failure is only logged and leaves the token empty, so the login itself still
				// succeeds.
				using (DAO_BASE.SSOAccountManager am = new DAO_BASE.SSOAccountManager(lastUsedUser.IdMw.IdStr))
				{
					try
					{
						string username = string.IsNullOrWhiteSpace(loginForm.GetUserEmail()) ? MilleSSO.GetSsoEmailFromLocal(lastUsedUser) : loginForm.GetUserEmail();
						MilleSSO.SSOToken = am.GetAccessTokenByUserAndPwd(username, returnedPassword, DAO_BASE.SSOAccountManager.CachingMode.Milleserver, ref refToken);
						MilleSSO.SSORefreshToken = refToken;
					}
					catch (Exception ex)
					{
						MilleSSO.LogHelper?.LogError("Errore durante il recupero del token", ex);
					}
				}
			}

			if (!string.IsNullOrEmpty(MilleSSO.SSOToken))
			{
				// The tax code and email of the token owner are kept for the interactive sign-in
				// in RefreshToken.
				MilleSSO.SSOTokenCF = lastUsedUser.CodiceFiscale;
				MilleSSO.SSOTokenEmail = string.IsNullOrWhiteSpace(loginForm.GetUserEmail()) ? MilleSSO.GetSsoEmailFromLocal(lastUsedUser) : loginForm.GetUserEmail();
			}

			// Lines are separated by Environment.NewLine. The first is the executed action; only
			// when a password exists, it is followed by userid, username, password, both tokens
			// and the raw selected action. Example: a successful reset returns "Login" and those
			// lines, ending with executedAction=ResetPassword.
			return executedAction
				+ (string.IsNullOrWhiteSpace(returnedPassword) ? "" :
					Environment.NewLine + "userid=" + lastUsedUser.IdMw.IdStr
					+ Environment.NewLine + "username=" + lastUsedUser.Username
					+ Environment.NewLine + "password=" + returnedPassword
					+ Environment.NewLine + "SSOToken=" + SSOToken
					+ Environment.NewLine + "SSORefreshToken=" + SSORefreshToken
					+ Environment.NewLine + string.Format("executedAction={0}", selectedAction));
		}

		/// <summary>
		/// Shows SignupForm until the user either completes an online registration or picks any
		/// other action. Each attempt goes through WEB_RegisterSsoUser, which runs the
		/// verification-code dialog; a failed attempt reopens the form. On success the chosen email
		/// and password are also written locally and the typed password is returned; otherwise null
		/// comes back with MSG_CLOUD_REG_ABORTED.
		/// </summary>
		public string Signup(Beans.IUser currentUser, out string errMsg)
		{
			LogHelper = DAO.Millewin.DaoTools.GetLogHelper("MilleSSO");
			WebProxy = DAO.Millewin.DaoTools.GetProxy(ConnectionParams);

			// registrazione nuovo utente su MS Server
			SignupForm signupForm = new SignupForm(currentUser, string.Empty, FormContext.NewCredentials);
			while (true)
			{
				signupForm.ShowDialog();

				SelectedAction selectedAction = signupForm.SelectedAction;
				if (selectedAction.Equals(SelectedAction.Signup))
				{
					string ssoEmail = signupForm.SsoEmail;
					string pwd = signupForm.Password;
					if (MilleSSO.WEB_RegisterSsoUser(currentUser, ssoEmail, pwd))
					{
						MilleSSO.SaveCredentialsToLocal(currentUser, ssoEmail, currentUser.Username, pwd);
						MilleSSO.LogHelper?.LogInfo($"Registrazione utente online riuscita");
						break;
					}
				}
				else // cloud registration aborted
				{
					break;
				}
			}

			// controlli finali...riepilogo
			bool success = signupForm.SelectedAction.Equals(SelectedAction.Signup);
			// The loop ends with Signup selected only after a successful registration, so the
			// form's final action is enough to decide the result.
			errMsg = success ? string.Empty : MSG_CLOUD_REG_ABORTED;
			return (success) ? signupForm.Password : null;
		}

		/// <summary>
		/// Resets the online password through email verification. A code is mailed first, then
		/// SignupForm in reset mode collects the code and the new password, and ChangePwd applies
		/// them. A wrong code, an expired code (a new one is mailed) or a complexity refusal
		/// reopens the form. Other service errors, and any error from the first mail, end in the
		/// outer catch with MSG_SERVER_UNREACHABLE. After a change the new password is saved
		/// locally and authType becomes Cloud, so Login fetches a token afterwards.
		/// </summary>
		public string ResetPassword(Beans.IUser currentUser, string ssoEmail, out string errMsg)
		{
			LogHelper = DAO.Millewin.DaoTools.GetLogHelper("MilleSSO");
			WebProxy = DAO.Millewin.DaoTools.GetProxy(ConnectionParams);

			try
			{
				using (DAO_BASE.SSOAccountManager ssoAM = new DAO_BASE.SSOAccountManager(currentUser.IdMw.IdStr))
				{
					ssoAM.SendVerifyMail(ssoEmail, WebProxy);

					// registrazione nuovo utente su MS Server
					SignupForm signupForm = new SignupForm(currentUser, ssoEmail, FormContext.ResetPassword);
					while (true)
					{
						bool goAhead = false;
						bool passwordChanged = false;

						signupForm.ShowDialog();
						SelectedAction selectedAction = signupForm.SelectedAction;

						if (selectedAction.Equals(SelectedAction.ResetPassword))
						{
							string controlCode = signupForm.ControlCode.Trim();
							string pwd = signupForm.Password;

							try
							{
								// An empty code changes nothing and, with goAhead still false,
								// ends the loop; the result is still judged only by the form's
								// final action.
								if (!string.IsNullOrWhiteSpace(controlCode))
								{ 
									ssoAM.ChangePwd(ssoEmail, pwd, controlCode, WebProxy);
									passwordChanged = true;
								}
							}
							catch (Exception ex)
							{
								// Service errors are told apart by substrings of their message
								// (wrong code, expired code, complexity failure); anything else is
								// rethrown to the outer catch.
								if (ex.Message?.Contains("non è corretto") ?? false)
									MessageBox.Show(MSG_CONTROL_CODE_WRONG, "ATTENZIONE");
								else if (ex.Message?.Contains("non è più valido") ?? false)
								{
									ssoAM.SendVerifyMail(ssoEmail, WebProxy);
									MessageBox.Show(MSG_CONTROL_CODE_EXPIRED, "ATTENZIONE");
								}
								else if (ex.Message?.Contains("password does not comply with password complexity requirements") ?? false)
									MessageBox.Show("La password inserita non è conforme ai criteri richiesti di complessità:" + Environment.NewLine + Environment.NewLine + MilleSSO.MSG_CREDENTIALS_REQUIREMENTS, "ATTENZIONE");
								else
									throw ex;

								// Only handled errors reach this line, and they make the loop show
								// the form again with the same email.
								goAhead = true;
							}

							if (passwordChanged)
							{
								MilleSSO.SaveCredentialsToLocal(currentUser, ssoEmail, currentUser.Username, pwd);
								authType = AuthType.Cloud;
								MilleSSO.LogHelper?.LogInfo($"Reset password online riuscita");
							}
						}

						if (!goAhead)
							break;

					}

					bool success = signupForm.SelectedAction.Equals(SelectedAction.ResetPassword);
					errMsg = (success) ? string.Empty : MSG_RESET_ABORTED;
					return (success) ? signupForm.Password : null;
				}
			}
			catch (Exception ex)
			{
				MilleSSO.LogHelper?.LogError($"Server non raggiungibile", ex);
				errMsg = MSG_SERVER_UNREACHABLE;
				return null;
			}
		}

		/// <summary>
		/// Verifies the password of the form's selected user, returning it on success and null or
		/// empty otherwise, with errMsg explaining why. With a local email or a no-cloud user it
		/// verifies directly, and when the online check refuses it, retries with the address held
		/// online. Without a local email it goes straight to the online lookup. A locally verified
		/// password must then pass DB_DoLoginChecks and the provisional-password test, either of
		/// which can empty the result.
		/// </summary>
		private string DoActionLogin(LoginForm loginForm, out string errMsg)
		{
			Beans.IUser selectedUser = loginForm.GetSelectedUser();
			string localSsoEmail = loginForm.GetUserEmail();
			string password = loginForm.GetPassword();
			// The user is remembered as the last one even when the password turns out to be wrong.
			ManagerProxy.getInstance().PropertiesManager.setResourceForNation(string.Empty, "ultimo_utente", selectedUser.Username);

			string returnedPassword;
			if (!string.IsNullOrWhiteSpace(localSsoEmail) || selectedUser.IsNoCloud())
			{
				bool success = VerifyPassword(selectedUser, localSsoEmail, selectedUser.Username, password, out authType, out errMsg);
				returnedPassword = success ? password : null;
				// An online refusal may come from a stale local email, so the address held online
				// is looked up and, when it differs, tried.
				if (authType.Equals(AuthType.Cloud) && !success)
					returnedPassword = VerifyWithCloudEmail(ref errMsg);
			}
			else
			{
				errMsg = string.Empty;
				returnedPassword = VerifyWithCloudEmail(ref errMsg);
			}

			// Only local logins are checked here. DB_VerifyPasswordInLocal already ran these
			// checks to decide whether to record the login; they run again to obtain the refusal
			// message.
			if (!string.IsNullOrWhiteSpace(returnedPassword) && !authType.Equals(AuthType.Cloud))
			{
				if (!DB_DoLoginChecks(selectedUser, out errMsg, out _))
					return string.Empty;

				try
				{
					// A provvisoria_pwd of "S" (any case) marks a provisional password. The result
					// is emptied and, if the user agrees, the action becomes ChangePassword so
					// Login opens that panel next. Any exception here, including a null column
					// value reaching Equals, is only logged and the verified password is kept.
					using (var msd = new MilleBridge.MilleDbStorage(ConnectionParams))
					{
						// password provvisoria: va rinnovata
						if ((msd.ScalarExecute("SELECT provvisoria_pwd FROM users WHERE nomepass = " + ToQuote(selectedUser.Username))?.ToString()).Equals("S", StringComparison.OrdinalIgnoreCase))
						{
							returnedPassword = string.Empty;
							if (DialogResult.Yes.Equals(Eu.Teltaza.MilleCommons.Utility.TopMostMessageBox.Show("La password deve essere rinnovata." + Environment.NewLine + "Vuoi farlo adesso?", "ATTENZIONE", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk)))
								loginForm.SetSelectedAction(SelectedAction.ChangePassword);
							else
								errMsg = "Nessun utente selezionato";
						}
					}
				}
				catch (Exception ex)
				{
					LogHelper?.LogError(ex.Message, ex);
				}
			}

			return returnedPassword;

			// recupera l'email online dell'utente e riprova l'autenticazione (o propone la registrazione)
			string VerifyWithCloudEmail(ref string errorMsg)
			{
				string result = null;
				// WEB_GetAndSaveSsoEmailFromCLoud also stores the online address locally when it
				// differs, which is why the form's user is refreshed before retrying. There are
				// three outcomes. A new address is tried online. No address leads to a local check
				// and, when the service answered but holds no account, to the signup offer. An
				// address equal to the local one returns null and keeps the earlier errMsg.
				string cloudSsoEmail = WEB_GetAndSaveSsoEmailFromCLoud(selectedUser, localSsoEmail, out FailType failType);
				if (!string.IsNullOrWhiteSpace(cloudSsoEmail) && !cloudSsoEmail.Equals(localSsoEmail))
				{
					loginForm.UpdateSelectedUser();
					bool verified = VerifyPassword(selectedUser, cloudSsoEmail, selectedUser.Username, password, out authType, out errorMsg);
					result = verified ? password : null;
					if (authType.Equals(AuthType.Cloud) && !verified)
						errorMsg = errorMsg + Environment.NewLine + Environment.NewLine + MSG_PASSWORD_CLOUD_INVALID;
				}
				else if (string.IsNullOrWhiteSpace(cloudSsoEmail))
				{
					bool verified = VerifyPassword(selectedUser, string.Empty, selectedUser.Username, password, out authType, out errorMsg);
					result = verified ? password : null;
					if (verified && !failType.Equals(FailType.ServerUnreachable))
					{
						// After a local match the user is offered online registration. Declining
						// still logs in with the local password; completing it returns the
						// registration password and marks the action Signup with Cloud
						// authentication.
						result = Signup(selectedUser, out string signupErrMsg);
						if (string.IsNullOrWhiteSpace(result))
						{
							MessageBox.Show(signupErrMsg, "ATTENZIONE", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							result = password;
						}
						else
						{
							loginForm.SetSelectedAction(SelectedAction.Signup);
							authType = AuthType.Cloud;
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Verifies the current password as DoActionLogin does, but without the login checks or the
		/// signup offer. It then changes the password to the form's new one, locally or online, and
		/// returns the new password or null. authType starts as Local so the email choice below has
		/// a value even when no verification runs.
		/// </summary>
		private static string DoActionChangePassword(LoginForm loginForm, out string errMsg)
		{
			Beans.IUser selectedUser = loginForm.GetSelectedUser();
			string localSsoEmail = loginForm.GetUserEmail();
			string password = loginForm.GetPassword();
			string returnedPassword;
			string newPassword = loginForm.GetNewPassword();
			ManagerProxy.getInstance().PropertiesManager.setResourceForNation(string.Empty, "ultimo_utente", selectedUser.Username);

			bool success = false;
			authType = AuthType.Local;
			if (!string.IsNullOrWhiteSpace(localSsoEmail) || selectedUser.IsNoCloud())
			{
				success = VerifyPassword(selectedUser, localSsoEmail, selectedUser.Username, password, out authType, out errMsg);
				returnedPassword = success ? password : null;
				if (authType.Equals(AuthType.Cloud) && !success)
					returnedPassword = VerifyWithCloudEmail(ref errMsg);
			}
			else
			{
				errMsg = string.Empty;
				returnedPassword = VerifyWithCloudEmail(ref errMsg);
			}

			if (returnedPassword != null)
			{
				// After an online lookup the form's email reflects the refreshed user, so the
				// online change targets the current address. A Local result passes an empty email,
				// which keeps ChangePassword local.
				string ssoEmail = authType.Equals(AuthType.Cloud) ? loginForm.GetUserEmail() : string.Empty;
				success = ChangePassword(selectedUser, ssoEmail, selectedUser.Username, password, newPassword, out errMsg);
				returnedPassword = success ? newPassword : null;
			}
			return returnedPassword;

			// recupera l'email online dell'utente e riprova la verifica della password attuale
			string VerifyWithCloudEmail(ref string errorMsg)
			{
				string result = null;
				string cloudSsoEmail = WEB_GetAndSaveSsoEmailFromCLoud(selectedUser, localSsoEmail, out FailType failType);
				if (!string.IsNullOrWhiteSpace(cloudSsoEmail) && !cloudSsoEmail.Equals(localSsoEmail))
				{
					loginForm.UpdateSelectedUser();
					success = VerifyPassword(selectedUser, cloudSsoEmail, selectedUser.Username, password, out authType, out errorMsg);
					result = success ? password : null;
					if (authType.Equals(AuthType.Cloud) && !success)
						errorMsg = errorMsg + Environment.NewLine + Environment.NewLine + MSG_PASSWORD_CLOUD_INVALID;
				}
				else if (string.IsNullOrWhiteSpace(cloudSsoEmail))
				{
					if (failType.Equals(FailType.UserNotFound))
					{
						success = VerifyPassword(selectedUser, string.Empty, selectedUser.Username, password, out authType, out errorMsg);
						result = success ? password : null;
					}
					else
					{
						// Unlike the direct VerifyPassword path, which falls back to a local
						// check, this path refuses the change when the service cannot be reached.
						errorMsg = MSG_SERVER_UNREACHABLE;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Decides whether a reset can run. UtenteCustomer users get MSG_RESET_LOCAL_PER_ADMIN and
		/// no-cloud users get MSG_RESET_LOCAL. Other users need an address held online; without
		/// one, failType selects MSG_SERVER_UNREACHABLE or MSG_RESET_LOCAL. Only then does
		/// ResetPassword run. Refusals return string.Empty, which Login treats as no password.
		/// </summary>
		private string DoActionResetPassword(LoginForm loginForm, out string errMsg)
		{
			string returnedPassword = string.Empty;
			Beans.IUser selectedUser = loginForm.GetSelectedUser();
			string localSsoEmail = loginForm.GetUserEmail();
			ManagerProxy.getInstance().PropertiesManager.setResourceForNation(string.Empty, "ultimo_utente", selectedUser.Username);

			if (selectedUser.Tipo.Equals(Eu.Teltaza.MilleCommons.Beans.TipoUtente.UtenteCustomer))
			{
				errMsg = MSG_RESET_LOCAL_PER_ADMIN;
			}
			else if (selectedUser.IsNoCloud())
			{
				errMsg = MSG_RESET_LOCAL;
			}
			else
			{
				string cloudSsoEmail = WEB_GetAndSaveSsoEmailFromCLoud(selectedUser, localSsoEmail, out FailType failType);
				if (string.IsNullOrWhiteSpace(cloudSsoEmail))
					errMsg = failType.Equals(FailType.ServerUnreachable) ? MSG_SERVER_UNREACHABLE : MSG_RESET_LOCAL;
				else
					returnedPassword = ResetPassword(selectedUser, cloudSsoEmail, out errMsg);
			}
			return returnedPassword;
		}

		/// <summary>
		/// rinnova l'access token tramite il refresh token; se non silent e senza esito, lo richiede con login interattivo
		/// </summary>
		/// <param name="silent"></param>
		/// <returns></returns>
		public string RefreshToken(bool silent)
		{
			// Se abbiamo un refresh token, controlliamo con il suo utilizzo se la sessione è stata revocata...
			string refToken = MilleSSO.SSORefreshToken;
			// Works on the static token fields, so it acts on whatever the last Login stored: with
			// no refresh token, a non-empty SSOToken is returned unchanged. The interactive step
			// uses the email and tax code saved by Login. Exceptions from SSOAccountManager are
			// not caught here.
			string cloudEmail = MilleSSO.SSOTokenEmail;
			using (DAO_BASE.SSOAccountManager ssoAM = new DAO_BASE.SSOAccountManager(string.Empty))
			{
				if (!string.IsNullOrEmpty(MilleSSO.SSORefreshToken))
				{
					MilleSSO.SSOToken = ssoAM.GetAccessTokenSilent(DAO_BASE.SSOAccountManager.CachingMode.Milleserver, ref refToken);
					MilleSSO.SSORefreshToken = refToken;
				}

				// ... altrimenti se settata etichetta per andare avanti con il Login interattivo si richiede nuovo token...
				if (string.IsNullOrEmpty(MilleSSO.SSOToken) && !silent)
				{
					// The window handle gives the sign-in prompt an owner; when no window has
					// focus, the process main window is used instead.
					IntPtr handle = MilleSSO.GetForegroundWindow();
					if (handle.Equals(IntPtr.Zero))
						handle = Process.GetCurrentProcess().MainWindowHandle;

					MilleSSO.SSOToken = ssoAM.GetAccessTokenInteractiveByUsername(ref cloudEmail, MilleSSO.SSOTokenCF, handle, DAO_BASE.SSOAccountManager.CachingMode.Milleserver, ref refToken);
					MilleSSO.SSORefreshToken = refToken;
				}
			}

			return MilleSSO.SSOToken;
		}
		#endregion Public Interface

		#region Login / Signup
		/// <summary>
		/// Chooses the verifier. No email, or a no-cloud user, means a local hash check. Otherwise
		/// the online check runs; only when the service is unreachable does a local check follow,
		/// passing the email for the failed-login notice. A refusal from a reachable service is
		/// final and is not retried locally. authType tells callers which path decided.
		/// </summary>
		public static bool VerifyPassword(
			Beans.IUser selectedUser,
			string ssoEmail,
			string usr, string pwd,
			out AuthType authType,
			out string errMsg
		)
		{
			if (string.IsNullOrWhiteSpace(ssoEmail) || selectedUser.IsNoCloud())
			{
				authType = AuthType.Local;
				return MilleSSO.VerifyPassword_LOCAL(selectedUser, string.Empty, pwd, out errMsg);
			}
			else
			{
				bool success = MilleSSO.VerifyPassword_CLOUD(selectedUser, ssoEmail, pwd, out bool serverReachable, out errMsg);
				if (serverReachable)
				{
					authType = AuthType.Cloud;
					return success;
				}

				// Fallback su autenticazione locale se MS Identity non è raggiungibile
				MilleSSO.LogHelper?.LogError($"Server non raggiungibile: provo a proseguire con l'autenticazione locale");
				authType = AuthType.Local;
				return MilleSSO.VerifyPassword_LOCAL(selectedUser, ssoEmail, pwd, out errMsg);
			}
		}

		/// <summary>
		/// Wraps DB_VerifyPasswordInLocal, which also records the attempt, and maps its result to
		/// MSG_PASSWORD_INVALID or an empty message.
		/// </summary>
		public static bool VerifyPassword_LOCAL(Beans.IUser selectedUser, string emailForNotificationOfFailedLogin, string pwd, out string errMsg)
		{ 
			bool success = MilleSSO.DB_VerifyPasswordInLocal(selectedUser, emailForNotificationOfFailedLogin, pwd);
			if (success)
			{
				errMsg = string.Empty;
				MilleSSO.LogHelper?.LogInfo($"Autenticazione LOCALE riuscita");
			}
			else
			{
				errMsg = MilleSSO.MSG_PASSWORD_INVALID;
				MilleSSO.LogHelper?.LogError($"Autenticazione LOCALE fallita");
			}
			return success;
		}
		/// <summary>
		/// A non-blank token counts as success. The tokens go into the static fields, and the email
		/// and password are written locally so a later local fallback in VerifyPassword accepts the
		/// same password. errMsg and serverReachable come straight from WEB_VerifyPasswordOnCloud.
		/// </summary>
		private static bool VerifyPassword_CLOUD(Beans.IUser selectedUser, string ssoEmail, string pwd, out bool serverReachable, out string errMsg)
		{
			string token = MilleSSO.WEB_VerifyPasswordOnCloud(selectedUser, ssoEmail, pwd, out serverReachable, out string refreshToken, out errMsg);
			if (!string.IsNullOrWhiteSpace(token))
			{
				MilleSSO.SSOToken = token;
				MilleSSO.SSORefreshToken = refreshToken;
				MilleSSO.SaveCredentialsToLocal(selectedUser, ssoEmail, selectedUser.Username, pwd);
				MilleSSO.LogHelper?.LogInfo($"Autenticazione online riuscita");
			}
			else
			{
				MilleSSO.LogHelper?.LogError($"Autenticazione online fallita");
			}
			return !string.IsNullOrWhiteSpace(token);
		}
		/// <summary>
		/// Routes like VerifyPassword, except that an unreachable service is not covered by a local
		/// change: the user is told and false is returned, leaving both passwords as they were.
		/// </summary>
		private static bool ChangePassword(Beans.IUser selectedUser, string ssoEmail, string usr, string pwd, string newPwd, out string errMsg)
		{
			if (string.IsNullOrWhiteSpace(ssoEmail) || selectedUser.IsNoCloud())
			{
				return MilleSSO.ChangePassword_LOCAL(selectedUser, ssoEmail, usr, pwd, newPwd, out errMsg);
			}
			else
			{
				bool result = ChangePassword_CLOUD(selectedUser, ssoEmail, pwd, newPwd, out bool serverReachable, out errMsg);
				if (serverReachable)
					return result;

				MessageBox.Show(MilleSSO.MSG_SERVER_UNREACHABLE, "ATTENZIONE");
				MilleSSO.LogHelper?.LogError($"Server non raggiungibile: cambio password online fallito");
				return false;
			}
		}

		/// <summary>
		/// Stores the new password hash case-insensitively without checking the old password;
		/// callers verify it first.
		/// </summary>
		private static bool ChangePassword_LOCAL(Beans.IUser selectedUser, string ssoEmail, string usr, string pwd, string newPwd, out string errMsg)
		{
			try
			{
				if (!MilleSSO.DB_UpdatePasswordInLocal(selectedUser, newPwd, false))
				{
					errMsg = MilleSSO.MSG_CHANGE_LOCAL_FAILED;
					return false;
				}
				errMsg = string.Empty;

				MilleSSO.LogHelper?.LogInfo($"Cambio password LOCALE riuscito");
				return true;
			}
			catch (Exception ex)
			{
				errMsg = "Cambio password fallito:" + Environment.NewLine + Environment.NewLine + ex.InnerException?.Message;
				return false;
			}
		}

		/// <summary>
		/// The new password is copied locally only after the service confirms the change, keeping
		/// the local fallback in step with the online account.
		/// </summary>
		private static bool ChangePassword_CLOUD(Beans.IUser selectedUser, string ssoEmail, string pwd, string newPwd, out bool serverReachable, out string errMsg)
		{
			bool success = MilleSSO.WEB_UpdatePasswordOnCloud(selectedUser, ssoEmail, pwd, newPwd, out serverReachable, out errMsg);
			if (success)
			{
				SaveCredentialsToLocal(selectedUser, ssoEmail, selectedUser.Username, newPwd);
				MilleSSO.LogHelper?.LogInfo($"Cambio password online riuscito");
			}
			return success;
		}

		#region Database helpers
		/// <summary>
		/// Reads the option email_sso for the user. When it is blank, it falls back to
		/// email_healtbook and, if that has a value, copies it into email_sso so the next read
		/// finds it directly. Returns an empty string when neither option has a value.
		/// </summary>
		public static string GetSsoEmailFromLocal(Beans.IUser selectedUser)
		{
			// recupera prima email da user_options
			const string optionWhere1 = " opzione = 'email_sso' ";
			string ssoEmail = MilleSSO.DB_GetUserOpzione(selectedUser.IdMw, optionWhere1);
			if (string.IsNullOrWhiteSpace(ssoEmail))
			{
				// se non ha email in locale, prova a recupero email da CRM healtBook e se riuscito la salva nei user_options
				const string optionWhere2 = " opzione = 'email_healtbook' ";
				ssoEmail = DB_GetUserOpzione(selectedUser.IdMw, optionWhere2);
				if (!string.IsNullOrWhiteSpace(ssoEmail))
					MilleSSO.DB_SetUserOpzione(selectedUser.IdMw, ssoEmail, "email_sso");
			}
			return ssoEmail;
		}

		private static void SaveSsoEmailToLocal(Beans.IUser selectedUser, string cloudSsoEmail)
		{
			MilleSSO.DB_SetUserOpzione(selectedUser.IdMw, cloudSsoEmail, "email_sso");
		}

		/// <summary>
		/// Writes the email option and then the password hash, ignoring both results; the password
		/// is uppercased before hashing, as DB_UpdatePasswordInLocal does when caseSensitive is
		/// false.
		/// </summary>
		private static void SaveCredentialsToLocal(Beans.IUser selectedUser, string ssoEmail, string usr, string pwd)
		{
			MilleSSO.DB_SetUserOpzione(selectedUser.IdMw, ssoEmail, "email_sso");
			MilleSSO.DB_UpdatePasswordInLocal(selectedUser, pwd, false);
		}
		#endregion

		/// <summary>
		/// Looks up the online account by tax code and returns its username as the SSO email, or an
		/// empty string. Whenever the result differs from localSsoEmail it is saved locally, so an
		/// account missing online also blanks the stored email. failType is UserNotFound for an
		/// empty answer and ServerUnreachable for any exception. An exception raised while saving
		/// still returns the fetched address, marked ServerUnreachable.
		/// </summary>
		internal static string WEB_GetAndSaveSsoEmailFromCLoud(Beans.IUser user, string localSsoEmail, out FailType failType)
		{
			failType = FailType.NoError;
			string cloudSsoEmail = string.Empty;
			try
			{
				using (DAO_BASE.SSOAccountManager ssoAM = new DAO_BASE.SSOAccountManager(user.IdMw.IdStr))
				{
					cloudSsoEmail = ssoAM.GetUserAccount(user.CodiceFiscale, WebProxy)?.Username ?? string.Empty;
					if (!cloudSsoEmail.Equals(localSsoEmail))
						SaveSsoEmailToLocal(user, cloudSsoEmail);

					if (string.IsNullOrWhiteSpace(cloudSsoEmail))
						failType = FailType.UserNotFound;
				}
			}
			catch (Exception ex)
			{
				failType = FailType.ServerUnreachable;
				LogHelper?.LogError($"Server non raggiungibile", ex);
			}
			return cloudSsoEmail;
		}
		#endregion Login / Signup

		#region Recupero dati Database
		/// <summary>
		/// Loads every user through UserAdapter. Errors propagate, so Login fails when the database
		/// cannot be read.
		/// </summary>
		internal static List<Beans.IUser> DB_GetUsersList()
		{
			try
			{
				using (var usrAd = new MilleBridge.Adapter.UserAdapter(ConnectionParams))
				{
					return usrAd.GetList();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// optionWhere is a raw SQL condition passed to the storage layer. Only the first matching
		/// option's valore is returned, or an empty string when none match.
		/// </summary>
		internal static string DB_GetUserOpzione(Beans.Interface.IIdMw userid, string optionWhere)
		{
			using (var msd = new MilleBridge.MilleDbStorage(ConnectionParams))
			{
				var options = msd.GetGenericUserOpzioni(userid.IdStr, optionWhere);
				if (options.Count > 0)
					return options[0].valore;
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the storage layer's result code, which the callers in this class ignore.
		/// </summary>
		internal static int DB_SetUserOpzione(Beans.Interface.IIdMw userid, string optionValue, string optionName)
		{
			using (var msd = new MilleBridge.MilleDbStorage(ConnectionParams))
			{
				return msd.SetUserOpzioni_WithRes(userid.IdStr, optionValue, optionName);
			}
		}

		/// <summary>
		/// Any exception from ControllaPassword, including a mismatch, counts as a wrong password.
		/// A wrong password is always passed to DB_RegisterLoginResult; a right one is passed only
		/// when DB_DoLoginChecks passes. An exception from that registration, such as a failed
		/// notification email, makes the method return false even for a matching password.
		/// </summary>
		internal static bool DB_VerifyPasswordInLocal(Beans.IUser user, string emailForNotificationOfFailedLogin, string pwd)
		{
			try
			{
				bool isValid = false;
				try { isValid = ControllaPassword(user, pwd); } catch (Exception ) { }
				// a right password that the login checks refuse leaves level and datalog for them to read
				if (!isValid || DB_DoLoginChecks(user, out _, out _))
					DB_RegisterLoginResult(user, AuthType.Local, isValid, emailForNotificationOfFailedLogin);
				return isValid;
			}
			catch (Exception ex)
			{
				LogHelper?.LogError(ex.Message, ex);
				return false;
			}
		}

		/// <summary>
		/// Returns true or throws. A plain stored password is compared ignoring case. A hashed one
		/// is compared with DoMd5 of the input, uppercased first unless
		/// PasswordCriptataCaseSensitive, with both hex strings compared in upper case. Example: a
		/// stored MD5 of "SECRET" matches the input "Secret" when the case-sensitive flag is off.
		/// Failures are logged and rethrown.
		/// </summary>
		private static bool ControllaPassword(Beans.IUser user, string password)
		{
			try
			{
				if (user == null)
				{
					throw new Exception("Login Fallito");
				}
				else
				{
					if (!user.PasswordCriptata)
					{
						if (!user.Password.ToUpperInvariant().Equals(password.ToUpperInvariant()))
						{
							throw new Exception("Login Fallito");
						}
					}
					else if (DoMd5(user.PasswordCriptataCaseSensitive ? password : password.ToUpperInvariant()).ToUpperInvariant() != user.Password.ToUpperInvariant())
					{
						throw new Exception("Login Fallito");
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				LogHelper?.LogError(ex.Message, ex);
				throw ex;
			}
		}

		/// <summary>
		/// Returns the access token or null. Only an inner exception carrying the service's
		/// invalid-credentials text keeps serverReachable true; any other failure marks the service
		/// unreachable and passes its message on. A success or a reachable refusal is recorded as a
		/// LOGIN_WEB attempt, so wrong online passwords raise the same level counter as local ones,
		/// while an outage records nothing.
		/// </summary>
		internal static string WEB_VerifyPasswordOnCloud(Beans.IUser user, string ssoEmail, string pwd, out bool serverReachable, out string refreshToken, out string errMsg)
		{
			serverReachable = true;
			errMsg = string.Empty;

			string token = null;
			refreshToken = null;
			try
			{
				using (DAO_BASE.SSOAccountManager ssoAM = new DAO_BASE.SSOAccountManager(user.IdMw.IdStr))
				{
					token = ssoAM.GetAccessTokenByUserAndPwd(ssoEmail, pwd, DAO_BASE.SSOAccountManager.CachingMode.Milleserver, ref refreshToken);
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException?.Message?.Contains("The username or password provided in the request are invalid.") ?? false)
				{
					errMsg = MilleSSO.MSG_PASSWORD_INVALID;
				}
				else
				{
					serverReachable = false;
					errMsg = ex.InnerException?.Message ?? ex.Message;
				}

				LogHelper?.LogError(ex.Message, ex);
			}

			try
			{
				if (!string.IsNullOrWhiteSpace(token))
					DB_RegisterLoginResult(user, AuthType.Cloud, true, ssoEmail);
				else if (serverReachable)
					DB_RegisterLoginResult(user, AuthType.Cloud, false, ssoEmail);
			}
			catch (Exception) { }  // logged by DB_RegisterLoginResult; the login goes on

			return token;
		}

		/// <summary>
		/// Stores the MD5 of the password, uppercased first unless caseSensitive. The write is
		/// skipped when the hash equals the stored one, so saving the same password again neither
		/// touches the dates nor adds a CHANGE_PWD row. Any exception, including a null stored
		/// password, returns false.
		/// </summary>
		internal static bool DB_UpdatePasswordInLocal(Beans.IUser user, string pwd, bool caseSensitive)
		{
			try
			{
				string pwdToSave = caseSensitive ? pwd : pwd.ToUpperInvariant();
				string pwdFlagChar = caseSensitive ? "c" : "C";
				string md5Pwd = DoMd5(pwdToSave);

				if (md5Pwd.ToUpperInvariant() != user.Password.ToUpperInvariant())
				{
					using (var msd = new MilleBridge.MilleDbStorage(ConnectionParams))
					{
						// Resets level to 0 and stamps datalog and datapass, which restarts the
						// inactivity and renewal clocks. The flag is 'C' or 'c', never "S", so
						// saving a password also clears the provisional state tested by
						// DoActionLogin.
						string sqlCmdText = $@"UPDATE users SET parola = {ToQuote(md5Pwd.ToUpperInvariant())}, provvisoria_pwd = '{pwdFlagChar}', datalog = {ToQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture))}, datapass = {ToQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture))}, data_upd = {ToQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture))}, time_last = {ToQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture))}, level = '0' WHERE nomepass = {ToQuote(user.Username)}";
						msd.SqlExecute(sqlCmdText);
					}

					DB_RegisterSavePasswordResult(user);
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Mails a verification code and asks for it in an input box until the change succeeds or
		/// stops. A blank entry sets MSG_CHANGE_CLOUD_ABORTED. A wrong code asks again with a
		/// warning and the original notice. An expired code mails a new one and asks again. A
		/// complexity refusal shows the policy and returns false with no message. Any other
		/// exception, from the service or the dialog, is treated as an unreachable server.
		/// </summary>
		internal static bool WEB_UpdatePasswordOnCloud(Beans.IUser user, string ssoEmail, string pwd, string newPwd, out bool serverReachable, out string errMsg)
		{
			bool success = false;
			serverReachable = true;
			string newLine = Environment.NewLine;
			string newLine2 = Environment.NewLine + Environment.NewLine;
			string newLine4 = Environment.NewLine + Environment.NewLine + "-------------------------------" + Environment.NewLine + Environment.NewLine;
			string sentEmailMessage = "Ti è stata inviata una email con un codice di verifica " + newLine + "all'indirizzo: " + ssoEmail + "." + newLine2;
			string askForCode = "Inserisci qui il codice ricevuto:";
			try
			{
				using (DAO_BASE.SSOAccountManager ssoAM = new DAO_BASE.SSOAccountManager(user.IdMw.IdStr))
				{
					ssoAM.SendVerifyMail(ssoEmail, WebProxy);
					// l'utente inserisce il codice di verifica
					string ssoCode = string.Empty;
					string retryMessage = string.Empty;
					bool changePwdCanceled = false;
					bool goAhead = false;
					do
					{
						// goAhead is true only on a retry, so the first prompt shows the mail
						// notice and later ones show retryMessage.
						string message = (goAhead) ? retryMessage + askForCode : sentEmailMessage + askForCode;
						goAhead = false;
						try
						{
							ssoCode = Eu.Teltaza.MilleCommons.Utility.TopMostMessageBox.ShowInputBox(message, "Attenzione", MessageBoxButtons.OKCancel, "", "", -1, true, "", false).Trim();
							if (!string.IsNullOrWhiteSpace(ssoCode))
							{
								ssoAM.ChangePwd(ssoEmail, newPwd, ssoCode, WebProxy);
								success = true;
							}
							else
							{
								changePwdCanceled = true;
							}

						}
						catch (Exception ex)
						{
							if (ex.Message?.Contains("non è corretto") ?? false)
							{
								retryMessage = "ATTENZIONE! Codice di verifica errato." + newLine4 + sentEmailMessage;
								goAhead = true;
							}
							else if (ex.Message?.Contains("non è più valido") ?? false)
							{
								ssoAM.SendVerifyMail(ssoEmail, WebProxy);
								retryMessage = "ATTENZIONE! Codice di verifica scaduto.\n\nTi abbiamo inviato un'altra email\ncon un nuovo codice di verifica.." + newLine4;
								goAhead = true;
							}
							else if (ex.Message?.Contains("password does not comply with password complexity requirements") ?? false)
							{
								MessageBox.Show("La password inserita non è conforme ai criteri richiesti di complessità:" + Environment.NewLine + Environment.NewLine + MilleSSO.MSG_CREDENTIALS_REQUIREMENTS, "ATTENZIONE");
								goAhead = false;
							}
							else
								throw ex;
						}
					} while (goAhead);

					errMsg = string.Empty;
					if (changePwdCanceled)
						errMsg = MilleSSO.MSG_CHANGE_CLOUD_ABORTED;

					return success;
				}
			}
			catch (Exception ex)
			{
				serverReachable = false;
				LogHelper?.LogError($"Server non raggiungibile", ex);
				errMsg = "Cambio password fallito:" + Environment.NewLine + Environment.NewLine + "server non raggiungibile";
				return false;
			}
		}

		/// <summary>
		/// Runs the same code dialog as WEB_UpdatePasswordOnCloud but checks the code with
		/// CheckControlCode, then creates the online account from the user's name, tax code,
		/// password and email. success is reset before creation, so a confirmed code alone never
		/// counts. A complexity refusal returns false after showing the policy, which lets Signup
		/// reopen its form; any other error is shown, logged and returns false.
		/// </summary>
		internal static bool WEB_RegisterSsoUser(Beans.IUser user, string ssoEmail, string pwd)
		{
			bool success = false;

			string newLine = Environment.NewLine;
			string newLine2 = Environment.NewLine + Environment.NewLine;
			string newLine4 = Environment.NewLine + Environment.NewLine + "-------------------------------" + Environment.NewLine + Environment.NewLine;
			string sentEmailMessage = "Ti è stata inviata una email con un codice di verifica " + newLine + "all'indirizzo: " + ssoEmail + "." + newLine2;
			string askForCode = "Inserisci qui il codice ricevuto:";
			try
			{
				using (DAO_BASE.SSOAccountManager ssoAM = new DAO_BASE.SSOAccountManager(user.IdMw.IdStr))
				{
					ssoAM.SendVerifyMail(ssoEmail, WebProxy);
					// l'utente inserisce il codice di verifica
					string ssoCode = string.Empty;
					string retryMessage = string.Empty;
					bool signupCanceled = false;
					bool goAhead = false;
					do
					{
						string message = (goAhead) ? retryMessage + askForCode : sentEmailMessage + askForCode;
						goAhead = false;
						try
						{
							ssoCode = Eu.Teltaza.MilleCommons.Utility.TopMostMessageBox.ShowInputBox(message, "Attenzione", MessageBoxButtons.OKCancel, "", "", -1, true, "", false).Trim();
							if (!string.IsNullOrWhiteSpace(ssoCode))
							{
								ssoAM.CheckControlCode(ssoEmail, ssoCode, WebProxy);
								success = true;
							}
							else
							{
								signupCanceled = true;
							}
						}
						catch (Exception ex)
						{
							if (ex.Message?.Contains("non è corretto") ?? false)
							{
								retryMessage = "ATTENZIONE! Codice di verifica errato." + newLine4 + sentEmailMessage;
								goAhead = true;
							}
							else if (ex.Message?.Contains("non è più valido") ?? false)
							{
								ssoAM.SendVerifyMail(ssoEmail, WebProxy);
								retryMessage = "ATTENZIONE! Codice di verifica scaduto.\n\nTi abbiamo inviato un'altra email\ncon un nuovo codice di verifica.." + newLine4;
								goAhead = true;
							}
							else
								throw ex;
						}
					} while (goAhead);

					// A blank code sets signupCanceled and skips account creation, leaving success
					// false.
					if (!signupCanceled)
					{
						success = false;

						try
						{
							ssoAM.CreateUserAccount(user.Nome, user.CodiceFiscale, user.Cognome, pwd, ssoEmail, WebProxy);
							success = true;
						}
						catch (Exception ex)
						{
							if (ex.Message?.Contains("password does not comply with password complexity requirements") ?? false)
							{
								MessageBox.Show("La password inserita non è conforme ai criteri richiesti di complessità:" + Environment.NewLine + Environment.NewLine + MilleSSO.MSG_CREDENTIALS_REQUIREMENTS, "ATTENZIONE");
							}
							else
								throw ex;
						}
					}
				}
			}
			catch (Exception ex)
			{
				success = false;
				Eu.Teltaza.MilleCommons.Utility.TopMostMessageBox.Show("Ricevuto errore durante la registrazione dell'utente:" + Environment.NewLine + ex.Message, "Attenzione", MessageBoxButtons.OK);
				LogHelper?.LogError(ex.Message, ex);
			}

			return success;
		}

		/// <summary>
		/// Adds a successful CHANGE_PWD row for the user to log_accessi.
		/// </summary>
		internal static void DB_RegisterSavePasswordResult(Beans.IUser user)
		{
			MilleSSO.DB_InsertIntoTableLogAccessi(user, applicazione: "MILLE_SSO", operazione: "CHANGE_PWD", esito: "1", fail_code: null, descrizione: null);
		}
		/// <summary>
		/// On success: resets level to 0, stamps datalog, data_upd and time_last, and logs esito 1.
		/// On failure: raises level by one, logs esito 0 with code INVPWD, then sends failed-login
		/// emails as the elenco_tabelle flags say. Example: level 2 becomes 3 and the description
		/// reads "password errata(3)"; an unreadable level parses as 0 and becomes 1. Exceptions
		/// are logged and rethrown.
		/// </summary>
		internal static void DB_RegisterLoginResult(Beans.IUser user, AuthType authType, bool success, string emailForNotificationOfFailedLogin)
		{
			try
			{
				// Online attempts are logged as LOGIN_WEB and local ones as LOGIN.
				string operazione = (authType.Equals(AuthType.Cloud)) ? "LOGIN_WEB" : "LOGIN";
				using (var msd = new MilleBridge.MilleDbStorage(ConnectionParams))
				{
					if (success)
					{
						string sqlCmdText = $@"UPDATE users SET level = '0', datalog = {ToQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture))}, data_upd = {ToQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture))}, time_last = {ToQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture))} WHERE nomepass = {ToQuote(user.Username)}";
						msd.SqlExecute(sqlCmdText);
						DB_InsertIntoTableLogAccessi(user, applicazione: "MILLE_SSO", operazione: operazione, esito: "1", fail_code: null, descrizione: null);
					}
					else
					{
						int.TryParse(msd.ScalarExecute($@"SELECT level FROM users WHERE nomepass = {ToQuote(user.Username)}")?.ToString(), out int lastlevel);
						string sqlCmdText = $@"UPDATE users " +
							$@"SET level = '{lastlevel + 1}' " +
							$@", data_upd = {ToQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture))}" +
							$@", time_last = {ToQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture))}" +
							$@" WHERE nomepass = {ToQuote(user.Username)}";
						msd.SqlExecute(sqlCmdText);
						DB_InsertIntoTableLogAccessi(user, applicazione: "MILLE_SSO", operazione: operazione, esito: "0", descrizione: $@"password errata({(lastlevel + 1)})", fail_code: "INVPWD");

						// lettura dati dalla tabella: elenco_tabelle
						bool prv_mail_admin_choice = "1".Equals(msd.ScalarExecute(@"SELECT chiave1 FROM elenco_tabelle WHERE tabella = 'prv_mail_admin'")?.ToString());
						// Each notification is on only when its chiave1 is exactly "1"; the admin
						// mail also needs a non-blank address in adm_mail.
						bool prv_mail_utente_choice = "1".Equals(msd.ScalarExecute(@"SELECT chiave1 FROM elenco_tabelle WHERE tabella = 'prv_mail_utente'")?.ToString());
						string adm_mail_address = msd.ScalarExecute(@"SELECT chiave1 FROM elenco_tabelle WHERE tabella = 'adm_mail'")?.ToString();

						// invio email
						if (prv_mail_admin_choice && !string.IsNullOrWhiteSpace(adm_mail_address))
							SendEmailForNotificationOfFailedLogin(user, adm_mail_address);

						if (prv_mail_utente_choice)
						{
							// For users that are not no-cloud, the address used in the attempt is
							// preferred; otherwise the user's own Email is used when set.
							if (!string.IsNullOrWhiteSpace(emailForNotificationOfFailedLogin) && !user.IsNoCloud())
								SendEmailForNotificationOfFailedLogin(user, emailForNotificationOfFailedLogin);
							else if (!string.IsNullOrWhiteSpace(user.Email))
								SendEmailForNotificationOfFailedLogin(user, user.Email);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper?.LogError(ex.Message, ex);
				throw ex;
			}
		}

		/// <summary>
		/// Builds one INSERT with every value passed through ToQuote, so a null descrizione or
		/// fail_code is stored as an empty string rather than NULL. The machine identifier comes
		/// from the OPZIONI property mcchn_idntfctr and the computer name from Environment. Errors
		/// are logged and rethrown.
		/// </summary>
		internal static void DB_InsertIntoTableLogAccessi(Beans.IUser user, string applicazione, string operazione, string esito, string descrizione, string fail_code)
		{
			try
			{
				using (var msd = new MilleBridge.MilleDbStorage(ConnectionParams))
				{
					string idntfctrHardware = (string)ManagerProxy.getInstance().PropertiesManager.getResourceForNation("OPZIONI", "mcchn_idntfctr");
					string computerName = Environment.MachineName;
					string sqlCmdText = $@"INSERT INTO log_accessi (userid, cognome, nome, cf, esito, macchina_id, nome_computer, operazione, descrizione, fail_code, applicazione) VALUES (" +
						ToQuote(user.IdMw.IdStr) + ", " +
						ToQuote(user.Cognome) + ", " +
						ToQuote(user.Nome) + ", " +
						ToQuote(user.CodiceFiscale) + ", " +
						ToQuote(esito) + ", " +
						ToQuote(idntfctrHardware) + ", " +
						ToQuote(computerName) + ", " +
						ToQuote(operazione) + ", " +
						ToQuote(descrizione) + ", " +
						ToQuote(fail_code) + ", " +
						ToQuote(applicazione) +
						")";
					msd.SqlExecute(sqlCmdText);
				}
			}
			catch (Exception ex)
			{
				LogHelper?.LogError(ex.Message, ex);
				throw ex;
			}
		}

		/// <summary>
		/// Applies only to users that are not no-cloud; no-cloud users always pass. The attempt,
		/// renewal and inactivity checks run in that order, and the first refusal's message becomes
		/// errMsg. warnMsg collects the messages of the checks that passed, one per line, but both
		/// calls in this class discard it.
		/// </summary>
		private static bool DB_DoLoginChecks(Beans.IUser user, out string errMsg, out string warnMsg)
		{
			errMsg = warnMsg = string.Empty;
			if (!user.IsNoCloud())
			{
				if (!MilleSSO.DB_CheckMaxAttemps(user, out string checkAttempMsg))
				{
					errMsg = checkAttempMsg;
					return false;
				}

				warnMsg = warnMsg + Environment.NewLine + checkAttempMsg;

				if (!MilleSSO.DB_CheckRenewPassword(user, out string checkRenewMsg))
				{
					errMsg = checkRenewMsg;
					return false;
				}

				warnMsg = warnMsg + Environment.NewLine + checkRenewMsg;

				if (!MilleSSO.DB_CheckInactiveUser(user, out string checkInactiveMsg))
				{
					errMsg = checkInactiveMsg;
					return false;
				}

				warnMsg = warnMsg + Environment.NewLine + checkInactiveMsg;
			}

			return true;
		}

		/// <summary>
		/// Enforced only when prv_disabilita_utente is "1" and prv_max_tentativi parses to a
		/// positive limit. Example: with a limit of 5, level 3 passes with MSG_PASSWORD_LAST_TRY,
		/// level 5 or more is refused with MSG_PASSWORD_BLOCKED, and other levels pass silently.
		/// Errors are logged and leave the user allowed.
		/// </summary>
		internal static bool DB_CheckMaxAttemps(Beans.IUser user, out string retMsg)
		{
			retMsg = null;
			bool isValid = true;
			try
			{
				using (var msd = new MilleBridge.MilleDbStorage(ConnectionParams))
				{
					// lettura dati dalla tabella: elenco_tabelle
					string prv_disabilita_utente_choice = msd.ScalarExecute(@"SELECT chiave1 FROM elenco_tabelle WHERE tabella = 'prv_disabilita_utente'")?.ToString();
					if (prv_disabilita_utente_choice == "1")
					{
						bool success = int.TryParse(msd.ScalarExecute(@"SELECT chiave1 FROM elenco_tabelle WHERE tabella = 'prv_max_tentativi'")?.ToString(), out int maxLevelAttempts);
						if (success && maxLevelAttempts > 0)
						{
							// lettura dati dalla tabella: users
							int.TryParse(msd.ScalarExecute($@"SELECT level FROM users WHERE nomepass = {ToQuote(user.Username)}")?.ToString(), out int lastlevel);
							if (lastlevel > 0 && lastlevel == (maxLevelAttempts - 2))
							{
								// ultimo tentativo rimasto
								isValid = true;
								retMsg = MilleSSO.MSG_PASSWORD_LAST_TRY;
							}
							else if (lastlevel >= maxLevelAttempts)
							{
								// troppi tentativi: utenza bloccata
								isValid = false;
								retMsg = MilleSSO.MSG_PASSWORD_BLOCKED;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper?.LogError(ex.Message, ex);
			}
			return isValid;
		}

		/// <summary>
		/// Uses the user's durata_pwd; a zero, negative or unparsable value means no expiry.
		/// Example: with durata_pwd 90, a datapass 90 or more days old refuses the login with
		/// MSG_PASSWORD_TO_RENEW. A missing datapass makes the DateTime cast throw, which is logged
		/// and leaves the user allowed.
		/// </summary>
		internal static bool DB_CheckRenewPassword(Beans.IUser user, out string retMsg)
		{
			retMsg = null;
			bool isValid = true;

			try
			{
				using (var msd = new MilleBridge.MilleDbStorage(ConnectionParams))
				{
					// si usa il valore di durata_pwd di users (al posto di quello di prv_max_giorni_pwd)
					if (int.TryParse(msd.ScalarExecute($@"SELECT durata_pwd FROM users WHERE nomepass = {ToQuote(user.Username)}")?.ToString(), out int days) && days > 0)
					{
						DateTime lastpassDateTime = (DateTime)msd.ScalarExecute($@"SELECT datapass FROM users WHERE nomepass = {ToQuote(user.Username)}");
						if ((DateTime.Now - lastpassDateTime).TotalDays >= days)
						{
							isValid = false;
							retMsg = MilleSSO.MSG_PASSWORD_TO_RENEW;
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper?.LogError(ex.Message, ex);
			}
			return isValid;
		}

		/// <summary>
		/// Compares datalog, which is stamped on successful logins and password saves, against
		/// DAYS_FOR_INACTIVITY: 180 days or more refuses the login with MSG_INACTIVE_USER. As with
		/// the renewal check, a missing value is logged and the user is allowed.
		/// </summary>
		internal static bool DB_CheckInactiveUser(Beans.IUser user, out string retMsg)
		{
			retMsg = null;
			bool isValid = true;
			try
			{
				using (var msd = new MilleBridge.MilleDbStorage(ConnectionParams))
				{
					DateTime datalogDateTime = (DateTime)msd.ScalarExecute($@"SELECT datalog FROM users WHERE nomepass = {ToQuote(user.Username)}");
					if ((DateTime.Now - datalogDateTime).TotalDays >= DAYS_FOR_INACTIVITY)
					{
						isValid = false;
						retMsg = MilleSSO.MSG_INACTIVE_USER;
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper?.LogError(ex.Message, ex);
			}
			return isValid;
		}

		/// <summary>
		/// Asks the service whether an account exists for the user's tax code; any error is logged
		/// and read as no account.
		/// </summary>
		internal static bool WEB_ExistsSsoEmailOnCloud(Beans.IUser user)
		{
			try
			{
				using (DAO_BASE.SSOAccountManager ssoAM = new DAO_BASE.SSOAccountManager(user.IdMw.IdStr))
				{
					return ssoAM.ExistAccountForCF(user.CodiceFiscale, WebProxy);
				}
			}
			catch (Exception ex)
			{
				LogHelper?.LogError("ssoAM.ExistAccountForCF() non raggiungibile: proseguo con l'autenticazione locale", ex);
				return false;
			}
		}

		private static void GetFileInfo(string fileName, out string mwVersion, out string mwDate, out string mwCopyright)
		{
			FileVersionInfo info = FileVersionInfo.GetVersionInfo(fileName);
			mwVersion = string.Format("{0}.{1}.{2}", info.FileMajorPart, info.FileMinorPart, info.FileBuildPart);
			mwDate = info.FilePrivatePart == 0 ? string.Empty : $" - {new DateTime(2010, 1, 1).AddDays(info.FilePrivatePart).ToString("d MMMM yyyy")}";
			mwCopyright = string.Format("© Esempio Software S.p.A. 1997-{0}", DateTime.Now.Year);
		}

		/// <summary>
		/// Formats the name in the SurnameComma layout, then adds the username in parentheses after
		/// five spaces and, for inactive users, an INATTIVO marker; used in the failed-login email
		/// body.
		/// </summary>
		internal static string GetFullNameToDisplay(Beans.IUser user)
		{
			string inactiveString = user.IsInactive() ? "     INATTIVO" : string.Empty;
			string formattedFullName = Eu.Teltaza.MilleCommons.Utility.MilleUtils.GetFormattedFullName(user.Nome, user.Cognome, Eu.Teltaza.MilleCommons.Utility.MilleUtils.FullNameFormat.SurnameComma);
			return $"{formattedFullName}     ({user.Username})" + inactiveString;
		}

		/// <summary>
		/// Wraps a value in single quotes and doubles any quote inside, for the SQL text built in
		/// this class. Example: O'Neil becomes 'O''Neil', and null becomes '' (an empty string
		/// literal).
		/// </summary>
		private static string ToQuote(string stringToQuote)
		{
			return "'" + stringToQuote?.Replace("'", "''") + "'";
		}

		/// <summary>
		/// Sends the failed-login notice through MailManager, with the user's tax code and region
		/// as mail properties and "MilleSSO" as mail type; the body starts with the current time.
		/// Exceptions are logged and rethrown, so they surface through DB_RegisterLoginResult.
		/// </summary>
		private static void SendEmailForNotificationOfFailedLogin(Beans.IUser user, string to)
		{
			try
			{
				Utility.SMTPEmail.MailProperties mailProperties = new Utility.SMTPEmail.MailProperties()
				{
					Practitioner = user.CodiceFiscale,
					Country = user.CodiceRegione,
					KeyValues = new Dictionary<string, string>() { { "mail_type", "MilleSSO" } }
				};
				DAO_BASE.MailManager.SendEmailSSL(string.Empty, to, "Millewin: Tentativo di accesso", string.Empty, $"{DateTime.Now.ToString("yyyy-MM-dd H:mm:ss")} - Tentativo fallito di accesso in MILLEWIN da parte di {GetFullNameToDisplay(user)}", string.Empty, mailProperties, WebProxy);
			}
			catch (Exception ex)
			{
				LogHelper?.LogError(ex.Message, ex);
				throw ex;
			}
		}
		#endregion Recupero dati Database

		#region Helpers & MD5 function		
		/// <summary>
		/// Only local passwords are checked here, for a minimum of 8 characters; an online password
		/// always passes and is judged by the service when it is applied.
		/// </summary>
		internal static bool CheckPasswordStrength(Beans.IUser currentUser, string ssoEmail, string password, out string failMessage)
		{
			failMessage = string.Empty;

			// per l'autenticazione locale la nuova password deve essere lunga almeno 8 caratteri
			if (string.IsNullOrWhiteSpace(ssoEmail) || currentUser.IsNoCloud())
			{
				if (password.Length < 8)
				{
					failMessage = MSG_CHECK_PWD_TOO_SHORT;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// effettua il controllo preliminare sul campo password del login
		/// </summary>
		/// <param name="pwdField"></param>
		/// <returns></returns>
		internal static bool DoChecksOnLogin(string pwdField)
		{
			bool success = false;
			// Whitespace-only input counts as empty and is refused with MSG_CHECK_PWD_FIELD_EMPTY.
			if (string.IsNullOrWhiteSpace(pwdField))
			{
				MessageBox.Show(MilleSSO.MSG_CHECK_PWD_FIELD_EMPTY, "Attenzione!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				success = true;
			}
			return success;
		}

		/// <summary>
		/// Effettua i seguenti controlli 
		///  - nuova pwd non uguale a quella vecchia (escluso il reset)
		///  - lunghezza minima della nuova password per l'autenticazione locale
		///  - nuova pwd e ripetiz password devono coincidere
		///  - campi valorizzati
		/// </summary>
		/// <param name="currentUser"></param>
		/// <param name="ssoEmail"></param>
		/// <param name="reset"></param>
		/// <param name="oldPwdField"></param>
		/// <param name="newPwdField"></param>
		/// <param name="rptPwdField"></param>
		/// <returns></returns>
		internal static bool DoChecksOnChangeOrResetPassword(
			Beans.IUser currentUser,
			string ssoEmail,
			bool reset,
			string oldPwdField,
			string newPwdField,
			string rptPwdField
			)
		{
			// The checks run in else-if order and stop at the first failure with one message box.
			// Because the emptiness test comes last, empty fields are often caught earlier: by the
			// same-as-old test when both are empty, or by the length test for local users.
			// Example: a reset with new and repeated "abc" for a local user fails on length before
			// the match is checked.
			bool success = false;
			if (!reset && newPwdField.Equals(oldPwdField))
			{
				MessageBox.Show(MilleSSO.MSG_CHECK_PWD_SAME, "Attenzione!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (!CheckPasswordStrength(currentUser, ssoEmail, newPwdField, out string failMessage))
			{
				MessageBox.Show(failMessage, "Attenzione!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (!newPwdField.Equals(rptPwdField))
			{
				MessageBox.Show(MilleSSO.MSG_CHECK_PWD_NOT_SAME, "Attenzione!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (string.IsNullOrWhiteSpace(oldPwdField) || string.IsNullOrWhiteSpace(newPwdField) || string.IsNullOrWhiteSpace(rptPwdField))
			{
				MessageBox.Show(MilleSSO.MSG_CHECK_ONE_FIELD_EMPTY, "Attenzione!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				success = true;
			}
			return success;
		}

		/// <summary>
		/// Hashes the string's bytes in Encoding.Default and returns 32 uppercase hex digits, two
		/// per byte of the 16-byte digest. Callers compare the result with the stored hash in upper
		/// case.
		/// </summary>
		public static string DoMd5(string pwdToSave)
		{
			using (var md5 = MD5.Create())
			{
				byte[] computedHash = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(pwdToSave));
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				for (int i = 0; i < computedHash.Length; i++)
				{
					sb.Append(computedHash[i].ToString("X2"));
				}

				return sb.ToString();
			}
		}
		#endregion Helpers & MD5 function
	}
}
