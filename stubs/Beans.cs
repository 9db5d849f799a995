// Stand-in for the host's Beans library: the user interfaces MilleSSO reads and the one user class
// that MilleBridge.Adapter.UserAdapter fills from the users table.
using Eu.Teltaza.MilleCommons.Beans;

namespace Beans.Interface
{
    public interface IIdMw
    {
        string IdStr { get; }
    }
}

namespace Beans
{
    public interface IPdsUser
    {
        string Nome { get; }
        string Cognome { get; }
        string Username { get; }
        string CodiceFiscale { get; }
    }

    public interface IUser : IPdsUser
    {
        TipoUtente Tipo { get; }
        Interface.IIdMw IdMw { get; }
        string Email { get; }
        string CodiceRegione { get; }
        string Password { get; }
        bool PasswordCriptata { get; }
        bool PasswordCriptataCaseSensitive { get; }
    }

    public class IdMw : Interface.IIdMw
    {
        public IdMw(string idStr) { IdStr = idStr; }
        public string IdStr { get; }
    }

    public class User : IUser
    {
        public TipoUtente Tipo { get; set; }
        public Interface.IIdMw IdMw { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Username { get; set; }
        public string CodiceFiscale { get; set; }
        public string Email { get; set; }
        public string CodiceRegione { get; set; }
        public string Password { get; set; }
        public bool PasswordCriptata { get; set; }
        public bool PasswordCriptataCaseSensitive { get; set; }
    }
}

namespace Eu.Teltaza.MilleCommons.Beans
{
    public enum TipoUtente
    {
        Operatore,
        UtenteCustomer,
        UtenteSimmetrica,
        Medico,
        FarmacistaCentraleAcquisti,
        UtenteBackupAmministrativo
    }
}
