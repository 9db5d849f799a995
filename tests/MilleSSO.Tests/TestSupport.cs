using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Beans;
using MilleBridge;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MilleSSO.Tests
{
    /// <summary>
    /// Each test starts on an empty database with the user Mario Rossi (mrossi, password rossi2026),
    /// new folders for the properties and the outbox, and the sign-in service unreachable.
    /// </summary>
    public abstract class TestBase
    {
        protected const string Cf = "RSSMRA70A01H501U";
        protected const string Email = "mario.rossi@example.org";
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "millesso-test-" + Guid.NewGuid().ToString("N"));
        protected readonly MilleSSO sso = new MilleSSO();

        protected TestBase()
        {
            Environment.SetEnvironmentVariable("MILLESSO_PROPERTIES", Path.Combine(folder, "properties"));
            Environment.SetEnvironmentVariable("MILLESSO_OUTBOX", Path.Combine(folder, "outbox"));
            Environment.SetEnvironmentVariable("MILLESSO_SSO_DIR", null);
            Environment.SetEnvironmentVariable("MILLESSO_SSO_CODE_MINUTES", null);
            Sql("ALTER TABLE users DROP CONSTRAINT IF EXISTS unchanged");
            Sql("TRUNCATE users, user_opzioni, elenco_tabelle, log_accessi");
            AddUser("MED01", "mrossi", "rossi2026", "Medico", Cf);
        }

        protected string RunLogin(bool loginOnly, params Action<Form>[] steps) =>
            Ui.Run(() => sso.Login("Test", typeof(MilleSSO).Assembly.Location, loginOnly), steps);

        /// <summary>The change password panel: old, new and repeated password, then OK.</summary>
        protected static void Fill(Form form, string old, string pwd)
        {
            form.Type("oldPasswordTextBox", old);
            form.Type("newPasswordTextBox", pwd);
            form.Type("confirmPasswordTextBox", pwd);
            form.Press("okButton");
        }

        protected static void AddUser(string userid, string username, string password, string tipo, string cf, char flag = 'C', int daysSinceLogin = 0)
        {
            Sql("INSERT INTO users (userid, nomepass, parola, provvisoria_pwd, tipo, nome, cognome, cf, email, datapass, datalog) VALUES (@p0, @p1, @p2, @p3, @p4, 'Mario', 'Rossi', @p5, @p6, now(), now() - @p7 * interval '1 day')",
                userid, username, flag == 'C' ? MilleSSO.DoMd5(password.ToUpperInvariant()) : flag == 'c' ? MilleSSO.DoMd5(password) : password, flag.ToString(), tipo, (object)cf ?? DBNull.Value, Email, daysSinceLogin);
        }

        protected static void NoCloud(string taxCodes) => new DAO.Millewin.PropertiesManager().setResourceForNation("mw_gate", "MILLE_SSO_lista_cf_non_cloud", taxCodes);

        protected static object Sql(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(MilleSSO.ConnectionParams.ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i]);
                return command.ExecuteScalar();
            }
        }

        protected static IUser User(string username)
        {
            using (var adapter = new MilleBridge.Adapter.UserAdapter(MilleSSO.ConnectionParams))
                return adapter.GetList().Single(u => u.Username == username);
        }

        /// <summary>Makes the sign-in service reachable, with an account for Mario Rossi when a password is given.</summary>
        protected void Online(string accountPassword = null)
        {
            Environment.SetEnvironmentVariable("MILLESSO_SSO_DIR", Path.Combine(folder, "sso"));
            if (accountPassword != null)
            {
                var manager = new DAO_BASE.SSOAccountManager("MED01");
                manager.SendVerifyMail(Email, null);
                manager.CreateUserAccount("Mario", Cf, "Rossi", accountPassword, Email, null);
                Directory.Delete(Path.Combine(folder, "outbox"), true);
            }
        }

        protected string[] Mails => Directory.Exists(Path.Combine(folder, "outbox"))
            ? Directory.GetFiles(Path.Combine(folder, "outbox")).OrderBy(f => f).Select(File.ReadAllText).ToArray()
            : new string[0];

        /// <summary>The verification code of the last mail.</summary>
        protected string Code => Mails.Last().Split(' ').Last();

        protected bool AccountHasPassword(string password) => File.ReadAllLines(Path.Combine(folder, "sso", Email + ".account"))[4] == password;
    }

    /// <summary>
    /// Runs a call that opens dialogs, playing one step on each dialog that comes to the top, as a
    /// user would; a dialog that no step is left for is closed and fails the test.
    /// </summary>
    public static class Ui
    {
        public static T Run<T>(Func<T> call, params Action<Form>[] steps)
        {
            var errors = new List<string>();
            int next = 0;
            Form last = null;
            DateTime deadline = DateTime.Now.AddSeconds(60);
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // the product catches what a step throws, so a run whose dialogs never end stops the test host
                    if (errors.Count > 5 || DateTime.Now > deadline)
                    {
                        Console.Error.WriteLine("The dialogs do not end: " + string.Join(Environment.NewLine, errors));
                        Environment.Exit(1);
                    }
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                    if (top == null || top == last)
                        return;
                    last = top;
                    Action<Form> step = next < steps.Length ? steps[next++] : null;
                    // the step runs after the tick, since a dialog that it opens blocks until closed
                    top.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            if (step == null)
                                throw new InvalidOperationException("unexpected dialog: " + top.GetType().Name + " " + MessageOf(top));
                            step(top);
                        }
                        catch (Exception ex)
                        {
                            errors.Add(ex.Message);
                            top.Close();
                        }
                    }));
                };
                timer.Start();
                T result = call();
                Assert.True(errors.Count == 0, string.Join(Environment.NewLine, errors));
                Assert.Equal(steps.Length, next);
                return result;
            }
        }

        public static object Field(this Form form, string name) => form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        static string MessageOf(Form form) => form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string;

        public static void Type(this Form form, string field, string text) => ((TextBox)Field(form, field)).Text = text;

        public static void Press(this Form form, string button) => ((Button)Field(form, button)).PerformClick();

        public static void Invoke(this Form form, string handler) =>
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });

        /// <summary>Login dialog: picks the user, types the password and presses OK.</summary>
        public static Action<Form> Login(string username, string password) => form =>
        {
            Assert.Equal("LoginForm", form.GetType().Name);
            var combo = (ComboBox)Field(form, "userComboBox");
            combo.SelectedIndex = combo.Items.Cast<string>().ToList().FindIndex(i => i.Contains("(" + username + ")"));
            form.Type("passwordTextBox", password);
            form.Press("okButton");
        };

        /// <summary>Any dialog, acted on as given, after checking its type.</summary>
        public static Action<Form> On(string type, Action<Form> act) => form =>
        {
            Assert.Equal(type, form.GetType().Name);
            act(form);
        };

        /// <summary>A message box whose text contains the given part, answered with the given button.</summary>
        public static Action<Form> Message(string part, DialogResult answer = DialogResult.OK) => form =>
        {
            Assert.Contains(part, MessageOf(form) ?? "(" + form.GetType().Name + ")");
            form.DialogResult = answer;
        };

        /// <summary>The input box: checks its prompt and types the text (a null text cancels).</summary>
        public static Action<Form> Input(string part, Func<string> text) => On("InputBoxForm", form =>
        {
            Assert.Contains(part, form.Controls.OfType<Label>().Single().Text);
            string value = text();
            form.Controls.OfType<TextBox>().Single().Text = value;
            form.DialogResult = value == null ? DialogResult.Cancel : DialogResult.OK;
        });

        /// <summary>The signup dialog: fills its fields and presses OK (the control code only in a reset).</summary>
        public static Action<Form> Signup(string email, Func<string> code, string password, string repeat = null) => On("SignupForm", form =>
        {
            if (email != null)
                form.Type("emailTextBox", email);
            if (code != null)
                form.Type("controlCodeTextBox", code());
            form.Type("passwordTextBox", password);
            form.Type("confirmPasswordTextBox", repeat ?? password);
            form.Press("okButton");
        });
    }
}
