/*
 * Runs T-SQL for one connection. Each batch or procedure body is parsed into statements and run in
 * order against a Scope of variables, and the current scope is remembered so that translation can
 * bind its variables. Procedure calls and dynamic SQL get fresh scopes, and output parameters are
 * copied back into the caller's scope after the call. Transaction nesting is counted here: only
 * the outermost begin or commit reaches SQLite, and any rollback ends the whole transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn {
	class Var { public string Type; public object Value; }
	class Scope { public Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase); public bool NoCount; }
	class Arg { public string Name, Type; public object Value; public bool Default; }

	// One client connection's T-SQL interpreter: control flow, variables and procedure calls run here; each
	// statement that touches data (and each expression) is translated and run on this session's SQLite connection,
	// with the @variables bound as SQLite parameters.
	class Session : IDisposable {
		enum Flow { Next, Return }
		readonly Database db;
		public readonly SqliteConnection Cn;
		public Reply Out;
		public Func<bool> Cancelled; // an attention (cancel) from the client arrived
		public int Depth;
		int tranCount, status;
		long tranId;
		object identity;
		long rowcount;
		Scope cur;
		Dictionary<string, object> used;

		public Session(Database db, Reply output) { this.db = db; Out = output ?? new Reply(); Cn = db.Open(); }
		public void Dispose() { if (tranCount > 0) Rollback(); Cn.Dispose(); }

		public static bool IsStringType(string type) => Parser.BaseType(type) is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "uniqueidentifier";

		public void RunBatch(string text) => RunList(Parser.Parse(text), new Scope());

		// sp_executesql: the statement runs with the RPC's parameters as its variables
		public Scope RunWith(string text, IEnumerable<Arg> args) {
			var sc = new Scope();
			foreach (var a in args) sc.Vars[a.Name] = new Var { Type = a.Type, Value = Coerce(a.Value, a.Type) };
			Depth++;
			try { RunList(Parser.Parse(text), sc); } finally { Depth--; }
			return sc;
		}

		public int CallProc(string name, List<Arg> args, out Scope sc, out Proc pr) {
			if (!db.Procs.TryGetValue(name, out pr)) throw new TsqlError(2812, "Could not find stored procedure '" + name + "'.");
			sc = new Scope { NoCount = cur?.NoCount ?? false };
			var given = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			int pos = 0;
			foreach (var a in args) {
				(string Name, string Type, List<Tok> Default, bool Output) d;
				if (!string.IsNullOrEmpty(a.Name)) {
					var n = a.Name.StartsWith("@") ? a.Name : "@" + a.Name;
					d = pr.Params.FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
					if (d.Name == null) throw new TsqlError(8145, n + " is not a parameter for procedure " + pr.Name + ".");
				} else {
					if (pos >= pr.Params.Count) throw new TsqlError(8144, "Procedure or function " + pr.Name + " has too many arguments specified.");
					d = pr.Params[pos];
				}
				pos++;
				if (a.Default) continue;
				sc.Vars[d.Name] = new Var { Type = d.Type, Value = Coerce(a.Value, d.Type) };
				given.Add(d.Name);
			}
			foreach (var d in pr.Params)
				if (!given.Contains(d.Name)) {
					if (d.Default == null) throw new TsqlError(201, "Procedure or function '" + pr.Name + "' expects parameter '" + d.Name + "', which was not supplied.");
					sc.Vars[d.Name] = new Var { Type = d.Type, Value = Coerce(Eval(d.Default, sc), d.Type) };
				}
			Depth++;
			var saved = cur;
			try { return RunList(pr.Body, sc) == Flow.Return ? status : 0; } finally { Depth--; cur = saved; }
		}

		Flow RunList(List<St> l, Scope sc) {
			foreach (var st in l) {
				var f = Run(st, sc);
				if (f != Flow.Next) return f;
			}
			return Flow.Next;
		}

		Flow Run(St st, Scope sc) {
			if (Cancelled != null && Cancelled()) throw new OperationCanceledException();
			cur = sc;
			switch (st) {
			case Block b: return RunList(b.Body, sc);
			case Declare d:
				foreach (var v in d.Vars) sc.Vars[v.Name] = new Var { Type = v.Type, Value = v.Expr == null ? null : Coerce(Eval(v.Expr, sc), v.Type) };
				break;
			case SetVar s: {
				var v = Get(sc, s.Name);
				v.Value = Coerce(Eval(s.Expr, sc), v.Type);
				break;
			}
			case NoCount n: sc.NoCount = n.On; break;
			case SelectAssign sa: {
				using var c = Cmd(sa.Query, sc);
				using var r = c.ExecuteReader();
				long n = 0;
				while (r.Read()) {
					n++;
					for (int i = 0; i < sa.Names.Count; i++) {
						var v = Get(sc, sa.Names[i]);
						v.Value = Coerce(r.IsDBNull(i) ? null : r.GetValue(i), v.Type);
					}
				}
				rowcount = n;
				break;
			}
			case Sql q: RunSql(q, sc); break;
			case If i:
				if (Cond(i.Cond, sc)) return Run(i.Then, sc);
				if (i.Else != null) return Run(i.Else, sc);
				break;
			case While w:
				while (Cond(w.Cond, sc)) {
					var f = Run(w.Body, sc);
					if (f == Flow.Return) return f;
				}
				break;
			case Return r:
				status = r.Expr == null ? 0 : (int)Database.Long(Eval(r.Expr, sc) ?? 0L);
				return Flow.Return;
			case RaiseError re: {
				var a = re.Args.Select(x => Eval(x, sc)).ToList();
				var msg = Format(Database.Str(a[0]) ?? "", a.Skip(3).ToList());
				int sev = a.Count > 1 ? (int)Database.Long(a[1]) : 16;
				byte state = (byte)(a.Count > 2 ? Database.Long(a[2]) : 1);
				// In SQL Server, a RAISERROR of severity 11 to 18 outside TRY sends the error and
				// the batch goes on with the next statement. Here, any severity above 10 throws,
				// which ends the whole batch or RPC.
				if (sev > 10) throw new TsqlError(50000, msg, (byte)Math.Min(sev, 25), state);
				Out.Info(50000, msg, (byte)sev, state);
				break;
			}
			case Exec ex: RunExec(ex, sc); break;
			case CreateTable ct: db.CreateTable(Cn, ct.Name, ct.Def); break;
			case Proc pr: db.Procs[pr.Name] = pr; break;
			}
			return Flow.Next;
		}

		void RunExec(Exec ex, Scope sc) {
			if (ex.Dynamic != null) {
				var text = Database.Str(Eval(ex.Dynamic, sc));
				var saved = cur;
				try { RunList(Parser.Parse(text ?? ""), new Scope { NoCount = sc.NoCount }); } finally { cur = saved; }
				return;
			}
			var args = ex.Args.Select(a => a.Expr.Count == 1 && a.Expr[0].Is("default") ? new Arg { Name = a.Name, Default = true } : new Arg { Name = a.Name, Value = Eval(a.Expr, sc) }).ToList();
			int st = CallProc(ex.Proc, args, out var ps, out var pr);
			cur = sc;
			for (int i = 0; i < ex.Args.Count; i++) {
				var a = ex.Args[i];
				if (!a.Output || a.Expr.Count != 1 || a.Expr[0].K != K.Var) continue;
				var pname = a.Name ?? (i < pr.Params.Count ? pr.Params[i].Name : null);
				if (pname != null && ps.Vars.TryGetValue(pname, out var pv)) {
					var v = Get(sc, a.Expr[0].T);
					v.Value = Coerce(pv.Value, v.Type);
				}
			}
			if (ex.RetVar != null) Get(sc, ex.RetVar).Value = (long)st;
		}

		void RunSql(Sql q, Scope sc) {
			using var c = Cmd(q.Toks, sc);
			if (q.Kind == "select") {
				using var r = c.ExecuteReader();
				rowcount = Out.ResultSet(r, db);
				Out.StatementDone(Depth > 0, 0xC1, rowcount, sc.NoCount);
				return;
			}
			int n;
			try { n = c.ExecuteNonQuery(); }
			catch (SqliteException e) { throw Map(e, q.Table); }
			rowcount = n;
			if (q.Kind == "insert" && n > 0 && q.Table != null && db.Tables.TryGetValue(q.Table, out var t) && t.Identity != null) {
				using var ic = Cn.CreateCommand();
				ic.CommandText = "SELECT [" + t.Identity + "] FROM [" + t.Name + "] WHERE rowid = last_insert_rowid()";
				identity = ic.ExecuteScalar();
			}
			if (q.Kind != "other") Out.StatementDone(Depth > 0, (ushort)(q.Kind == "insert" ? 0xC3 : q.Kind == "delete" ? 0xC4 : 0xC5), n, sc.NoCount);
		}

		public static TsqlError Map(SqliteException e, string table) {
			var m = e.Message;
			int k = m.IndexOf(": '", StringComparison.Ordinal);
			var inner = k >= 0 ? m.Substring(k + 3) : m;
			if (inner.EndsWith("'.")) inner = inner.Substring(0, inner.Length - 2);
			switch (e.SqliteExtendedErrorCode) {
			case 1555: case 2067: return new TsqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo." + table + "'. (" + inner + ")");
			case 1299: return new TsqlError(515, "Cannot insert the value NULL into column '" + inner.Substring(inner.LastIndexOf('.') + 1) + "', table 'dbo." + table + "'; column does not allow nulls. (" + inner + ")");
			case 787: case 275: return new TsqlError(547, "The statement conflicted with a FOREIGN KEY or CHECK constraint on table 'dbo." + table + "'. (" + inner + ")");
			}
			if (inner.StartsWith("no such table: ")) return new TsqlError(208, "Invalid object name '" + inner.Substring(15) + "'.");
			if (inner.StartsWith("no such column: ")) return new TsqlError(207, "Invalid column name '" + inner.Substring(16) + "'.");
			if (inner.Contains(" has no column named ")) return new TsqlError(207, "Invalid column name '" + inner.Substring(inner.LastIndexOf(' ') + 1) + "'.");
			if (inner.StartsWith("Conversion failed") || inner.StartsWith("Error converting")) return new TsqlError(inner.Contains("date") ? 241 : 245, inner); // from a stand-in function
			return new TsqlError(e.SqliteErrorCode == 1 ? 102 : 50000, inner);
		}

		// ---- transactions: the client's begin/commit/rollback (TM requests) ----
		public void Begin() {
			if (tranCount++ > 0) return;
			Plain("BEGIN");
			tranId++;
			Out.EnvChange(8, BitConverter.GetBytes(tranId), new byte[0]);
		}

		public void Commit() {
			if (tranCount == 0) throw new TsqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			if (--tranCount > 0) return;
			Plain("COMMIT");
			Out.EnvChange(9, new byte[0], BitConverter.GetBytes(tranId));
		}

		public void Rollback() {
			if (tranCount == 0) throw new TsqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			tranCount = 0;
			try { Plain("ROLLBACK"); } catch (SqliteException) { }
			Out.EnvChange(10, new byte[0], BitConverter.GetBytes(tranId));
		}

		public bool InTran => tranCount > 0;
		public long TranId => tranCount > 0 ? tranId : 0;

		void Plain(string sql) {
			using var c = Cn.CreateCommand();
			c.CommandText = sql;
			c.ExecuteNonQuery();
		}

		// ---- expressions ----
		Var Get(Scope sc, string name) {
			if (sc.Vars.TryGetValue(name, out var v)) return v;
			throw new TsqlError(137, "Must declare the scalar variable \"" + name + "\".");
		}

		object Eval(List<Tok> e, Scope sc) {
			if (e.Count == 1 && e[0].K == K.Var) return Get(sc, e[0].T).Value;
			if (e.Count == 1 && e[0].K == K.Str) return e[0].T;
			using var c = Cmd(e, sc, "SELECT ");
			var r = c.ExecuteScalar();
			return r is DBNull ? null : r;
		}

		bool Cond(List<Tok> e, Scope sc) {
			using var c = Cmd(e, sc, "SELECT CASE WHEN ", " THEN 1 ELSE 0 END");
			return Database.Long(c.ExecuteScalar()) == 1;
		}

		SqliteCommand Cmd(List<Tok> toks, Scope sc, string prefix = "", string suffix = "") {
			cur = sc;
			used = new Dictionary<string, object>();
			var c = Cn.CreateCommand();
			c.CommandText = prefix + Tr(toks, 0, toks.Count).Sql + suffix;
			foreach (var u in used) c.Parameters.AddWithValue(u.Key, u.Value ?? DBNull.Value);
			return c;
		}

		string Bind(string name, object value) {
			var p = "@" + name.TrimStart('@').ToLowerInvariant();
			used[p] = value is double d && (double.IsNaN(d) || double.IsInfinity(d)) ? null : value;
			return p;
		}

		static readonly HashSet<string> StringFuncs = new(StringComparer.OrdinalIgnoreCase) { "ltrim", "rtrim" };

		// T-SQL expression/statement tokens to SQLite text: @variables become parameters, T-SQL functions become
		// SQLite or stand-in functions, TOP becomes LIMIT, + between strings becomes ||.
		(string Sql, bool Str) Tr(List<Tok> l, int s, int e) {
			var parts = new List<(string X, bool Str, bool Plus)>();
			string limit = null;
			for (int i = s; i < e; i++) {
				var k = l[i];
				switch (k.K) {
				case K.Str: parts.Add((Parser.Quote(k.T), true, false)); break;
				case K.Num: parts.Add((k.T, false, false)); break;
				case K.Var: {
					var v = Get(cur, k.T);
					bool str = IsStringType(v.Type); // compared as T-SQL does: ignoring case and trailing spaces
					parts.Add((Bind(k.T, v.Value) + (str ? " COLLATE TSQL" : ""), str, false));
					break;
				}
				case K.Sys:
					// Only @@ROWCOUNT is known here. Any other @@ name, such as @@IDENTITY or
					// @@ERROR, gives error 137, although SQL Server defines them.
					parts.Add((k.T.ToLowerInvariant() switch {
						"@@rowcount" => Bind("__rowcount", rowcount),
						_ => throw new TsqlError(137, "Must declare the scalar variable \"" + k.T + "\".")
					}, false, false));
					break;
				case K.Sym:
					if (k.T == "(") {
						int j = Parser.Match(l, i);
						var r = Tr(l, i + 1, j);
						parts.Add(("(" + r.Sql + ")", r.Str, false));
						i = j;
					} else parts.Add((k.T, false, k.T == "+"));
					break;
				case K.Word: {
					if (k.Is("select")) {
						parts.Add(("SELECT", false, false));
						if (i + 1 < e && l[i + 1].Is("distinct")) { parts.Add(("DISTINCT", false, false)); i++; }
						if (i + 1 < e && l[i + 1].Is("top")) {
							i += 2;
							if (l[i].Sym("(")) { int j = Parser.Match(l, i); limit = Tr(l, i + 1, j).Sql; i = j; }
							else limit = Tr(l, i, i + 1).Sql;
						}
						break;
					}
					if (i + 1 < e && l[i + 1].Sym("(")) {
						int j = Parser.Match(l, i + 1);
						var fr = Func(k, l, i + 2, j);
						parts.Add((fr.Item1, fr.Item2, false));
						i = j;
						break;
					}
					parts.Add((k.T, db.StringColumns.ContainsKey(Parser.Name(k)), false));
					break;
				}
				}
			}
			var sb = new StringBuilder();
			bool cat = false;
			for (int i = 0; i < parts.Count; i++) {
				if (parts[i].Plus && (i > 0 && parts[i - 1].Str || i + 1 < parts.Count && parts[i + 1].Str)) { sb.Append(" || "); cat = true; }
				else sb.Append(parts[i].X).Append(' ');
			}
			if (limit != null) sb.Append(" LIMIT ").Append(limit);
			return (sb.ToString(), cat || parts.Count == 1 && parts[0].Str);
		}

		(string, bool) Func(Tok f, List<Tok> l, int s, int e) {
			var name = f.T.ToLowerInvariant();
			List<string> Args(int from = 0) => (s == e ? new List<List<Tok>>() : Parser.Split(l, s, e)).Skip(from).Select(a => Tr(a, 0, a.Count).Sql).ToList();
			string Part() => "'" + l[s].T.ToLowerInvariant() + "'";
			switch (name) {
			case "isnull": case "coalesce": {
				var a = Parser.Split(l, s, e).Select(x => Tr(x, 0, x.Count)).ToList();
				return ((name == "isnull" ? "ifnull" : "coalesce") + "(" + string.Join(", ", a.Select(x => x.Sql)) + ")", a.Any(x => x.Str));
			}
			case "convert": {
				int i = s;
				var type = Parser.TypeText(l, ref i);
				return ("tsql_convert(" + Parser.Quote(type) + ", " + string.Join(", ", Args(1)) + ")", IsStringType(type));
			}
			case "cast": {
				int a = s, d = 0;
				for (; a < e; a++) {
					if (l[a].Sym("(")) d++;
					else if (l[a].Sym(")")) d--;
					else if (d == 0 && l[a].Is("as")) break;
				}
				int i = a + 1;
				var type = Parser.TypeText(l, ref i);
				return ("tsql_convert(" + Parser.Quote(type) + ", " + Tr(l, s, a).Sql + ")", IsStringType(type));
			}
			case "dateadd": return (name + "(" + Part() + ", " + string.Join(", ", Args(1)) + ")", false);
			case "substring": return ("substr(" + string.Join(", ", Args()) + ")", true);
			case "left": return ("tsql_" + name + "(" + string.Join(", ", Args()) + ")", true);
			case "len": return ("len(" + string.Join(", ", Args()) + ")", false);
			case "scope_identity": return (Bind("__identity", identity), false);
			}
			var inner = Tr(l, s, e).Sql;
			return (f.T + "(" + inner + ")", StringFuncs.Contains(name));
		}

		// a value assigned to a variable or parameter takes the variable's type
		public static object Coerce(object v, string type) {
			if (Database.Null(v)) return null;
			if (Database.Scalar(Parser.BaseType(type), type, v) is object r) return r;
			if (!IsStringType(type)) return v;
			var s = Database.Str(v);
			int n = Parser.TypeLength(type);
			return n > 0 && s.Length > n ? s.Substring(0, n) : s; // char(n) is not padded: T-SQL compares without trailing spaces, SQLite would not
		}

		static string Format(string msg, List<object> args) {
			var sb = new StringBuilder();
			int a = 0;
			for (int i = 0; i < msg.Length; i++) {
				if (msg[i] == '%' && i + 1 < msg.Length) {
					int j = i + 1;
					while (j < msg.Length && "-+ #0123456789.".IndexOf(msg[j]) >= 0) j++;
					// Width, precision and flags are skipped, not applied, so each conversion
					// inserts only the argument's plain string form. SQL Server's RAISERROR
					// applies them, for example padding a number with %5d.
					if (j < msg.Length && "sdiuxXo".IndexOf(msg[j]) >= 0) {
						sb.Append(a < args.Count ? Database.Str(args[a++]) ?? "(null)" : "(null)");
						i = j;
						continue;
					}
					if (msg[i + 1] == '%') { sb.Append('%'); i++; continue; }
				}
				sb.Append(msg[i]);
			}
			return sb.ToString();
		}
	}
}
