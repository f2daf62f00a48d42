using System;
using System.Configuration;
using System.Data;
using System.Threading;
using MySqlConnector;

namespace PriroTec.Persistence.Factory
{
    /// <summary>
    /// This is the object that contains the connection and the transaction and executes the query.
    /// </summary>
    public class PersistanceConnection
    {
        /// <summary>
        /// One connection and at most one transaction per instance; not shared between threads.
        /// </summary>
        private MySqlConnection connection;
        private MySqlTransaction transaction;

        /// <summary>
        /// Get the connection
        /// </summary>
        /// <returns>MySqlConnection: The connection</returns>
        public MySqlConnection GetConnection()
        {
            if (connection == null)
            {
                // Connect throws when the open fails, so callers never receive null.
                Connect();
            }
            return connection;
        }

        /// <summary>
        /// Make connection
        /// </summary>
        public void Connect()
        {
            // Reuses an open connection; a closed or broken one is replaced with a new one.
            if (connection != null && connection.State == ConnectionState.Open)
            {
                Logger.WriteLine("Connection already open...");
                return;
            }

            try
            {
                // Requires a "ConnectionString" entry in the configuration; a missing entry throws
                // and is handled as a failed open.
                connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString);
                connection.Open();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // A failed open leaves connection null and hands the error to the caller, unless the
                // fallback switch is on and its one retry succeeds.
                if (Logger.UseConnectionFallback)
                {
                    try
                    {
                        Console.WriteLine("Fallback to connect...");
                        // Waits 50 milliseconds and tries exactly once more with the same
                        // configuration.
                        Thread.Sleep(50);
                        connection = new MySqlConnection();
                        connection.ConnectionString = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;
                        connection.Open();
                        Console.WriteLine("Fallback is open");
                    }
                    catch
                    {
                        connection = null;
                        Console.WriteLine("Fallback to connect failed");
                        throw;
                    }
                }
                else
                {
                    connection = null;
                    throw;
                }
                return;
            }
            if (Logger.IsActive)
            {
                Logger.WriteLine("Connection opened");
            }
        }

        public void Connect(string connectionConfigString)
        {
            if (connection != null)
            {
                // A connection opened before is closed, not left open behind the new one.
                Disconnect();
            }
            try
            {
                // As in Connect(), a failed open leaves connection null and hands the error on.
                connection = new MySqlConnection(ConfigurationManager.ConnectionStrings[connectionConfigString].ConnectionString);
                connection.Open();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                connection = null;
                throw;
            }
            if (Logger.IsActive)
            {
                Logger.WriteLine("Connection opened");
            }
        }

        /// <summary>
        /// Close connection
        /// </summary>
        public void Disconnect()
        {
            // Throws if no connection is open, so call only after a successful Connect.
            connection.Close();
            connection.Dispose();
            connection = null;
            // A transaction not committed ends with its connection.
            transaction = null;
            if (Logger.IsActive)
            {
                Logger.WriteLine("Connection closed");
            }
        }

        /// <summary>
        /// Make new transaction
        /// </summary>
        public void BeginTransaction()
        {
            if (connection != null && connection.State == ConnectionState.Open)
            {
                // Silently does nothing without an open connection, leaving later commands outside
                // any transaction.
                transaction = connection.BeginTransaction();
                Logger.WriteLine("Begin transaction");
            }
        }

        /// <summary>
        /// Commit transaction
        /// </summary>
        public void CommitTransaction()
        {
            if (transaction != null)
            {
                // The finished transaction is let go, so later commands run outside it.
                transaction.Commit();
                transaction = null;
                Logger.WriteLine("Transaction committed");
            }
        }

        /// <summary>
        /// Make new query command
        /// </summary>
        /// <returns>MySqlCommand: Query</returns>
        public MySqlCommand CreateCommand()
        {
            if (connection == null)
            {
                Console.WriteLine("Create new connect in CreateCommand");
                Connect();
            }
            MySqlCommand command = connection.CreateCommand();
            // Sixty-second command timeout for every command made here.
            command.CommandTimeout = 60;
            if (transaction != null)
            {
                command.Transaction = transaction;
            }
            return command;
        }
    }
}
