/*
 * Drives the MilleSSO login entry point, and its Signup and RefreshToken calls, through the real
 * WinForms dialogs, as a host would. Each test scripts the dialogs with Ui steps, one step per
 * dialog that comes to the top, in the order the dialogs appear. It then checks the text the call
 * returns, the users and log_accessi rows, the mails left in the outbox and the sign-in service's
 * account file. Every test starts from the TestBase state: only mrossi exists and the service is
 * unreachable until Online is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static MilleSSO.Tests.Ui;

namespace MilleSSO.Tests
{
    /// <summary>What a host and its users do, one test each, run as the example host runs it.</summary>
    public class HostRunTests : TestBase
    {

        [Fact]
        public void LocalLoginListsUsersRefusesEmptyAndWrongPasswordsAndLogsIn()
        {
            AddUser("ADMIN", "admin", "x", "UtenteCustomer", "CF0");
            // Two hundred days since the last login makes this Medico inactive, so the right
            // password still gets the "inattivo" message.
            AddUser("MED02", "abianchi", "x", "Medico", "CF2", daysSinceLogin: 200);
            AddUser("OPER1", "operatore", "x", "Operatore", "CF3");
            Sql("INSERT INTO elenco_tabelle VALUES ('prv_disabilita_utente', '1'), ('prv_max_tentativi', '3')");
            Sql("UPDATE users SET level = 3 WHERE userid = 'ADMIN'");
            new DAO.Millewin.PropertiesManager().setResourceForNation("", "ultimo_utente", "mrossi");
            string[] items = null;
            string result = RunLogin(false,
                On("LoginForm", form =>
                {
                    // The items are read before OK is pressed with an empty password, which gives
                    // the first "Valorizzare il campo password" message.
                    items = ((ComboBox)form.Field("userComboBox")).Items.Cast<string>().ToArray();
                    Assert.Equal("MED01", ((Beans.IUser)form.Field("selectedUser")).IdMw.IdStr);
                    form.Press("okButton");
                }),
                Message("Valorizzare il campo password"),
                Login("mrossi", "wrong"),
                Message("Password errata"),
                Login("admin", "x"), Message("Troppi tentativi"),
                Login("abianchi", "x"), Message("inattivo"),
                Login("mrossi", "ROSSI2026"));

            // Each item reads like "Rossi, Mario     (admin)", so splitting on the parentheses
            // leaves the username at index 1. Only these three users are listed, in this order,
            // and the operatore account is not among them.
            Assert.Equal(new[] { "admin", "mrossi", "abianchi" }, items.Select(i => i.Split('(', ')')[1]).ToArray());
            // The inactive user's entry carries the INATTIVO suffix in the same format that
            // GetFullNameToDisplay returns.
            Assert.EndsWith("INATTIVO", items[2]);
            // the right password of a blocked or inactive user leaves them so
            Assert.Equal(3, Sql("SELECT level FROM users WHERE userid = 'ADMIN'"));
            // abianchi stays inactive, as the comment above describes for blocked or inactive
            // users.
            Assert.True(User("abianchi").IsInactive());
            // The token lines are empty because the sign-in service was never made reachable, so
            // the login is local only.
            Assert.Equal(string.Join(Environment.NewLine, "Login", "userid=MED01", "username=mrossi", "password=ROSSI2026", "SSOToken=", "SSORefreshToken=", "executedAction=Login"), result);
            // There are two rows: the "wrong" attempt and the final success. The empty-password
            // refusal adds no row. The older of the two rows is the failure, with esito '0'.
            Assert.Equal(2L, Sql("SELECT count(*) FROM log_accessi WHERE userid = 'MED01'"));
            Assert.Equal("0", Sql("SELECT esito FROM log_accessi WHERE userid = 'MED01' ORDER BY id LIMIT 1"));
        }

        [Fact]
        public void OnlineLoginGetsTheTokenFromTheService()
        {
            // The service is reachable and holds an account for Mario Rossi whose password differs
            // from the local rossi2026.
            Online("Rossi#2026");
            // The email_sso option links MED01 to the online account, so its password is checked
            // online.
            Sql("INSERT INTO user_opzioni VALUES ('MED01', 'email_sso', @p0)", Email);
            // This setting turns on the notice mail to the user after a failed login.
            Sql("INSERT INTO elenco_tabelle VALUES ('prv_mail_utente', '1')");
            // the outbox is a file, so the mail server refuses the notice of the failed login
            Environment.SetEnvironmentVariable("MILLESSO_OUTBOX", typeof(MilleSSO).Assembly.Location);
            string result = RunLogin(false, Login("mrossi", "wrong"), Message("Password errata"), Login("mrossi", "Rossi#2026"));
            // Each token is 32 word characters, issued by the online login.
            Assert.Matches("SSOToken=\\w{32}\r?\nSSORefreshToken=\\w{32}\r?\nexecutedAction=Login$", result);
            // After an online login, the local hash becomes MD5 of the upper-cased online
            // password, the same form AddUser stores for flag 'C'.
            Assert.Equal(MilleSSO.DoMd5("ROSSI#2026"), Sql("SELECT parola FROM users"));
        }

        [Fact]
        public void FirstLoginRegistersTheOnlineAccount()
        {
            // The service is reachable but holds no account, so the first login opens the signup
            // dialog.
            Online();
            // The signup step gives an email but no code. The input box then asks for "codice",
            // and Code is read lazily from the mail sent in between.
            string result = RunLogin(false, Login("mrossi", "rossi2026"), Signup(Email, null, "Nuova#2026"), Input("codice", () => Code));
            Assert.Matches("password=Nuova#2026\r?\nSSOToken=\\w{32}\r?\nSSORefreshToken=\\w{32}\r?\nexecutedAction=Signup$", result);
            Assert.True(AccountHasPassword("Nuova#2026"));
            Assert.Equal(Email, Sql("SELECT valore FROM user_opzioni WHERE opzione = 'email_sso'"));
        }

        [Fact]
        public void ChangePasswordFromTheDialogStoresTheNewOneLocally()
        {
            Online();
            // The constraint makes any update of parola fail unless it still equals the hash of
            // ROSSI2026. The first change therefore fails, and the form is shown again. The second
            // step drops the constraint and fills the panel again.
            string result = RunLogin(false,
                On("LoginForm", form => { Sql("ALTER TABLE users ADD CONSTRAINT unchanged CHECK (parola = upper(md5('ROSSI2026')))"); form.Press("changePasswordButton"); Fill(form, "rossi2026", "nuova2026"); }),
                Message("Cambio password fallito"),
                On("LoginForm", form => { Sql("ALTER TABLE users DROP CONSTRAINT unchanged"); Fill(form, "rossi2026", "nuova2026"); }),
                Message("Cambio password effettuato"));
            // The token lines stay empty because the service has no account for this user.
            Assert.EndsWith("password=nuova2026" + Environment.NewLine + "SSOToken=" + Environment.NewLine + "SSORefreshToken=" + Environment.NewLine + "executedAction=ChangePassword", result);
            Assert.Equal(MilleSSO.DoMd5("NUOVA2026"), Sql("SELECT parola FROM users"));
            // The newest log row records the change as CHANGE_PWD.
            Assert.Equal("CHANGE_PWD", Sql("SELECT operazione FROM log_accessi ORDER BY id DESC LIMIT 1"));
        }

        [Fact]
        public void ProvisionalPasswordIsRenewedAtLogin()
        {
            // Putting the tax code in the no-cloud list keeps the sign-in service out of this
            // login.
            NoCloud(Cf);
            // Flag 'S' stores the password as plain text and marks it provisional.
            Sql("UPDATE users SET parola = 'provvisoria', provvisoria_pwd = 'S'");
            // Answering Yes to the "rinnovata" message opens the change panel on the LoginForm.
            string result = RunLogin(false, Login("mrossi", "provvisoria"), Message("rinnovata", DialogResult.Yes),
                On("LoginForm", form => Fill(form, "provvisoria", "nuova2026")), Message("Cambio password effettuato"));
            Assert.EndsWith("executedAction=ChangePassword", result);
            // After the renewal, the flag is 'C', meaning an MD5 of the upper-cased password.
            Assert.Equal("C", Sql("SELECT provvisoria_pwd FROM users"));
        }

        [Fact]
        public void ResetPasswordSetsTheNewPasswordOnlineAndLocally()
        {
            Online("Rossi#2026");
            // The link handler is private, so it is called by reflection with null sender and
            // arguments. The Signup step then reads Code only once the reset mail has been
            // written.
            string result = RunLogin(false, On("LoginForm", form => form.Invoke("ResetPasswordLink_LinkClicked")),
                Signup(null, () => Code, "Nuova#2027"), Message("Cambio password effettuato"));
            Assert.Matches("password=Nuova#2027\r?\nSSOToken=\\w{32}\r?\nSSORefreshToken=\\w{32}\r?\nexecutedAction=ResetPassword$", result);
            Assert.True(AccountHasPassword("Nuova#2027"));
            Assert.Equal(MilleSSO.DoMd5("NUOVA#2027"), Sql("SELECT parola FROM users"));
        }

        [Fact]
        public void HelpDeskAndActivationCodesAreReturnedUnlessLoginOnly()
        {
            // Without loginOnly, each of these buttons ends the login and returns its own name.
            Assert.Equal("HelpDesk", RunLogin(false, On("LoginForm", form => form.Press("helpDeskButton"))));
            Assert.Equal("ActivationCodes", RunLogin(false, On("LoginForm", form => form.Press("activationCodesButton"))));
            // With loginOnly, activation codes are refused with the "solo con Millewin" message.
            // The LoginForm comes back and is then cancelled.
            Assert.Equal("Abort", RunLogin(true, On("LoginForm", form => form.Press("activationCodesButton")),
                Message("solo con Millewin"), On("LoginForm", form => form.Press("cancelButton"))));
        }

        [Fact]
        public void CancelAndTheCloseBoxAbort()
        {
            Assert.Equal("Abort", RunLogin(false, On("LoginForm", form => form.Press("cancelButton"))));
            // Closing the form with the close box aborts even after a failed attempt.
            Assert.Equal("Abort", RunLogin(false, Login("mrossi", "wrong"), Message("Password errata"), On("LoginForm", form => form.Close())));
        }

        [Fact]
        public void HostSignupCreatesTheAccount()
        {
            Online();
            string errMsg = null;
            // Signup is called directly. It returns the new password and sets errMsg to an empty
            // string on success.
            string password = Ui.Run(() => sso.Signup(User("mrossi"), out errMsg), Signup(Email, null, "Nuova#2026"), Input("codice", () => Code));
            Assert.Equal("Nuova#2026", password);
            Assert.Equal("", errMsg);
            Assert.True(AccountHasPassword("Nuova#2026"));
        }

        [Fact]
        public void RefreshTokenRenewsSilentlyOrAsksThePassword()
        {
            Online("Rossi#2026");
            Sql("INSERT INTO user_opzioni VALUES ('MED01', 'email_sso', @p0)", Email);
            // This online login leaves both an access token and a refresh token on sso.
            RunLogin(false, Login("mrossi", "Rossi#2026"));
            string first = sso.SSOTokenValue;
            // With true, the refresh token gets a new access token without a dialog, and it
            // differs from the first one.
            Assert.Matches("^\\w{32}$", sso.RefreshToken(true));
            Assert.NotEqual(first, sso.SSOTokenValue);
            // Deleting the service's .refresh files revokes the stored refresh token.
            foreach (string revoked in Directory.GetFiles(Path.Combine(folder, "sso"), "*.refresh"))
                File.Delete(revoked);
            // With the refresh token revoked, RefreshToken(false) asks for the password in an
            // input box whose prompt names the email.
            string token = Ui.Run(() => sso.RefreshToken(false), Input(Email, () => "Rossi#2026"));
            Assert.Matches("^\\w{32}$", token);
            Assert.Equal(token, sso.SSOTokenValue);
            Assert.Matches("^\\w{32}$", sso.SSORefreshTokenValue);
        }

        [Fact]
        public void FailedLoginIsMailedToTheAdministratorAndTheUser()
        {
            // Turning on both mail options and setting an administrator address makes one failed
            // login send two mails.
            Sql("INSERT INTO elenco_tabelle VALUES ('prv_mail_admin', '1'), ('adm_mail', 'admin@example.org'), ('prv_mail_utente', '1')");
            RunLogin(false, Login("mrossi", "wrong"), Message("Password errata"), On("LoginForm", form => form.Close()));
            Assert.Equal(2, Mails.Length);
            // Mails are ordered by file name, so Contains is used rather than fixed positions.
            Assert.Contains(Mails, m => m.Contains("To: admin@example.org") && m.Contains("Tentativo fallito di accesso in MILLEWIN da parte di Rossi, Mario"));
            Assert.Contains(Mails, m => m.Contains("To: " + Email));
        }

        [Fact]
        public void NoCloudUserLogsInLocallyWithoutRegistration()
        {
            Online();
            // The list is separated by semicolons. Because mrossi's tax code is in it, he logs in
            // locally with no signup dialog even though the service is reachable.
            NoCloud("AAA;" + Cf);
            Assert.EndsWith("SSOToken=" + Environment.NewLine + "SSORefreshToken=" + Environment.NewLine + "executedAction=Login", RunLogin(false, Login("mrossi", "rossi2026")));
            // No registration mail and no verification mail are written.
            Assert.Empty(Mails);
        }
    }
}
