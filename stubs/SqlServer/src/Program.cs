// Stands in for SQL Server: listens on 127.0.0.1:<port> and serves TDS, keeping each database as <dataDir>/<name>.db.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServer <port> <dataDir> [<database>=<script.sql> ...]");
                return 2;
            }
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Wire.Ansi = Encoding.GetEncoding(1252);
            string dir = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(dir);
            foreach (var arg in args.Skip(2)) CreateDatabase(dir, arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1));
            // Binds to the loopback address only, so no other machine can connect, unlike SQL
            // Server, which can listen on every interface; each accepted connection then runs on
            // its own background thread.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + dir);
            while (true)
            {
                var sock = listener.AcceptSocket();
                sock.NoDelay = true;
                new Thread(new TdsConnection(sock, dir).Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>The first time only: creates the database and runs the script in it, batch by batch (split on GO).</summary>
        static void CreateDatabase(string dir, string name, string script)
        {
            if (File.Exists(Path.Combine(dir, name + ".db"))) return;
            var session = new Session(dir);
            session.Login("master");
            var batches = new[] { "CREATE DATABASE " + Lexer.Quote(name), "USE " + Lexer.Quote(name) }
                .Concat(Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase));
            foreach (var batch in batches.Where(b => !string.IsNullOrWhiteSpace(b)))
            {
                var tokens = new Tokens();
                session.Batch(batch, tokens);
                if (tokens.Errors.Count > 0) throw new InvalidOperationException($"{script}: {tokens.Errors[0]}");
            }
            session.Close();
            Console.WriteLine($"Database {name} created from {script}");
        }
    }
}
