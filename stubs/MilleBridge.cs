// Stand-in for the host's MilleBridge database layer, over the real PostgreSQL through Npgsql.
// The tables are those of sql/schema.sql.
using System;
using System.Collections.Generic;
using Beans;
using Eu.Teltaza.MilleCommons.Beans;
using Npgsql;

namespace MilleBridge
{
    public class UserOpzione
    {
        public string valore { get; set; }
    }

    public class MilleDbStorage : IDisposable
    {
        private readonly NpgsqlConnection connection;

        internal NpgsqlConnection Connection => connection;

        public MilleDbStorage(Utility.DBConnectionParams connectionParams)
        {
            connection = new NpgsqlConnection(connectionParams.ConnectionString);
            connection.Open();
        }

        public object ScalarExecute(string sql)
        {
            using (var command = new NpgsqlCommand(sql, connection))
                return command.ExecuteScalar();
        }

        public int SqlExecute(string sql)
        {
            using (var command = new NpgsqlCommand(sql, connection))
                return command.ExecuteNonQuery();
        }

        /// <summary>The user's options that also match the given SQL condition.</summary>
        public List<UserOpzione> GetGenericUserOpzioni(string userid, string where)
        {
            var options = new List<UserOpzione>();
            using (var command = new NpgsqlCommand("SELECT valore FROM user_opzioni WHERE userid = @userid AND (" + where + ")", connection))
            {
                command.Parameters.AddWithValue("userid", userid);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        options.Add(new UserOpzione { valore = reader[0] as string });
            }
            return options;
        }

        /// <summary>Stores the option's value, new or replaced; returns the rows written.</summary>
        public int SetUserOpzioni_WithRes(string userid, string value, string name)
        {
            using (var command = new NpgsqlCommand("INSERT INTO user_opzioni (userid, opzione, valore) VALUES (@userid, @opzione, @valore) ON CONFLICT (userid, opzione) DO UPDATE SET valore = EXCLUDED.valore", connection))
            {
                command.Parameters.AddWithValue("userid", userid);
                command.Parameters.AddWithValue("opzione", name);
                command.Parameters.AddWithValue("valore", (object)value ?? DBNull.Value);
                return command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}

namespace MilleBridge.Adapter
{
    public class UserAdapter : IDisposable
    {
        private readonly MilleDbStorage storage;

        public UserAdapter(Utility.DBConnectionParams connectionParams)
        {
            storage = new MilleDbStorage(connectionParams);
        }

        /// <summary>
        /// All users. The password flags follow provvisoria_pwd as MilleSSO writes it: 'C' for the
        /// MD5 of the upper-cased password, 'c' for the case-sensitive MD5, anything else plain text.
        /// </summary>
        public List<IUser> GetList()
        {
            var users = new List<IUser>();
            using (var command = new NpgsqlCommand("SELECT userid, nomepass, parola, provvisoria_pwd, tipo, nome, cognome, cf, email, codice_regione FROM users", storage.Connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string flag = reader[3] as string;
                    users.Add(new User
                    {
                        IdMw = new IdMw(reader.GetString(0)),
                        Username = reader.GetString(1),
                        Password = reader[2] as string ?? string.Empty,
                        PasswordCriptata = flag == "C" || flag == "c",
                        PasswordCriptataCaseSensitive = flag == "c",
                        Tipo = (TipoUtente)Enum.Parse(typeof(TipoUtente), reader.GetString(4)),
                        Nome = reader[5] as string,
                        Cognome = reader[6] as string,
                        CodiceFiscale = reader[7] as string,
                        Email = reader[8] as string,
                        CodiceRegione = reader[9] as string
                    });
                }
            }
            return users;
        }

        public void Dispose()
        {
            storage.Dispose();
        }
    }
}
