/*
 * NUnit tests that push the data-access layer's static AppConfig through each way it can be filled
 * and check the operators, factory and pools that read it. The sources are app.config, the XML
 * pair read by InitConfigPath, an IAppConfigSetter, the two-argument SetAppConfig and the registry
 * readers. Queries run against a SQL Server on a fixed local port. AppConfig is shared by every
 * test, so the ConfigTests fixture restores it before the first test and after each one, and the
 * pool tests assume the size of 2 that app.config gives. SqlHelperTests use the static SqlHelper
 * and create their tables as they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;
using NUnit.Framework;
using SQLServerDAL;

namespace DA.Tests
{
	/// <summary>
	/// Configuration sources, the database-type words, the operator factory and the pools. Each test
	/// leaves AppConfig as app.config sets it.
	/// </summary>
	public class ConfigTests
	{
		/// <summary>
		/// A test double for IAppConfigSetter whose public fields can be changed between
		/// SetAppConfig calls, so one instance can try several type words and pool sizes.
		/// </summary>
		class Setter : IAppConfigSetter
		{
			public string Type, Conn;
			public int Pool;
			public string GetXMLDefinitionPath() { return ""; }
			public string GetDBConnectionString() { return Conn; }
			public int GetPooledConnectionCount() { return Pool; }
			public string GetDBConnectionType() { return Type; }
		}

		/// <summary>
		/// The trailing separator matters because file names are appended directly to such
		/// directory strings, as the temporary directory in Incomplete_xml_settings_are_refused
		/// also shows.
		/// </summary>
		static string Dir { get { return TestContext.CurrentContext.TestDirectory + Path.DirectorySeparatorChar; } }

		[OneTimeSetUp]
		[TearDown]
		public void BackToAppConfig()
		{
			// Constructing a DBCommand with no arguments is what reloads the app.config settings
			// that the following test expects.
			new DBCommand();
		}

		[Test]
		public void Settings_from_app_config()
		{
			DBCommand db = new DBCommand();
			Assert.AreEqual("SQL SERVER", AppConfig.DBConnectionType);
			Assert.AreEqual(2, AppConfig.PooledConnectionCount);
			Assert.AreEqual("data source=127.0.0.1,51433;User ID=sa;password=sa;Initial Catalog=DA;pooling=true; Max Pool Size=250;Min Pool Size=10;Connect Timeout=100",
				AppConfig.DBConnectionString);
			Assert.AreEqual(1, db.QueryScalar("select 1"));
		}

		[Test]
		public void Settings_from_SysConfig_and_DatabaseInfo_drive_the_factory()
		{
			// Reads SysConfig.xml and the DatabaseInfo.xml it names from the test output
			// directory; its type word differs in spelling from the one in app.config, and its
			// pool size is 3 rather than 2.
			AppConfig.InitConfigPath(Dir);
			Assert.AreEqual("SqlServer", AppConfig.DBConnectionType);
			Assert.AreEqual(3, AppConfig.PooledConnectionCount, "PoolMax of DatabaseInfo.xml");
			StringAssert.StartsWith("Data Source=127.0.0.1,51433;", AppConfig.DBConnectionString);
			DBOperator op = DBOperatorFactory.GetDbOperator();
			op.Open();
			Assert.IsInstanceOf<SqlConnection>(op.Connection);
			Assert.AreEqual(2, op.QueryScalar("select 2"));
			op.Close();
			Assert.AreEqual(ConnectionState.Closed, op.State);
			// The two-argument DBCommand constructor takes the connection string and the type word
			// directly instead of reading them through the default path.
			Assert.AreEqual(3, new DBCommand(AppConfig.DBConnectionString, AppConfig.DBConnectionType).QueryScalar("select 3"));
		}

		[Test]
		public void Incomplete_xml_settings_are_refused()
		{
			string dir = Path.Combine(Path.GetTempPath(), "da-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir);
			try
			{
				// An empty directory has no SysConfig.xml, so loading fails before any XML is
				// checked.
				Assert.Throws<FileNotFoundException>(() => AppConfig.InitConfigPath(dir));
				// SysConfig.xml only points at the second file; each write below removes one
				// required attribute to reach a different error message.
				File.WriteAllText(dir + "SysConfig.xml", "<Configs XMLDefinitionPath=\"db.xml\" />");
				File.WriteAllText(dir + "db.xml", "<DatabaseInfo><Default DBType=\"SqlServer\" PoolMax=\"1\" /></DatabaseInfo>");
				Assert.AreEqual("Connection String is null!", Assert.Throws<Exception>(() => AppConfig.InitConfigPath(dir)).Message);
				File.WriteAllText(dir + "db.xml", "<DatabaseInfo><Default ConnectionString=\"x\" PoolMax=\"1\" /></DatabaseInfo>");
				Assert.AreEqual("Database Connection Type is null!", Assert.Throws<Exception>(() => AppConfig.InitConfigPath(dir)).Message);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Test]
		public void Both_type_words_give_the_SQL_Server_operator_and_an_unknown_one_is_refused()
		{
			// A pool size of 0 turns sharing off, so every Instance call builds a fresh operator.
			Setter setter = new Setter { Conn = AppConfig.DBConnectionString, Type = "SqlServer", Pool = 0 };
			AppConfig.SetAppConfig(setter);
			DBOperator first = DBOperator.Instance();
			Assert.IsInstanceOf<SqlConnection>(first.Connection);
			Assert.AreNotSame(first, DBOperator.Instance(), "no pooling with a pool size of 0");
			// The spaced upper-case word and the camel-case word both select SQL Server; any other
			// word makes the factory throw a plain Exception.
			setter.Type = "SQL SERVER";
			AppConfig.SetAppConfig(setter);
			Assert.IsInstanceOf<SqlConnection>(DBOperatorFactory.GetDbOperator().Connection);
			setter.Type = "MySQL";
			AppConfig.SetAppConfig(setter);
			Assert.Throws<Exception>(() => DBOperatorFactory.GetDbOperator());

			// the pool is built once, so a fresh domain is needed to build it with a negative size
			AppDomain domain = AppDomain.CreateDomain("negative pool", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				// DoCallBack needs a static method with no arguments, so the negative-size check
				// lives in its own method and runs inside the new domain.
				domain.DoCallBack(NegativePoolSizeTurnsPoolingOff);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		static void NegativePoolSizeTurnsPoolingOff()
		{
			AppConfig.SetAppConfig(new Setter { Conn = AppConfig.DBConnectionString, Type = "SQL SERVER", Pool = -1 });
			Assert.AreNotSame(DBOperator.Instance(), DBOperator.Instance());
		}

		[Test]
		public void A_server_that_cannot_be_reached_raises_DBException()
		{
			// Port 1, a two-second timeout and Pooling=false make the connection fail quickly and
			// stop ADO.NET from reusing an existing connection.
			AppConfig.SetAppConfig(new Setter { Conn = "Data Source=127.0.0.1,1;User ID=sa;Password=sa;Connect Timeout=2;Pooling=false", Type = "SQL SERVER", Pool = 0 });
			StringAssert.Contains("数据库连接出错", Assert.Throws<DBException>(() => DBOperator.Instance().Open()).Message);
		}

		[Test]
		public void Shared_operators_are_handed_out_in_turn_whatever_the_pool_size_says_later()
		{
			new DBCommand();
			// The two-argument overload sets the pool size to 4, but the shared pool already built
			// keeps its earlier size, so eight calls return fewer than eight distinct operators.
			AppConfig.SetAppConfig(AppConfig.DBConnectionString, "SQL SERVER");
			Assert.AreEqual(4, AppConfig.PooledConnectionCount);
			HashSet<DBOperator> seen = new HashSet<DBOperator>();
			for (int i = 0; i < 8; i++)
				seen.Add(DBOperator.Instance());
			Assert.Less(seen.Count, 8);
			// Eight threads make eight million calls in total, and afterwards Instance must still
			// return one of the operators seen before, so the hand-out position never leaves the
			// pool under contention.
			System.Threading.Tasks.Parallel.For(0, 8, t =>
			{
				for (int i = 0; i < 1000000; i++)
					DBOperator.Instance();
			});
			CollectionAssert.Contains(seen, DBOperator.Instance(), "threads calling at once stay inside the pool");
		}

		[Test]
		public void Queue_pool_hands_out_open_operators_takes_them_back_and_resets()
		{
			// getPoolManager returns the shared queue pool, which starts with the two operators
			// that app.config's pool size gives.
			SqlConnectionPool pool = SqlConnectionPool.getPoolManager();
			Assert.AreEqual(2, pool.Count);
			DBOperator op = DBOperatorFactory.GetDbOperatorFromPool();
			Assert.AreEqual(1, pool.Count);
			Assert.AreEqual(ConnectionState.Open, op.State);
			Assert.AreEqual(5, op.QueryScalar("select 5"));
			// Close leaves a pooled operator's connection open, so it can go back into the queue
			// still usable.
			op.Close();
			Assert.AreEqual(ConnectionState.Open, op.State, "a pooled operator keeps its connection");
			Assert.AreSame(op, pool.enqueue(op));
			Assert.AreEqual(2, pool.Count);

			// The third dequeue finds the queue empty and builds a new operator instead of
			// failing, and Count stays at 0.
			DBOperator[] ops = { pool.dequeue(), pool.dequeue(), pool.dequeue() };
			Assert.AreEqual(0, pool.Count);
			Assert.AreEqual(6, ops[2].QueryScalar("select 6"), "an empty queue makes a new operator");
			Assert.AreSame(ops[0], pool.enqueue(ops[0]));
			Assert.AreSame(ops[1], pool.enqueue(ops[1]));
			// The queue holds at most its configured size, so enqueue returns null for a third
			// operator.
			Assert.IsNull(pool.enqueue(ops[2]), "a full queue drops the surplus operator");
			Assert.AreEqual(7, pool.dequeue().QueryScalar("select 7"));
			// Reset refills the queue to its configured size, which is 2 here, after the dequeue
			// above left 1.
			pool.Reset();
			Assert.AreEqual(2, pool.Count);
		}

		[Test]
		public void Registry_readers_build_connection_strings()
		{
			// The test values are written under HKEY_USERS; each reader below builds a string for
			// a different provider from the same four values.
			const string key = @"DA.Tests\Connection";
			using (RegistryKey rk = Registry.Users.CreateSubKey(key))
			{
				rk.SetValue("ServerIP", "127.0.0.1,51433");
				rk.SetValue("UserID", "sa");
				rk.SetValue("PWD", "pw");
				rk.SetValue("DbName", "DA");
			}
			try
			{
				string sql = AppConfigSetter.GetRegSqlConnStr(key);
				Assert.AreEqual("data source=127.0.0.1,51433;User ID=sa;password=pw;Initial Catalog=DA;pooling=true; Max Pool Size=250;Min Pool Size=10;Connect Timeout=100", sql);
				Assert.AreEqual(7, new DBCommand(sql, "SQL SERVER").QueryScalar("select 7"));
				Assert.AreEqual("Provider=SQLOLEDB;data source=127.0.0.1,51433;User ID=sa;password=pw;Initial Catalog=DA;Connect Timeout=200", AppConfigSetter.GetRegAdoSqlConnStr(key));
				Assert.AreEqual("Server=127.0.0.1,51433;uid=sa;pwd=pw;Pooling=true;Min Pool Size=0;Max Pool Size=30;Connection Lifetime=0", AppConfigSetter.GetRegOraClientConnStr(key));
				Assert.AreEqual("Provider=MSDAORA;data source=127.0.0.1,51433;User ID=sa;password=pw;persist security info=True", AppConfigSetter.GetRegOleDbOraConnStr(key));
				Assert.AreEqual("driver={Microsoft ODBC for Oracle};server=127.0.0.1,51433;UID=sa;PWD=pw", AppConfigSetter.GetRegAdoOraConnStr(key));
				// A key that does not exist raises DBException instead of returning an empty
				// string.
				Assert.Throws<DBException>(() => AppConfigSetter.GetRegSqlConnStr(@"DA.Tests\Missing"));
			}
			finally
			{
				// Deleting the whole tree removes the parent key as well as the Connection subkey.
				Registry.Users.DeleteSubKeyTree("DA.Tests");
			}
		}
	}

	public class SqlHelperTests
	{
		[Test]
		public void Instance_queries_read_ConnStr()
		{
			Assert.IsTrue(SqlHelper.db.Addupdate("CREATE TABLE da_helper (id int PRIMARY KEY, name varchar(20))"));
			Assert.IsTrue(SqlHelper.db.Addupdate("insert into da_helper (id, name) values (1, 'a')"));
			// Addupdate reports a primary-key violation by returning false instead of throwing.
			Assert.IsFalse(SqlHelper.db.Addupdate("insert into da_helper (id, name) values (1, 'again')"));
			Assert.AreEqual("a", SqlHelper.db.DTQuerry("select name from da_helper where id = 1").Rows[0]["name"]);
			Assert.AreEqual(1, SqlHelper.db.Querry("select id from da_helper").Count);

			// DTQuerry lets the SqlException through; MESException then takes its NativeErrorCode
			// from the inner exception, 208 being SQL Server's error for an unknown object name.
			SqlException e = Assert.Throws<SqlException>(() => SqlHelper.db.DTQuerry("select * from no_such_table"));
			MESException wrapped = new MESException("SC", 1, e, new string[0]);
			Assert.AreEqual(208, wrapped.NativeErrorCode);
		}

		[Test]
		public void SqlManager_commands_read_the_conn_connection_string()
		{
			SqlHelper.db.Addupdate("CREATE TABLE da_managed (id int PRIMARY KEY, name varchar(20))");
			// SqlManager takes its parameters through a collection initializer, so each
			// SqlParameter is added to the command.
			SqlManager insert = new SqlManager("insert into da_managed (id, name) values (@id, @name)", CommandType.Text)
				{ new SqlParameter("@id", 1), new SqlParameter("@name", "m") };
			Assert.AreEqual(1, SqlHelper.ExecAddU(insert));
			// ExecAddU returns the number of affected rows, and a duplicate key yields 0 rather
			// than an exception.
			Assert.AreEqual(0, SqlHelper.ExecAddU(new SqlManager("insert into da_managed (id, name) values (1, 'again')", CommandType.Text)));
			DataTable dt = SqlHelper.ExecFill(new SqlManager("select name from da_managed where id = @id", CommandType.Text) { new SqlParameter("@id", 1) });
			Assert.AreEqual("m", dt.Rows[0]["name"]);
		}
	}
}
