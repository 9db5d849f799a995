/*
 * Classifies a user for cloud sign-on: inactivity defers to a database check, and cloud exclusion
 * combines user type, a fixed identifier and a configured list.
 */
using Beans;
using DAO.Millewin;
using Eu.Teltaza.MilleCommons.Beans;

namespace MilleSSO
{
    public static class MilleSSOExtensionMethod
    {
        /// <summary>
        /// Operatore users are never inactive; other users are inactive when DB_CheckInactiveUser
        /// returns false.
        /// </summary>
        public static bool IsInactive(this IUser user)
        {
            return user.Tipo != TipoUtente.Operatore &&  !MilleSSO.DB_CheckInactiveUser(user, out _);
        }

        public static bool IsNoCloud(this IUser user)
        {
            return user.Tipo.Equals(TipoUtente.Operatore)
                || user.IdMw.IdStr.Equals("DEMO_3Q")
                || IsNoCloudUser(user);
        }

        static bool IsNoCloudUser(IUser user)
        {
            string cfNoCloud = (string)ManagerProxy.getInstance().PropertiesManager.getResourceForNation("mw_gate", "MILLE_SSO_lista_cf_non_cloud");
            // This is a substring match against the configured value, so an empty CodiceFiscale,
            // or a missing resource, gives false.
            var isContains = !string.IsNullOrEmpty(((IPdsUser)user).CodiceFiscale) && (cfNoCloud?.Contains(((IPdsUser)user).CodiceFiscale)
                ?? false);
            if (isContains) MilleSSO.LogHelper?.LogInfo("MilleSSO: utente escluso da registro dalla gestione Cloud (mw_gate/MILLE_SSO_lista_cf_non_cloud)", null, "");
            return isContains;
        }
    }
}
