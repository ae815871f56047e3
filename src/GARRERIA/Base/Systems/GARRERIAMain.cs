using System;
using System.Configuration;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Npgsql;

namespace GARRERIA.Base.Systems
{
    /// <summary>
    /// The framework object a service works through: its error log, the client it runs on and the
    /// database.
    /// </summary>
    public class GARRERIAMain
    {
        private string _ConnectionString;

        public ExceptionManager ExceptionManager { get; private set; }
        public UserInfo UserInfo { get; private set; }

        /// <summary>
        /// The exception manager is made first, so that a failure in RunHrmService can be logged.
        /// </summary>
        public GARRERIAMain()
        {
            ExceptionManager = new ExceptionManager();
        }

        /// <summary>
        /// Reads the database connection from App.config and fills UserInfo with this machine's
        /// name and IPv4 address, a network card's before the loopback's.
        /// </summary>
        public void RunHrmService()
        {
            _ConnectionString = ConfigurationManager.ConnectionStrings["HrmDatabase"].ConnectionString;
            UserInfo = new UserInfo
            {
                ClientMachineName = Environment.MachineName,
                ClientIP = NetworkInterface.GetAllNetworkInterfaces()
                    .OrderBy(networkInterface => networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                    .First(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Address.ToString()
            };
        }

        public int ExecuteNonQuery(string sql, params NpgsqlParameter[] parameters)
        {
            return (int)Execute(sql, parameters, command => command.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql, params NpgsqlParameter[] parameters)
        {
            return Execute(sql, parameters, command => command.ExecuteScalar());
        }

        /// <summary>
        /// Runs one command on a connection of its own. A database failure is thrown as a
        /// GARRERIAException.
        /// </summary>
        private object Execute(string sql, NpgsqlParameter[] parameters, Func<NpgsqlCommand, object> run)
        {
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(_ConnectionString))
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    command.Parameters.AddRange(parameters);
                    connection.Open();
                    return run(command);
                }
            }
            catch (NpgsqlException ex)
            {
                throw new GARRERIAException(ex.Message, ex);
            }
        }
    }
}
