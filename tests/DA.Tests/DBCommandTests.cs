/*
 * Checks DBCommand's query, transaction and stored-procedure calls against a live database that
 * one-time setup fills with table da_item and six procedures, all reached through one shared
 * DBCommand. Each test writes rows with its own ids (1–2, 11–12, 21–23, 31–32, 41–42, 51), so its
 * counts and sums stay correct whatever the order of tests. Setup must run first, because every
 * test needs the shared field and the schema. Two tests also confirm that the same object still
 * answers a query after a call has thrown.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using NUnit.Framework;

namespace DA.Tests
{
	/// <summary>
	/// The generic jobs of DBCommand against the stand-in SQL Server, configured from app.config.
	/// Each test works on its own rows of the table created here.
	/// </summary>
	public class DBCommandTests
	{
		/// <summary>
		/// Built once in setup with no arguments and shared by every test and by Count, so a
		/// failure that left it unusable would break the tests after it.
		/// </summary>
		DBCommand db;

		[OneTimeSetUp]
		public void CreateTableAndProcedures()
		{
			db = new DBCommand();
			// qty is nullable so row 12 can hold NULL and the DataSet test can see DBNull.Value.
			db.ExecQry("CREATE TABLE da_item (id int PRIMARY KEY, name varchar(20) NOT NULL, qty int NULL)");
			// isnull turns an empty sum into 0 instead of NULL, and RETURN 9 gives a return value
			// that differs from any output value, so StoValues can be checked by position.
			db.ExecQry(@"CREATE PROCEDURE da_item_stock @minqty int, @total int OUTPUT AS
BEGIN
SELECT @total = isnull(sum(qty), 0) FROM da_item WHERE qty >= @minqty
SELECT id, name, qty FROM da_item WHERE qty >= @minqty ORDER BY id
RETURN 9
END");
			// @Flag is '0' when the id already exists and '1' after an insert; @count counts the
			// whole table, which is why the Hashtable test compares it with Count("1 = 1").
			db.ExecQry(@"CREATE PROCEDURE da_item_add @id int, @name varchar(20), @Flag varchar(1) OUTPUT, @count int OUTPUT AS
BEGIN
IF EXISTS (SELECT id FROM da_item WHERE id = @id)
SET @Flag = '0'
ELSE
BEGIN
INSERT INTO da_item (id, name, qty) VALUES (@id, @name, 1)
SET @Flag = '1'
END
SELECT @count = count(*) FROM da_item
END");
			db.ExecQry(@"CREATE PROCEDURE da_item_find @name varchar(20) AS
SELECT id, name FROM da_item WHERE name LIKE @name ORDER BY id");
			// @name is varchar(20), the size the caller gives the output parameter below.
			db.ExecQry(@"CREATE PROCEDURE da_item_name @id int, @name varchar(20) OUTPUT AS
SELECT @name = name FROM da_item WHERE id = @id");
			// Echoes the image parameter back as a one-row, one-column result, so bytes can be
			// sent and compared.
			db.ExecQry("CREATE PROCEDURE da_item_blob @data image AS SELECT @data");
			// Returns two columns that are both named id, so building a DataTable from the result
			// hits a duplicate column name.
			db.ExecQry("CREATE PROCEDURE da_item_ids_twice AS SELECT id, id FROM da_item");
		}

		/// <summary>
		/// The condition is pasted into the SQL, so it only takes the literal conditions written in
		/// these tests; Count("id = 23") runs "select count(*) from da_item where id = 23".
		/// </summary>
		int Count(string where)
		{
			return Convert.ToInt32(db.QueryScalar("select count(*) from da_item where " + where));
		}

		[Test]
		public void Non_queries_with_and_without_parameters()
		{
			// Covers the three ExecQry forms: plain SQL, parallel arrays of names and values, and
			// a single name and value.
			Assert.IsTrue(db.ExecQry("insert into da_item (id, name, qty) values (1, 'one', 5)"));
			Assert.IsTrue(db.ExecQry("insert into da_item (id, name, qty) values (@id, @name, @qty)",
				new[] { "@id", "@name", "@qty" }, new object[] { 2, "two", 7 }));
			Assert.IsTrue(db.ExecQry("update da_item set qty = qty + 1 where id = @id", "@id", 2));
			Assert.AreEqual(8, Convert.ToInt32(db.QueryScalar("select qty from da_item where id = 2")));
			// One name paired with two values must throw, and the count of 2 that follows shows
			// that neither row was deleted.
			Assert.Throws<DBException>(() => db.ExecQry("delete from da_item where id = @id", new[] { "@id" }, new object[] { 1, 2 }));
			Assert.AreEqual(2, Count("id in (1, 2)"));
		}

		[Test]
		public void Queries_to_DataSet_DataTable_DataRow_reader_and_scalar()
		{
			// Row 12 stores a NULL qty, which the DataSet checks read back.
			db.TransExec(new[] { "insert into da_item (id, name, qty) values (11, 'q1', 1)",
				"insert into da_item (id, name, qty) values (12, 'q2', NULL)" });
			const string sql = "select id, name, qty from da_item where id between 11 and 12 order by id";

			DataSet ds = db.QryDataSet(sql);
			Assert.AreEqual(2, ds.Tables[0].Rows.Count);
			Assert.AreEqual("q2", ds.Tables[0].Rows[1]["name"]);
			Assert.AreEqual(DBNull.Value, ds.Tables[0].Rows[1]["qty"]);
			Assert.AreEqual(2, db.QryDataSet(sql, "items").Tables["items"].Rows.Count);

			// The empty middle statement yields no table, yet the names Table0 and Table2 show
			// that each table is named by its statement's index in the array.
			DataSet many = db.QryDataSet(new[] { "select id from da_item where id = 11", "", "select name from da_item where id = 12" });
			CollectionAssert.AreEqual(new[] { "Table0", "Table2" }, new[] { many.Tables[0].TableName, many.Tables[1].TableName });
			Assert.AreEqual("q2", many.Tables["Table2"].Rows[0][0]);

			Assert.AreEqual(11, db.QryTable(sql).Rows[0]["id"]);
			Assert.AreEqual(2, db.QryTable(sql, "items").Rows.Count);
			Assert.AreEqual("q1", db.QryDataRow(sql)["name"]);
			// With no matching row the result is null rather than an empty row.
			Assert.IsNull(db.QryDataRow("select id from da_item where id = -1"));
			DataTable byReader = db.QueryTable(sql);
			CollectionAssert.AreEqual(new[] { "id", "name", "qty" }, new[] { byReader.Columns[0].ColumnName, byReader.Columns[1].ColumnName, byReader.Columns[2].ColumnName });
			Assert.AreEqual("q2", byReader.Rows[1]["name"]);

			// The using block closes the reader before db runs the next query.
			using (IDataReader reader = db.QueryReader(sql))
			{
				Assert.IsTrue(reader.Read());
				Assert.AreEqual("q1", reader.GetString(1));
			}
			Assert.AreEqual("q2", db.QueryScalar("select name from da_item where id = 12"));
			// Ordering by id desc puts row 12 first, so field 1 of the first row is "q2".
			Assert.AreEqual("q2", db.GetFieldValue(sql + " desc", 1));
			// With no row the result is an empty string, not null.
			Assert.AreEqual("", db.GetFieldValue("select name from da_item where id = -1", 0));
		}

		[Test]
		public void A_failing_statement_raises_DBException_naming_the_SQL()
		{
			DBException e = Assert.Throws<DBException>(() => db.QryDataSet("select * from no_such_table"));
			StringAssert.Contains("select * from no_such_table", e.Message);
			Assert.Throws<DBException>(() => db.QueryScalar("select nothing from"));
			Assert.Throws<DBException>(() => db.GetFieldValue("select * from no_such_table", 0));
			// An out-of-range column on a one-column result must also raise DBException, and the
			// next line shows db still works afterwards.
			Assert.Throws<DBException>(() => db.GetFieldValue("select 1", 5), "the reader is closed after a bad index too");
			Assert.AreEqual(1, Convert.ToInt32(db.QueryScalar("select 1")));
		}

		[Test]
		public void TransExec_commits_all_statements_or_none()
		{
			// The null and blank entries do not fail the batch; only the two inserts write rows.
			Assert.IsTrue(db.TransExec(new[] { "insert into da_item (id, name) values (21, 'a')", null, " ",
				"insert into da_item (id, name) values (22, 'b')" }));
			Assert.AreEqual(2, Count("id in (21, 22)"));

			// The second insert repeats primary key 21, so the test expects the whole batch
			// undone: id 23 is absent and row 21 keeps the name 'a'.
			DBException e = Assert.Throws<DBException>(() => db.TransExec(new[] {
				"insert into da_item (id, name) values (23, 'c')",
				"insert into da_item (id, name) values (21, 'duplicate')" }));
			StringAssert.Contains("duplicate", e.Message);
			Assert.AreEqual(0, Count("id = 23"));
			Assert.AreEqual("a", db.QueryScalar("select name from da_item where id = 21"));
		}

		/// <summary>
		/// Fills the four properties and leaves DBParamSize unset, so callers that need a size set
		/// it themselves.
		/// </summary>
		static DBParameter Param(string name, DBParameterType type, DBParameterDirection direction, object value)
		{
			DBParameter p = new DBParameter();
			p.DBParamName = name;
			p.DBParamType = type;
			p.DBParamDirection = direction;
			p.DBParamValue = value;
			return p;
		}

		[Test]
		public void Stored_procedure_with_DBParameter_inputs_and_outputs()
		{
			db.TransExec(new[] { "insert into da_item (id, name, qty) values (31, 's1', 100)",
				"insert into da_item (id, name, qty) values (32, 's2', 200)" });
			// @minqty is passed as the string "100" with type Int, and only rows 31 (qty 100) and
			// 32 (qty 200) reach that minimum, so @total is 100 + 200 = 300; the same array is
			// reused across all the calls below.
			DBParameter[] args = { Param("@minqty", DBParameterType.Int, DBParameterDirection.Input, "100"),
				Param("@total", DBParameterType.Int, DBParameterDirection.Output, 0),
				Param("@return", DBParameterType.Int, DBParameterDirection.ReturnValue, 0) };

			Assert.AreEqual(300, db.StoValue("da_item_stock", args));
			// The outputs come back in parameter order: @total 300, then the return value 9.
			Assert.AreEqual(new object[] { 300, 9 }, db.StoValues("da_item_stock", args));
			Assert.IsTrue(db.ExecSto("da_item_stock", args));
			DataTable table = db.StoTable("da_item_stock", args);
			Assert.AreEqual(2, table.Rows.Count);
			Assert.AreEqual("s2", table.Rows[1]["name"]);
			Assert.AreEqual("s2", db.StoTable("da_item_stock", "stock", args).Rows[1]["name"]);
			Assert.AreEqual(2, db.StoDataSet("da_item_stock", args).Tables[0].Rows.Count);
			// ORDER BY id puts row 31 first.
			using (IDataReader reader = db.StoReader("da_item_stock", args))
			{
				Assert.IsTrue(reader.Read());
				Assert.AreEqual(31, reader.GetInt32(0));
			}
			// a varchar output comes back whole when the caller gives its size
			DBParameter name = Param("@name", DBParameterType.String, DBParameterDirection.Output, "B");
			// 20 matches the procedure's varchar(20), while the initial value "B" is only one
			// character long.
			name.DBParamSize = 20;
			Assert.AreEqual("s2", db.StoValue("da_item_name", new[] { Param("@id", DBParameterType.Int, DBParameterDirection.Input, 32), name }));
			// A null parameter array with an unknown procedure still has to surface as
			// DBException.
			Assert.Throws<DBException>(() => db.ExecSto("no_such_procedure", null));
			byte[] data = { 0, 1, 254 };
			CollectionAssert.AreEqual(data, (byte[])db.StoTable("da_item_blob", new[] { Param("@data", DBParameterType.Blob, DBParameterDirection.Input, data) }).Rows[0][0]);
		}

		[Test]
		public void Stored_procedures_run_inside_the_open_transaction()
		{
			// A separate operator on the ConnStr app setting runs Open, BeginTrans, ExecSto,
			// RollbackTrans and Close in that order; once rolled back, id 51 is invisible to db.
			DBOperator op = new SqlDBOperator(System.Configuration.ConfigurationManager.AppSettings["ConnStr"]);
			op.Open();
			op.BeginTrans();
			DBParameter flag = Param("@Flag", DBParameterType.String, DBParameterDirection.Output, "0");
			flag.DBParamSize = 1;
			Assert.IsTrue(op.ExecSto("da_item_add", new[] { Param("@id", DBParameterType.Int, DBParameterDirection.Input, 51),
				Param("@name", DBParameterType.String, DBParameterDirection.Input, "t1"), flag,
				Param("@count", DBParameterType.Int, DBParameterDirection.Output, 0) }));
			op.RollbackTrans();
			op.Close();
			Assert.AreEqual(0, Count("id = 51"));
		}

		[Test]
		public void Stored_procedure_with_the_Hashtable_convention()
		{
			// Plain keys are inputs and keys prefixed "0:" are outputs; after the call,
			// args["0:Flag"] holds "1", so output values are written back into the same Hashtable.
			Hashtable args = new Hashtable();
			args["id"] = 41;
			args["name"] = "h1";
			args["0:Flag"] = "0";
			args["0:count"] = 0;
			bool ok;
			db.ExecSpNonRec(args, "da_item_add", out ok);
			Assert.IsTrue(ok);
			Assert.AreEqual("1", args["0:Flag"]);
			Assert.AreEqual("h1", db.QueryScalar("select name from da_item where id = 41"));

			Hashtable outValue;
			args["0:Flag"] = "0";
			// Id 41 already exists, so the procedure leaves @Flag at '0', ok is false and no
			// output values come back.
			db.ExecSpReturn(args, "da_item_add", out ok, out outValue);
			Assert.IsFalse(ok, "the id exists, so the procedure reports failure");
			Assert.AreEqual(0, outValue.Count);

			args["id"] = 42;
			args["0:Flag"] = "0";
			db.ExecSpReturn(args, "da_item_add", out ok, out outValue);
			Assert.IsTrue(ok);
			CollectionAssert.AreEquivalent(new[] { "0:Flag", "0:count" }, outValue.Keys);
			// Both rows 41 and 42 are named "h1", so the pattern "h%" below matches two rows, and
			// row index 1 is id 42, returned as the text "42".
			Assert.AreEqual(Count("1 = 1"), outValue["0:count"]);

			db.ExecSpNone(new Hashtable { { "name", "h_" } }, "da_item_find");
			DataTable rows;
			db.ExecSpRecord(new Hashtable { { "name", "h%" } }, "da_item_find", out ok, out rows);
			Assert.IsTrue(ok);
			Assert.AreEqual("42", rows.Rows[1]["id"], "values come back as text");
			// With no match, ok is false and the table has no columns at all.
			db.ExecSpRecord(new Hashtable { { "name", "none%" } }, "da_item_find", out ok, out rows);
			Assert.IsFalse(ok);
			Assert.AreEqual(0, rows.Columns.Count);
			// The duplicate column name escapes as DuplicateNameException rather than DBException.
			Assert.Throws<DuplicateNameException>(() => db.ExecSpRecord(new Hashtable(), "da_item_ids_twice", out ok, out rows));
			Assert.AreEqual(1, Convert.ToInt32(db.QueryScalar("select 1")), "the reader is closed when reading throws");
		}

		[Test]
		public void Server_clock()
		{
			string now = db.GetSvrDayTime();
			DateTime server = DateTime.ParseExact(now, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			// Allows five minutes of drift between the server and the local clock.
			Assert.Less(Math.Abs((server - DateTime.Now).TotalMinutes), 5);
			string day = db.GetSvrDay();
			Assert.AreEqual(now.Substring(0, 10), day);
			DateTime today = DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			// The next and previous values are one month away, not one day; AddMonths moves a 31st
			// to the last day of a shorter month.
			Assert.AreEqual(today.AddMonths(1).ToString("yyyy-MM-dd"), db.GetNextSvrDay());
			Assert.AreEqual(today.AddMonths(-1).ToString("yyyy-MM-dd"), db.GetPrevSvrDay());
			// A query that returns no row yields the all-zero timestamp text.
			Assert.AreEqual("0000-00-00 00:00:00", db.GetSvrDayTime("select name from da_item where id = -1"));
		}
	}
}
