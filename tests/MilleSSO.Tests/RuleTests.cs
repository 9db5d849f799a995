/*
 * Calls MilleSSO's static checks one rule at a time: password verification and the failure count,
 * the stored password flag, choosing between the online and the local password, the change and
 * reset field checks, maximum attempts, renewal, inactivity and the no-cloud list. Later tests
 * cover the dialog branches of online change, registration and reset. Checks that show dialogs run
 * under Ui.Run, so each expected message is played and any other dialog fails the test.
 */
using System;
using System.Windows.Forms;
using Xunit;
using static MilleSSO.Tests.Ui;

namespace MilleSSO.Tests
{
    /// <summary>The rules and branches that those runs rest on.</summary>
    public class RuleTests : TestBase
    {
        [Fact]
        public void VerifyPasswordChecksTheDatabaseAndCountsFailures()
        {
            // A wrong local password raises level from 0 to 1 and logs the failure with its
            // running count, "password errata(1)".
            Assert.False(MilleSSO.VerifyPassword(User("mrossi"), "", "mrossi", "wrong", out AuthType authType, out string errMsg));
            Assert.Equal(AuthType.Local, authType);
            Assert.Equal("Password errata", errMsg);
            Assert.Equal(1, Sql("SELECT level FROM users"));
            Assert.Equal("password errata(1)", Sql("SELECT descrizione FROM log_accessi WHERE fail_code = 'INVPWD'"));
            // The right password sets level back to 0.
            Assert.True(MilleSSO.VerifyPassword(User("mrossi"), "", "mrossi", "rossi2026", out _, out errMsg));
            Assert.Equal(0, Sql("SELECT level FROM users"));
        }

        [Theory]
        [InlineData('C', "ROSSI2026", true)]
        [InlineData('c', "ROSSI2026", false)]
        [InlineData('c', "rossi2026", true)]
        [InlineData('S', "ROSSI2026", true)]
        public void LocalPasswordFollowsItsStoredFlag(char flag, string typed, bool valid)
        {
            // The default user is replaced by one stored with the given flag.
            Sql("TRUNCATE users");
            AddUser("MED01", "mrossi", "rossi2026", "Medico", Cf, flag);
            // With 'C' the typed text is upper-cased before hashing, so ROSSI2026 matches. With
            // 'c' the hash is of the text as typed, so only rossi2026 matches. With 'S' the plain
            // text rossi2026 still accepts ROSSI2026, so case is ignored.
            Assert.Equal(valid, MilleSSO.VerifyPassword_LOCAL(User("mrossi"), "", typed, out _));
        }

        [Fact]
        public void OnlinePasswordFallsBackToTheLocalOneOnlyWhenTheServiceIsUnreachable()
        {
            // With an email but the service unreachable, the local password is accepted and the
            // type is Local.
            Assert.True(MilleSSO.VerifyPassword(User("mrossi"), Email, "mrossi", "rossi2026", out AuthType authType, out _));
            Assert.Equal(AuthType.Local, authType);
            Online("Rossi#2026");
            // Once the service is reachable, the same local password is refused, because the
            // online account's password is Rossi#2026.
            Assert.False(MilleSSO.VerifyPassword(User("mrossi"), Email, "mrossi", "rossi2026", out authType, out string errMsg));
            Assert.Equal(AuthType.Cloud, authType);
            Assert.Equal("Password errata", errMsg);
            // The online failure is logged with operazione LOGIN_WEB.
            Assert.Equal("LOGIN_WEB", Sql("SELECT operazione FROM log_accessi WHERE esito = '0'"));
        }

