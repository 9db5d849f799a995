// Stand-ins for the host's DAO_BASE services.
// MailManager: the mail server; each mail lands as a file in the outbox folder named by the setting
// MILLESSO_OUTBOX (by default millesso-outbox in the temporary folder).
// SSOAccountManager: the online sign-in service; it keeps the accounts, the pending verification
// codes and the refresh tokens as files in the folder named by the setting MILLESSO_SSO_DIR. With the
// setting unset every call throws, as an unreachable server does.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Eu.Teltaza.MilleCommons.Utility;

namespace DAO_BASE
{
    public static class MailManager
    {
        public static void SendEmailSSL(string from, string to, string subject, string cc, string body, string attachment, Utility.SMTPEmail.MailProperties mailProperties, WebProxy proxy)
        {
            string outbox = Environment.GetEnvironmentVariable("MILLESSO_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "millesso-outbox");
            Directory.CreateDirectory(outbox);
            string[] headers = { "From: " + from, "To: " + to, "Cc: " + cc, "Subject: " + subject, "Attachment: " + attachment,
                "X-Practitioner: " + mailProperties?.Practitioner, "X-Country: " + mailProperties?.Country };
            File.WriteAllText(Path.Combine(outbox, $"{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml"),
                string.Join(Environment.NewLine, headers.Concat(mailProperties?.KeyValues?.Select(kv => "X-" + kv.Key + ": " + kv.Value) ?? new string[0])) + Environment.NewLine + Environment.NewLine + body);
        }
    }

    public class SSOUserAccount
    {
        public string Username { get; set; }
        public string CodiceFiscale { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Password { get; set; }
    }

    public class SSOAccountManager : IDisposable
    {
        public enum CachingMode
        {
            Milleserver
        }

        private const string INVALID_CREDENTIALS = "The username or password provided in the request are invalid.";
        public SSOAccountManager(string userId)
        {
        }

        private static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("MILLESSO_SSO_DIR");
                if (string.IsNullOrWhiteSpace(folder))
                    throw new WebException("Servizio di accesso online non raggiungibile", WebExceptionStatus.ConnectFailure);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static string PathOf(string email, string kind) => Path.Combine(Folder, email.Trim().ToLowerInvariant() + kind);

        public string GetAccessTokenByUserAndPwd(string email, string pwd, CachingMode mode, ref string refreshToken)
        {
            SSOUserAccount account = ReadAccount(PathOf(email, ".account"));
            if (account == null || account.Password != pwd)
                throw new WebException("Autenticazione online fallita", new Exception(INVALID_CREDENTIALS));
            return IssueTokens(account.Username, ref refreshToken);
        }

        public string GetAccessTokenSilent(CachingMode mode, ref string refreshToken)
        {
            string refreshPath = Path.Combine(Folder, refreshToken + ".refresh");
            if (string.IsNullOrWhiteSpace(refreshToken) || !File.Exists(refreshPath))
            {
                refreshToken = null;
                return null;
            }
            string email = File.ReadAllText(refreshPath);
            File.Delete(refreshPath);
            return IssueTokens(email, ref refreshToken);
        }

        /// <summary>Asks the account's password in an input box; a cancelled box gives no token.</summary>
        public string GetAccessTokenInteractiveByUsername(ref string email, string cf, IntPtr parentHandle, CachingMode mode, ref string refreshToken)
        {
            if (string.IsNullOrWhiteSpace(email))
                email = GetUserAccount(cf, null)?.Username;
            if (string.IsNullOrWhiteSpace(email))
                throw new WebException("Nessun account online per il codice fiscale " + cf);
            string pwd = TopMostMessageBox.ShowInputBox("Password dell'account " + email + ":", "Accesso online", MessageBoxButtons.OKCancel, "", "", -1, true, "", true);
            return string.IsNullOrEmpty(pwd) ? null : GetAccessTokenByUserAndPwd(email, pwd, mode, ref refreshToken);
        }

        public SSOUserAccount GetUserAccount(string cf, WebProxy proxy)
        {
            return Directory.GetFiles(Folder, "*.account").Select(ReadAccount).FirstOrDefault(a => string.Equals(a.CodiceFiscale, cf, StringComparison.OrdinalIgnoreCase));
        }

        public bool ExistAccountForCF(string cf, WebProxy proxy)
        {
            return GetUserAccount(cf, proxy) != null;
        }

        /// <summary>Mails a new verification code, valid for MILLESSO_SSO_CODE_MINUTES minutes (10 by default).</summary>
        public void SendVerifyMail(string email, WebProxy proxy)
        {
            string code = new Random().Next(100000, 1000000).ToString();
            int minutes = int.TryParse(Environment.GetEnvironmentVariable("MILLESSO_SSO_CODE_MINUTES"), out int m) ? m : 10;
            File.WriteAllLines(PathOf(email, ".code"), new[] { code, DateTime.UtcNow.AddMinutes(minutes).Ticks.ToString() });
            MailManager.SendEmailSSL(string.Empty, email, "Codice di verifica", string.Empty, "Il tuo codice di verifica è: " + code, string.Empty, null, proxy);
        }

        public void CheckControlCode(string email, string code, WebProxy proxy)
        {
            string[] pending = File.Exists(PathOf(email, ".code")) ? File.ReadAllLines(PathOf(email, ".code")) : null;
            if (pending == null || DateTime.UtcNow.Ticks > long.Parse(pending[1]))
                throw new WebException("Il codice di verifica non è più valido");
            if (pending[0] != code)
                throw new WebException("Il codice di verifica non è corretto");
        }

        public void ChangePwd(string email, string newPwd, string code, WebProxy proxy)
        {
            CheckControlCode(email, code, proxy);
            SSOUserAccount account = ReadAccount(PathOf(email, ".account")) ?? throw new WebException("Account online inesistente: " + email);
            CheckComplexity(newPwd);
            account.Password = newPwd;
            WriteAccount(account);
            File.Delete(PathOf(email, ".code"));
        }

        public void CreateUserAccount(string nome, string cf, string cognome, string pwd, string email, WebProxy proxy)
        {
            if (File.Exists(PathOf(email, ".account")))
                throw new WebException("Esiste già un account online per " + email);
            CheckComplexity(pwd);
            WriteAccount(new SSOUserAccount { Username = email.Trim(), CodiceFiscale = cf, Nome = nome, Cognome = cognome, Password = pwd });
            File.Delete(PathOf(email, ".code"));
        }

        public void Dispose()
        {
        }

        // at least 8 characters with an upper-case letter, a lower-case letter, a digit and a special character
        private static void CheckComplexity(string pwd)
        {
            if (pwd == null || pwd.Length < 8 || !pwd.Any(char.IsUpper) || !pwd.Any(char.IsLower) || !pwd.Any(char.IsDigit) || pwd.All(char.IsLetterOrDigit))
                throw new WebException("The password does not comply with password complexity requirements.");
        }

        private string IssueTokens(string email, ref string refreshToken)
        {
            refreshToken = Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(Folder, refreshToken + ".refresh"), email);
            return Guid.NewGuid().ToString("N");
        }

        private static SSOUserAccount ReadAccount(string path)
        {
            if (!File.Exists(path))
                return null;
            string[] lines = File.ReadAllLines(path);
            return new SSOUserAccount { Username = lines[0], CodiceFiscale = lines[1], Nome = lines[2], Cognome = lines[3], Password = lines[4] };
        }

        private static void WriteAccount(SSOUserAccount account)
        {
            File.WriteAllLines(PathOf(account.Username, ".account"), new[] { account.Username, account.CodiceFiscale, account.Nome, account.Cognome, account.Password });
        }
    }
}
