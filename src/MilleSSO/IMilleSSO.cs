/*
 * Exposes the sign-on component to COM clients through late-bound dispatch. It holds the current
 * token and refresh token, and offers login, signup and token-refresh calls.
 */
using System.Runtime.InteropServices;
using Beans;

namespace MilleSSO
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMilleSSO
    {
        string SSOTokenValue { get; set; }

        string SSORefreshTokenValue { get; set; }

        string Login(string callerName = "MilleWin", string fileName = "millewin.exe", bool loginOnly = false);

        string Signup(IUser currentUser, out string errMsg);

        string RefreshToken(bool silent);
    }
}