        [Theory]
        [InlineData(false, "", "nuova2026", "nuova2026", "nuova2026", "diversa dalla precedente")]
        [InlineData(false, "", "rossi2026", "corta", "corta", "almeno 8 caratteri")]
        [InlineData(false, "", "rossi2026", "nuova2026", "nuova2027", "devono essere uguali")]
        [InlineData(true, "", "", "nuova2026", "nuova2026", "Tutti i campi")]
        [InlineData(false, Email, "rossi2026", "corta", "corta", null)]
        public void ChangeOrResetFieldsAreChecked(bool reset, string ssoEmail, string old, string pwd, string repeat, string message)
        {
            var user = User("mrossi");
            // When message is null, the check must pass without any dialog. Otherwise it must fail
            // and show a box containing that text. In the last case, an online email lets the
            // short password "corta" pass the 8-character rule.
            Assert.Equal(message == null, message == null
                ? MilleSSO.DoChecksOnChangeOrResetPassword(user, ssoEmail, reset, old, pwd, repeat)
                : Ui.Run(() => MilleSSO.DoChecksOnChangeOrResetPassword(user, ssoEmail, reset, old, pwd, repeat), Message(message)));
        }

        [Theory]
        [InlineData(3, false, "Troppi tentativi")]
        [InlineData(1, true, "ultimo tentativo")]
        [InlineData(0, true, null)]
        public void MaxAttemptsBlockTheUser(int level, bool valid, string message)
        {
            Sql("INSERT INTO elenco_tabelle VALUES ('prv_disabilita_utente', '1'), ('prv_max_tentativi', '3')");
            Sql("UPDATE users SET level = @p0", level);
            // With a maximum of 3: level 3 blocks, level 1 passes with an "ultimo tentativo"
            // warning, and level 0 passes with no message.
            Assert.Equal(valid, MilleSSO.DB_CheckMaxAttemps(User("mrossi"), out string retMsg));
            if (message == null) Assert.Null(retMsg); else Assert.Contains(message, retMsg);
        }

        [Theory]
        [InlineData(40, false)]
        [InlineData(10, true)]
        public void OldPasswordMustBeRenewed(int days, bool valid)
        {
            // The password lasts 30 days. Set 40 days ago it must be renewed; set 10 days ago it
            // is still valid.
            Sql("UPDATE users SET durata_pwd = 30, datapass = now() - @p0 * interval '1 day'", days);
            Assert.Equal(valid, MilleSSO.DB_CheckRenewPassword(User("mrossi"), out string retMsg));
            Assert.Equal(valid ? null : "È necessario rinnovare la password", retMsg);
        }

        [Fact]
        public void UsersAreInactiveAfterSixMonthsButOperators()
        {
            AddUser("MED02", "old", "x", "Medico", "CF2", daysSinceLogin: 200);
            AddUser("OPER1", "oldop", "x", "Operatore", "CF3", daysSinceLogin: 200);
            // Two hundred days since the last login makes a Medico inactive, while the Operatore
            // with the same gap stays active.
            Assert.False(MilleSSO.DB_CheckInactiveUser(User("old"), out string retMsg));
            Assert.Contains("inattivo", retMsg);
            Assert.True(User("old").IsInactive());
            Assert.False(User("oldop").IsInactive());
            Assert.False(User("mrossi").IsInactive());
            // The display name is "Cognome, Nome", five spaces, the username in parentheses, and
            // INATTIVO after another five spaces when the user is inactive.
            Assert.Equal("Rossi, Mario     (old)     INATTIVO", MilleSSO.GetFullNameToDisplay(User("old")));
            Assert.Equal("Rossi, Mario     (mrossi)", MilleSSO.GetFullNameToDisplay(User("mrossi")));
        }

        [Theory]
        [InlineData("MED02", "Operatore", "CF2", "", true)]
        [InlineData("DEMO_3Q", "Medico", "CF2", "", true)]
        [InlineData("MED02", "Medico", "CF2", "AAA,CF2", true)]
        [InlineData("MED02", "Medico", "CF2", "AAA", false)]
        [InlineData("MED02", "Medico", null, "AAA", false)]
        public void NoCloudUsers(string userid, string tipo, string cf, string list, bool noCloud)
        {
            AddUser(userid, "other", "x", tipo, cf);
            NoCloud(list);
            // An Operatore, or the DEMO_3Q userid, counts as no-cloud even with an empty list. A
            // Medico counts only when his tax code is in the comma-separated list, and never
            // without a tax code.
            Assert.Equal(noCloud, User("other").IsNoCloud());
        }

