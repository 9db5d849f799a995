// Stand-in for the host's Utility library: the database connection setting and the mail properties.
using System;
using System.Collections.Generic;
using Npgsql;

namespace Utility
{
    public class DBConnectionParams
    {
        public string ConnectionString { get; set; }
    }

    public static class GenericUtils
    {
        /// <summary>
        /// The database DSN, libpq style ("host=... dbname=... user=... password=..."), from the
        /// setting MILLESSO_DB_DSN; by default the local server.
        /// </summary>
        public static string MilleDbCnnString()
        {
            return Environment.GetEnvironmentVariable("MILLESSO_DB_DSN")
                ?? "host=localhost dbname=millesso user=millesso password=millesso";
        }

        public static DBConnectionParams GetParamsFromMillePs_dsn(string dsn)
        {
            var builder = new NpgsqlConnectionStringBuilder();
            foreach (string pair in dsn.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] keyValue = pair.Split(new[] { '=' }, 2);
                builder[keyValue[0] == "dbname" ? "Database" : keyValue[0] == "user" ? "Username" : keyValue[0]] = keyValue[1];
            }
            return new DBConnectionParams { ConnectionString = builder.ConnectionString };
        }
    }
}

namespace Utility.SMTPEmail
{
    public class MailProperties
    {
        public string Practitioner { get; set; }
        public string Country { get; set; }
        public Dictionary<string, string> KeyValues { get; set; }
    }
}
