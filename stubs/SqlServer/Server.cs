// Stand-in for Microsoft SQL Server: a TDS listener on 127.0.0.1 whose databases are SQLite files,
// one a database name, each new one made from the project's schema script
// (DORVOLIO/sql/schema.sql, copied beside this assembly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Server
    {
        readonly TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();
        readonly object createLock = new object();
        Thread acceptThread;

        /// <summary>The folder that holds one SQLite file a database.</summary>
        public string DataDir { get; }
        /// <summary>The T-SQL script that makes a new database.</summary>
        public string SchemaPath { get; }
        /// <summary>The port listened on; with port 0 the free port chosen at Start.</summary>
        public int Port { get; private set; }

        public Server(int port = 1200, string dataDir = null, string schemaPath = null)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "SqlServerStandIn");
            SchemaPath = schemaPath ?? Path.Combine(AppContext.BaseDirectory, "schema.sql");
            if (!File.Exists(SchemaPath)) SchemaPath = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "schema.sql");
            Port = port;
            // Binds to the loopback address only, whereas SQL Server can accept connections on any
            // network interface.
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            Directory.CreateDirectory(DataDir);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(Accept) { IsBackground = true, Name = "SqlServerStandIn" };
            acceptThread.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (var c in clients) c.Close();
                clients.Clear();
            }
            acceptThread?.Join(2000);
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                client.NoDelay = true;
                lock (clients) clients.Add(client);
                new Thread(() =>
                {
                    try { new Session(this, client.GetStream()).Run(); }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                    finally
                    {
                        lock (clients) clients.Remove(client);
                        client.Close();
                    }
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>Opens the database's SQLite file, making it from the schema script when new.</summary>
        public SqliteConnection Open(string database)
        {
            string name = new string(database.ToLowerInvariant().Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch).ToArray());
            string file = Path.Combine(DataDir, name + ".sqlite");
            lock (createLock)
            {
                // A database that does not exist yet is created here from the schema script, where
                // SQL Server would refuse the login with error 4060; if the script fails, the
                // half-made file is deleted so the next open tries again.
                bool isNew = !File.Exists(file);
                var con = Connect(file);
                if (isNew)
                {
                    try
                    {
                        using var tx = con.BeginTransaction();
                        foreach (var sql in TSql.Translate(File.ReadAllText(SchemaPath)))
                        {
                            using var cmd = con.CreateCommand();
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                        }
                        tx.Commit();
                    }
                    catch
                    {
                        con.Dispose();
                        File.Delete(file);
                        throw;
                    }
                }
                return con;
            }
        }

        static SqliteConnection Connect(string file)
        {
            var con = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            con.Open();
            Functions.Register(con);
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "PRAGMA journal_mode=WAL";
                cmd.ExecuteNonQuery();
            }
            return con;
        }
    }
}
