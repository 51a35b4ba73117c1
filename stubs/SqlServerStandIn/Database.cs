using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn {
	// The SQLite database of one run (in memory, shared by the SQLite connections of the client connections, each
	// with its own transaction), what the stand-in knows of its tables, and the stored procedures loaded into it.
	class Database : IDisposable {
		public class Table { public string Name, Identity; public Dictionary<string, string> Types = new(StringComparer.OrdinalIgnoreCase); }
		public readonly ConcurrentDictionary<string, Table> Tables = new(StringComparer.OrdinalIgnoreCase);
		public readonly ConcurrentDictionary<string, Proc> Procs = new(StringComparer.OrdinalIgnoreCase);
		public readonly ConcurrentDictionary<string, bool> StringColumns = new(StringComparer.OrdinalIgnoreCase);
		readonly string name = "sqlstandin-" + Guid.NewGuid().ToString("N");
		readonly SqliteConnection keeper; // the in-memory database lives while one connection to it is open
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public Database() { keeper = Open(); }

		public SqliteConnection Open() {
			var cn = new SqliteConnection("Data Source=" + name + ";Mode=Memory;Cache=Shared;Pooling=False;Default Timeout=10");
			cn.Open();
			cn.CreateCollation("TSQL", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
			cn.CreateFunction("getdate", () => Fmt(DateTime.Now), false);
			cn.CreateFunction<object, object>("dt", x => Dt(x), true);
			cn.CreateFunction<string, object, object>("tsql_convert", (t, x) => Convert(t, x, null), true);
			cn.CreateFunction<string, object, object, object>("tsql_convert", (t, x, s) => Convert(t, x, s), true);
			cn.CreateFunction<string, object, object, object>("dateadd", (p, n, x) => DateAdd(p, n, x), true);
			cn.CreateFunction<object, object>("year", x => Null(x) ? null : (object)(long)Date(Dt(x)).Value.Year, true);
			cn.CreateFunction<object, object>("len", x => Null(x) ? null : (object)(long)Str(x).TrimEnd(' ').Length, true);
			cn.CreateFunction<object, object, object>("tsql_left", (x, n) => Null(x) || Null(n) ? null : Left(Str(x), (int)Long(n)), true);
			cn.CreateFunction<object, object>("ceiling", x => Null(x) ? null : x is long ? x : Math.Ceiling(Dbl(x)), true);
			using (var c = cn.CreateCommand()) {
				c.CommandText = "PRAGMA trusted_schema=ON";
				c.ExecuteNonQuery();
			}
			return cn;
		}

		public void LoadSchema(string file) {
			var text = File.ReadAllText(file);
			using var s = new Session(this, null);
			var batch = new StringBuilder();
			int n = 0;
			foreach (var line in (text + "\nGO\n").Split('\n')) {
				if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) {
					n++;
					if (batch.ToString().Trim().Length > 0) {
						try { s.RunBatch(batch.ToString()); }
						catch (Exception e) { Console.Error.WriteLine("schema " + Path.GetFileName(file) + " batch " + n + ": " + e.Message + "\n  " + batch.ToString().Trim().Split('\n')[0]); }
					}
					batch.Clear();
				} else batch.Append(line).Append('\n');
			}
		}

		// CREATE TABLE: T-SQL column definitions to SQLite. Declared types stay (they give the result-set
		// column types); IDENTITY becomes INTEGER PRIMARY KEY AUTOINCREMENT or a numbering trigger; character
		// columns compare case-insensitively and without trailing spaces (COLLATE TSQL); datetime columns are
		// kept as text 'yyyy-MM-dd HH:mm:ss.fff' by triggers.
		public void CreateTable(SqliteConnection cn, string name, List<Tok> def) {
			var items = Parser.Split(def, 0, def.Count).Where(it => it.Count > 0).ToList();
			static bool IsConstraint(List<Tok> it) => it[0].Is("primary") || it[0].Is("constraint") || it[0].Is("unique") || it[0].Is("foreign") || it[0].Is("check");
			// the primary key columns, and the identity column (it becomes the rowid when it is the key or there is none)
			var pkCols = new List<string>();
			List<Tok> pkItem = null;
			string idCol = null;
			foreach (var it in items) {
				if (IsConstraint(it)) {
					int k = it.FindIndex(x => x.Sym("("));
					if (it.Any(x => x.Is("primary")) && k > 0) {
						pkItem = it;
						pkCols.AddRange(it.GetRange(k + 1, Parser.Match(it, k) - k - 1).Where(x => x.K == K.Word && !x.Is("asc") && !x.Is("desc")).Select(Parser.Name));
					}
				} else {
					if (it.Any(x => x.Is("primary"))) pkCols.Add(Parser.Name(it[0]));
					if (it.Any(x => x.Is("identity"))) idCol = Parser.Name(it[0]);
				}
			}
			bool idRowid = idCol != null && (pkCols.Count == 0 || pkCols.Count == 1 && string.Equals(pkCols[0], idCol, StringComparison.OrdinalIgnoreCase));
			var t = new Table { Name = name, Identity = idCol };
			var cols = new List<string>();
			var triggers = new List<string>();
			foreach (var it in items) {
				if (IsConstraint(it)) {
					if (!(idRowid && it == pkItem)) cols.Add(Join(it));
					continue;
				}
				var col = Parser.Name(it[0]);
				int i = 1;
				var type = Parser.TypeText(it, ref i);
				var tb = Parser.BaseType(type);
				t.Types[col] = type;
				if (Session.IsStringType(type)) StringColumns[col] = true;
				var rest = new StringBuilder();
				bool pk = false;
				long seed = 1;
				for (; i < it.Count; i++) {
					var x = it[i];
					if (x.Is("identity")) {
						if (i + 1 < it.Count && it[i + 1].Sym("(")) {
							int j = Parser.Match(it, i + 1);
							// Only the seed is read and the increment is ignored, so numbers
							// always step by 1. SQL Server steps by the increment given.
							if (j > i + 2) seed = long.Parse(it[i + 2].T, Inv);
							i = j;
						}
					} else if (x.Is("primary")) { pk = true; i++; }
					else if (x.Is("collate")) i++;
					else if (x.Is("clustered") || x.Is("nonclustered")) { }
					else if (x.Is("default")) {
						i++;
						var d = it[i];
						if (d.Sym("(")) {
							int j = Parser.Match(it, i);
							var inner = it.GetRange(i + 1, j - i - 1);
							while (inner.Count > 2 && inner[0].Sym("(")) inner = inner.GetRange(1, inner.Count - 2);
							rest.Append(" DEFAULT (").Append(Default(inner)).Append(')');
							i = j;
						} else if (d.Is("getdate") && i + 2 < it.Count) { rest.Append(" DEFAULT (").Append(Default(it.GetRange(i, 3))).Append(')'); i += 2; }
						else if (d.Sym("-")) { rest.Append(" DEFAULT -").Append(it[i + 1].T); i++; }
						else rest.Append(" DEFAULT ").Append(d.K == K.Str ? Parser.Quote(d.T) : d.T);
					} else rest.Append(' ').Append(x.K == K.Str ? Parser.Quote(x.T) : x.T);
				}
				if (col.Equals(idCol, StringComparison.OrdinalIgnoreCase)) {
					if (idRowid) {
						cols.Add("[" + col + "] INTEGER PRIMARY KEY AUTOINCREMENT");
						if (seed != 1) triggers.Add("INSERT INTO sqlite_sequence (name, seq) VALUES ('" + name + "', " + (seed - 1) + ")");
						continue;
					}
					rest.Replace(" NOT NULL", ""); // the trigger numbers the row after the insert
					// max() + 1 hands a number out again after the highest row is deleted. SQL
					// Server's identity does not reuse it.
					triggers.Add("CREATE TRIGGER [" + name + "_" + col + "_identity] AFTER INSERT ON [" + name + "] WHEN NEW.[" + col + "] IS NULL BEGIN UPDATE [" + name +
						"] SET [" + col + "] = (SELECT ifnull(max([" + col + "]), " + (seed - 1) + ") + 1 FROM [" + name + "]) WHERE rowid = NEW.rowid; END");
				}
				if (tb is "datetime" or "smalldatetime" or "date" or "datetime2")
					foreach (var ev in new[] { "INSERT", "UPDATE OF [" + col + "]" })
						triggers.Add("CREATE TRIGGER [" + name + "_" + col + "_" + ev.Substring(0, 6) + "] AFTER " + ev + " ON [" + name + "] WHEN typeof(NEW.[" + col +
							"]) <> 'null' AND NEW.[" + col + "] IS NOT dt(NEW.[" + col + "]) BEGIN UPDATE [" + name + "] SET [" + col + "] = dt(NEW.[" + col + "]) WHERE rowid = NEW.rowid; END");
				var sqlType = type.Replace("(max)", "", StringComparison.OrdinalIgnoreCase);
				cols.Add("[" + col + "] " + sqlType + (pk ? " PRIMARY KEY" : "") + rest + (Session.IsStringType(type) ? " COLLATE TSQL" : ""));
			}
			Exec(cn, "CREATE TABLE [" + name + "] (" + string.Join(", ", cols) + ")");
			foreach (var tr in triggers) Exec(cn, tr);
			Tables[name] = t;
		}

		static string Default(List<Tok> l) {
			if (l.Count >= 1 && (l[0].Is("getdate") || l[0].Is("current_timestamp"))) return "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')";
			return Join(l);
		}

		static string Join(List<Tok> l) => string.Join(" ", l.Where(x => !x.Is("clustered") && !x.Is("nonclustered")).Select(x => x.K == K.Str ? Parser.Quote(x.T) : x.T));

		static void Exec(SqliteConnection cn, string sql) {
			using var c = cn.CreateCommand();
			c.CommandText = sql;
			c.ExecuteNonQuery();
		}

		public void Dispose() => keeper.Dispose();

		// ---- values and the T-SQL functions that SQLite lacks ----
		public static string Fmt(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
		public static bool Null(object x) => x == null || x is DBNull;
		public static string Str(object x) => x switch {
			null or DBNull => null,
			string s => s,
			double d => d.ToString("R", Inv),
			float f => ((double)f).ToString("R", Inv),
			byte[] b => Encoding.UTF8.GetString(b),
			IFormattable f => f.ToString(null, Inv),
			_ => x.ToString()
		};
		/// <summary>
		/// A string such as '1.5' becomes 1 here. SQL Server refuses it with error 245.
		/// </summary>
		public static long Long(object x) => x switch {
			long l => l,
			int i => i,
			double d => (long)Math.Truncate(d),
			bool b => b ? 1 : 0,
			string s when s.Trim() == "" => 0,
			string s when long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l) => l,
			string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) => (long)Math.Truncate(d),
			_ => throw new TsqlError(245, "Conversion failed when converting the value '" + Str(x) + "' to data type int.")
		};
		public static double Dbl(object x) => x switch {
			long l => l,
			int i => i,
			double d => d,
			decimal m => (double)m,
			string s when s.Trim() == "" => 0,
			string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) => d,
			_ => throw new TsqlError(8114, "Error converting data type varchar to float: '" + Str(x) + "'.")
		};
		static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss" };
		public static DateTime? Date(object x) {
			if (x is string s) {
				s = s.Trim();
				if (s == "") return new DateTime(1900, 1, 1);
				if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out var d)) return d;
				if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out d)) return d;
				if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
			}
			if (x is DateTime dt) return dt;
			return null;
		}
		public static object Dt(object x) {
			if (Null(x)) return null;
			var d = Date(x);
			if (d == null) throw new TsqlError(241, "Conversion failed when converting date and/or time from character string '" + Str(x) + "'.");
			return Fmt(d.Value);
		}
		/// <summary>
		/// A negative length gives an empty string here. SQL Server's LEFT raises an error for it.
		/// </summary>
		static string Left(string s, int n) => s.Substring(0, Math.Max(0, Math.Min(s.Length, n)));

		static object Convert(string type, object x, object style) {
			if (Null(x)) return null;
			var b = Parser.BaseType(type);
			int n = Parser.TypeLength(type);
			if (b == "date") return Null(Dt(x)) ? null : Fmt(Date(x).Value.Date);
			if (Scalar(b, type, x) is object r) return r;
			var s = Str(x);
			if (!Null(style) && x is string && Date(x) is DateTime d) {
				// A style number not listed here falls back to the millisecond format. SQL Server
				// rejects a style it does not know.
				var f = Long(style) switch {
					20 or 120 => "yyyy-MM-dd HH:mm:ss", 21 or 121 or 25 => "yyyy-MM-dd HH:mm:ss.fff", 23 => "yyyy-MM-dd", 112 => "yyyyMMdd",
					102 => "yyyy.MM.dd", 111 => "yyyy/MM/dd", 8 or 108 => "HH:mm:ss", 101 => "MM/dd/yyyy", 103 => "dd/MM/yyyy", _ => "yyyy-MM-dd HH:mm:ss.fff"
				};
				s = d.ToString(f, Inv);
			}
			if (n < 0 && !(b is "text" or "ntext") && !type.Contains("max", StringComparison.OrdinalIgnoreCase)) n = 30;
			if (n >= 0 && s.Length > n) s = s.Substring(0, n);
			if (n >= 0 && (b == "char" || b == "nchar")) s = s.PadRight(n);
			return s;
		}

		// a value (not null) of a numeric, date-and-time or binary type; null for the other types
		public static object Scalar(string baseType, string type, object x) => baseType switch {
			"int" or "bigint" or "smallint" or "tinyint" => Long(x),
			"bit" => Long(x) != 0 ? 1L : 0L,
			"float" or "real" => Dbl(x),
			"decimal" or "numeric" => Math.Round(Dbl(x), Parser.TypeScale(type), MidpointRounding.AwayFromZero),
			"money" or "smallmoney" => Math.Round(Dbl(x), 4, MidpointRounding.AwayFromZero),
			"datetime" or "smalldatetime" or "date" or "datetime2" => Dt(x),
			"binary" or "varbinary" or "image" => x is byte[] ? x : Encoding.UTF8.GetBytes(Str(x)),
			_ => null
		};

		static string Part(string p) => p.ToLowerInvariant() switch {
			"yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
			"dy" or "y" or "dayofyear" => "dayofyear", "dd" or "d" or "day" => "day", "wk" or "ww" or "week" => "week",
			"dw" or "w" or "weekday" => "weekday", "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute",
			"ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond", var o => o
		};

		static object DateAdd(string p, object n, object x) {
			if (Null(n) || Null(x)) return null;
			var d = Date(Dt(x)).Value;
			long k = Long(n);
			int i = (int)k;
			return Fmt(Part(p) switch {
				"year" => d.AddYears(i), "quarter" => d.AddMonths(3 * i), "month" => d.AddMonths(i),
				"day" or "dayofyear" or "weekday" => d.AddDays(k), "week" => d.AddDays(7 * k), "hour" => d.AddHours(k),
				"minute" => d.AddMinutes(k), "second" => d.AddSeconds(k), "millisecond" => d.AddMilliseconds(k),
				_ => throw new TsqlError(155, "'" + p + "' is not a recognized dateadd option.")
			});
		}
	}
}
