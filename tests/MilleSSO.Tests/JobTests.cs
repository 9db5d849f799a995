using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static MilleSSO.Tests.Ui;

namespace MilleSSO.Tests
{
    /// <summary>One test a job, run as the example host runs it.</summary>
    public class JobTests : TestBase
    {
        private readonly MilleSSO sso = new MilleSSO();

        private string RunLogin(bool loginOnly, params Action<Form>[] steps) =>
            Ui.Run(() => sso.Login("Test", typeof(MilleSSO).Assembly.Location, loginOnly), steps);

        [Fact]
        public void LocalLoginListsUsersRefusesEmptyAndWrongPasswordsAndLogsIn()
        {
            AddUser("ADMIN", "admin", "x", "UtenteCustomer", "CF0");
            AddUser("MED02", "abianchi", "x", "Medico", "CF2", daysSinceLogin: 200);
            AddUser("OPER1", "operatore", "x", "Operatore", "CF3");
            new DAO.Millewin.PropertiesManager().setResourceForNation("", "ultimo_utente", "mrossi");
            string[] items = null;
            string result = RunLogin(false,
                On("LoginForm", form =>
                {
                    items = ((ComboBox)form.Field("userComboBox")).Items.Cast<string>().ToArray();
                    Assert.Equal("MED01", ((Beans.IUser)form.Field("selectedUser")).IdMw.IdStr);
                    form.Press("okButton");
                }),
                Message("Valorizzare il campo password"),
                Login("mrossi", "wrong"),
                Message("Password errata"),
                Login("mrossi", "ROSSI2026"));

            Assert.Equal(new[] { "admin", "mrossi", "abianchi" }, items.Select(i => i.Split('(', ')')[1]).ToArray());
            Assert.EndsWith("INATTIVO", items[2]);
            Assert.Equal(string.Join(Environment.NewLine, "Login", "userid=MED01", "username=mrossi", "password=ROSSI2026", "SSOToken=", "SSORefreshToken=", "executedAction=Login"), result);
            Assert.Equal(2L, Sql("SELECT count(*) FROM log_accessi WHERE userid = 'MED01'"));
            Assert.Equal("0", Sql("SELECT esito FROM log_accessi WHERE userid = 'MED01' ORDER BY id LIMIT 1"));
        }
    }
}
