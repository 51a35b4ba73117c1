/*
 * Starts the server DLL through dotnet as a child process, passing the port and schema files on
 * its command line. It blocks until the process prints READY, failing early if it exits. Start and
 * Stop share the static process handle.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NUnit.Framework;

/// <summary>
/// Starts the stand-in SQL Server (stubs/SqlServerStandIn, built with the tests) on the port that
/// the test settings name, loaded with the schemas shipped in 001_DA/schema, before the first test
/// of the assembly, and stops it after the last.
/// </summary>
[SetUpFixture]
public class StandInServer
{
	/// <summary>
	/// Null until Start launches the process, and Stop then does nothing.
	/// </summary>
	static Process server;

	[OneTimeSetUp]
	public void Start()
	{
		string dir = TestContext.CurrentContext.TestDirectory;
		// Walks up from the test output folder until one holds Zenbera.sln; with none above,
		// GetDirectoryName reaches null and Path.Combine throws.
		while (!File.Exists(Path.Combine(dir, "Zenbera.sln")))
			dir = Path.GetDirectoryName(dir);
		// The setting is "host,port", so "host,1433" yields "1433".
		string port = ConfigurationManager.AppSettings["ServerName"].Split(',')[1];
		string dll = new DirectoryInfo(Path.Combine(dir, "stubs", "SqlServerStandIn", "bin"))
			.GetFiles("SqlServerStandIn.dll", SearchOption.AllDirectories)
			.OrderByDescending(f => f.LastWriteTimeUtc).First().FullName;
		string args = "\"" + dll + "\" --port " + port;
		foreach (string name in new[] { "ShuiZi.sql", "Cashier.sql" })
		{
			string schema = Path.Combine(dir, "001_DA", "schema", name);
			// A schema file that is absent is skipped rather than reported.
			if (File.Exists(schema))
				args += " --schema \"" + schema + "\"";
		}
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", args);
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = true;
		psi.RedirectStandardError = true;
		StringBuilder errors = new StringBuilder();
		ManualResetEvent ready = new ManualResetEvent(false);
		server = Process.Start(psi);
		// Output arrives on other threads, hence the event and the lock around the error buffer.
		server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Trim() == "READY") ready.Set(); };
		server.ErrorDataReceived += (s, e) => { lock (errors) errors.AppendLine(e.Data); };
		server.BeginOutputReadLine();
		server.BeginErrorReadLine();
		// Waits at most 600 × 100 ms = 60 seconds, checking each time whether the process died so
		// a crash fails at once with its error text.
		for (int i = 0; i < 600 && !ready.WaitOne(100); i++)
			if (server.HasExited)
				Assert.Fail("the SQL Server stand-in exited with code " + server.ExitCode + ":\n" + errors);
		if (!ready.WaitOne(0))
			Assert.Fail("the SQL Server stand-in did not report READY");
	}

	[OneTimeTearDown]
	public void Stop()
	{
		if (server != null && !server.HasExited)
		{
			server.Kill();
			// Waits up to five seconds for the killed process to exit.
			server.WaitForExit(5000);
		}
	}
}