        [Fact]
        public void OnlineChangeAsksTheCodeAgainWhenWrong()
        {
            Online("Rossi#2026");
            Sql("INSERT INTO user_opzioni VALUES ('MED01', 'email_sso', @p0)", Email);
            string result = RunLogin(false,
                On("LoginForm", form => { form.Press("changePasswordButton"); Fill(form, "Rossi#2026", "Nuova#2027"); }),
                Input("Inserisci qui il codice", () => "x"), Input("Codice di verifica errato", () => Code), Message("Cambio password effettuato"));
            Assert.EndsWith("executedAction=ChangePassword", result);
            Assert.True(AccountHasPassword("Nuova#2027"));
            Assert.Equal(MilleSSO.DoMd5("NUOVA#2027"), Sql("SELECT parola FROM users"));
        }

        [Fact]
        public void RegistrationWithAnExpiredCodeMailsAnotherAndCanBeCancelled()
        {
            Online();
            // A lifetime of -1 minutes makes every code already expired. The right code is
            // answered "scaduto", a new code is mailed, and a null text cancels.
            Environment.SetEnvironmentVariable("MILLESSO_SSO_CODE_MINUTES", "-1");
            string errMsg = null;
            Assert.Null(Ui.Run(() => sso.Signup(User("mrossi"), out errMsg), Signup(Email, null, "Nuova#2026"),
                Input("codice", () => Code), Input("scaduto", () => null), On("SignupForm", form => form.Close())));
            Assert.StartsWith("REGISTRAZIONE ONLINE ANNULLATA", errMsg);
            // There are two mails: the first code and the one sent after the expiry.
            Assert.Equal(2, Mails.Length);
            Assert.False(new DAO_BASE.SSOAccountManager("").ExistAccountForCF(Cf, null));
        }

        [Fact]
        public void RegistrationRefusesAWeakPassword()
        {
            Online();
            string errMsg = null;
            // "debole" passes the code step but is refused as "non è conforme". The SignupForm
            // comes back and is closed, so no account is created.
            Assert.Null(Ui.Run(() => sso.Signup(User("mrossi"), out errMsg), Signup(Email, null, "debole"),
                Input("codice", () => Code), Message("non è conforme"), On("SignupForm", form => form.Close())));
            Assert.False(new DAO_BASE.SSOAccountManager("").ExistAccountForCF(Cf, null));
        }

        [Fact]
        public void CancelledRegistrationGoesOnWithTheLocalLogin()
        {
            Online();
            string result = RunLogin(false,
                Login("mrossi", "rossi2026"), On("SignupForm", form => form.Press("cancelButton")), Message("REGISTRAZIONE ONLINE ANNULLATA"));
            Assert.Contains("password=rossi2026", result);
            Assert.EndsWith("executedAction=Login", result);
        }

        [Fact]
        public void ResetWithAWrongCodeIsAskedAgainAndCanBeCancelled()
        {
            Online("Rossi#2026");
            string errMsg = null;
            // A wrong code gives a message and the SignupForm again. Closing it cancels the reset,
            // and the old online password stays.
            Assert.Null(Ui.Run(() => sso.ResetPassword(User("mrossi"), Email, out errMsg),
                Signup(null, () => "x", "Nuova#2027"), Message("Codice di verifica errato"), On("SignupForm", form => form.Close())));
            Assert.Equal("Reset password annullato dall'utente", errMsg);
            Assert.True(AccountHasPassword("Rossi#2026"));
        }

        [Theory]
        [InlineData("UtenteCustomer", true, "Help Desk")]
        [InlineData("Medico", true, "Reset delle credenziali online non necessario")]
        [InlineData("Medico", false, "Server non raggiungibile")]
        public void ResetIsRefusedToAdministratorsLocalUsersAndWithoutTheService(string tipo, bool online, string message)
        {
            // A UtenteCustomer is sent to the Help Desk. A Medico with the service reachable but
            // no account needs no online reset. Without the service, the reset is refused because
            // the server is unreachable.
            Sql("UPDATE users SET tipo = @p0", tipo);
            if (online) Online();
            Assert.Equal("Abort", RunLogin(false,
                On("LoginForm", form => form.Invoke("ResetPasswordLink_LinkClicked")), Message(message), On("LoginForm", form => form.Close())));
        }
    }
}
