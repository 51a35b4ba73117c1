// Stand-in for SQL Server, for the project's tests and runs. It is not a SQL Server: it listens on 127.0.0.1,
// speaks the part of SqlClient's protocol (TDS 7.x without encryption) that the data-access code uses, and hands
// the SQL work to SQLite (Microsoft.Data.Sqlite), one fresh database per run. At start it loads T-SQL schema
// files (tables and stored procedures, batches separated by lines holding only GO); batches and procedures run
// through a small T-SQL interpreter (Parser.cs parses, Session.cs runs) that sends each statement, translated, to SQLite.
// Start: dotnet SqlServerStandIn.dll --port <n> --schema <file.sql> [--schema <file2.sql> ...]
// It prints READY on stdout once it accepts connections.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn {
	static class Program {
		static int Main(string[] args) {
			int port = 0;
			var schemas = new List<string>();
			for (int i = 0; i + 1 < args.Length; i += 2) {
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
				else if (args[i] == "--schema") schemas.Add(args[i + 1]);
			}
			if (port == 0) {
				Console.Error.WriteLine("usage: SqlServerStandIn --port <n> --schema <file.sql> [--schema <file2.sql> ...]");
				return 2;
			}
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
			var db = new Database();
			AppDomain.CurrentDomain.ProcessExit += (s, e) => db.Dispose();
			foreach (var f in schemas) db.LoadSchema(f);
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("READY");
			Console.Out.Flush();
			while (true) {
				var client = listener.AcceptTcpClient();
				client.NoDelay = true;
				new Thread(() => new TdsSession(client, db).Run()) { IsBackground = true }.Start();
			}
		}
	}
}
