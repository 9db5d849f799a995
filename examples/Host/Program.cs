// Example host: does the host program's part and no more. It creates MilleSSO as the host does and
//   Host.exe [loginOnly] [refresh|refresh-silent]  shows the login dialog and prints the result, then
//                                                  optionally renews the access token;
//   Host.exe signup <nomepass>                     registers online the user of the database.
using System;
using System.Linq;
using System.Reflection;

namespace Host
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var sso = new MilleSSO.MilleSSO();
            if (args.Length == 2 && args[0] == "signup")
            {
                Beans.IUser user;
                using (var adapter = new MilleBridge.Adapter.UserAdapter(MilleSSO.MilleSSO.ConnectionParams))
                    user = adapter.GetList().Single(u => u.Username == args[1]);
                string password = sso.Signup(user, out string errMsg);
                Console.WriteLine(password == null ? errMsg : "Signup riuscito per " + user.Username);
                return;
            }

            string result = sso.Login("Esempio", Assembly.GetExecutingAssembly().Location, args.Contains("loginOnly"));
            Console.WriteLine(result);
            if (args.Contains("refresh") || args.Contains("refresh-silent"))
                Console.WriteLine("RefreshToken=" + sso.RefreshToken(args.Contains("refresh-silent")));
        }
    }
}
