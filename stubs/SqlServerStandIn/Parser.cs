using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn {
	enum K { Word, Var, Sys, Str, Num, Sym }

	struct Tok {
		public K K;
		public string T;
		public Tok(K k, string t) { K = k; T = t; }
		public bool Is(string w) => K == K.Word && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
		public bool Sym(string s) => K == K.Sym && T == s;
		public override string ToString() => T;
	}

	class TsqlError : Exception {
		public readonly int Number;
		public readonly byte Class, State;
		public TsqlError(int number, string message, byte cls = 16, byte state = 1) : base(message) { Number = number; Class = cls; State = state; }
	}

	// Statements of the T-SQL subset
	abstract class St { }
	class Block : St { public List<St> Body = new(); }
	class Declare : St { public List<(string Name, string Type, List<Tok> Expr)> Vars = new(); }
	class SetVar : St { public string Name; public List<Tok> Expr; }
	class NoCount : St { public bool On; }
	class SelectAssign : St { public List<string> Names = new(); public List<Tok> Query; }
	class Sql : St { public string Kind, Table; public List<Tok> Toks; }
	class If : St { public List<Tok> Cond; public St Then, Else; }
	class While : St { public List<Tok> Cond; public St Body; }
	class Return : St { public List<Tok> Expr; }
	class RaiseError : St { public List<List<Tok>> Args; }
	class Exec : St { public string RetVar, Proc; public List<Tok> Dynamic; public List<(string Name, List<Tok> Expr, bool Output)> Args = new(); }
	class CreateTable : St { public string Name; public List<Tok> Def; }
	class Nop : St { }
	class Proc : St { public string Name; public List<(string Name, string Type, List<Tok> Default, bool Output)> Params = new(); public List<St> Body; }

	class Parser {
		static readonly HashSet<string> Kw = new(StringComparer.OrdinalIgnoreCase) {
			"select", "insert", "update", "delete", "declare", "set", "if", "else", "while", "begin", "end", "return", "raiserror",
			"exec", "execute", "create"
		};
		readonly List<Tok> t;
		int p;
		Parser(List<Tok> toks) { t = toks; }

		public static List<St> Parse(string text) {
			var ps = new Parser(Lex(text));
			var l = new List<St>();
			while (ps.p < ps.t.Count) {
				if (ps.t[ps.p].Sym(";")) { ps.p++; continue; }
				l.Add(ps.Stmt());
			}
			return l;
		}

		public static List<Tok> Lex(string s) {
			var r = new List<Tok>();
			int i = 0, n = s.Length;
			char At(int k) => k < n ? s[k] : '\0';
			static bool IdStart(char c) => char.IsLetter(c) || c == '_' || c == '#';
			static bool IdChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';
			while (i < n) {
				char c = s[i];
				if (char.IsWhiteSpace(c)) { i++; continue; }
				if (c == '-' && At(i + 1) == '-') { while (i < n && s[i] != '\n') i++; continue; }
				if (c == '/' && At(i + 1) == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
				// The N prefix is dropped, so Unicode and non-Unicode literals give the same
				// token, unlike SQL Server, which types them differently. An unclosed quote runs
				// to the end of the text instead of raising an error.
				if (c == '\'' || (c == 'N' || c == 'n') && At(i + 1) == '\'') {
					if (c != '\'') i++;
					var sb = new StringBuilder();
					for (i++; i < n; i++) {
						if (s[i] == '\'') { if (At(i + 1) == '\'') { sb.Append('\''); i++; } else break; }
						else sb.Append(s[i]);
					}
					i++;
					r.Add(new Tok(K.Str, sb.ToString()));
					continue;
				}
				if (c == '@') {
					int j = i + 1;
					if (At(j) == '@') j++;
					while (j < n && IdChar(s[j])) j++;
					r.Add(new Tok(At(i + 1) == '@' ? K.Sys : K.Var, s.Substring(i, j - i)));
					i = j;
					continue;
				}
				if (char.IsDigit(c) || c == '.' && char.IsDigit(At(i + 1))) {
					int j = i;
					while (j < n && (char.IsDigit(s[j]) || s[j] == '.')) j++;
					if (j < n && (s[j] == 'e' || s[j] == 'E') && (char.IsDigit(At(j + 1)) || (At(j + 1) == '-' || At(j + 1) == '+') && char.IsDigit(At(j + 2)))) {
						j += 2;
						while (j < n && char.IsDigit(s[j])) j++;
					}
					r.Add(new Tok(K.Num, s.Substring(i, j - i)));
					i = j;
					continue;
				}
				if (IdStart(c) || c == '[' || c == '"') {
					int j = i;
					while (true) {
						if (j < n && s[j] == '[') { int e = s.IndexOf(']', j); j = e < 0 ? n : e + 1; }
						else if (j < n && s[j] == '"') { int e = s.IndexOf('"', j + 1); j = e < 0 ? n : e + 1; }
						else if (j < n && s[j] == '*') j++;
						else while (j < n && IdChar(s[j])) j++;
						if (j < n && s[j] == '.' && (IdStart(At(j + 1)) || At(j + 1) == '[' || At(j + 1) == '"' || At(j + 1) == '*' || At(j + 1) == '.')) j++;
						else break;
					}
					r.Add(new Tok(K.Word, s.Substring(i, j - i)));
					i = j;
					continue;
				}
				var two = i + 1 < n ? s.Substring(i, 2) : "";
				if (two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=") { r.Add(new Tok(K.Sym, two)); i += 2; continue; }
				r.Add(new Tok(K.Sym, c.ToString()));
				i++;
			}
			return r;
		}

		// helpers on token lists
		public static int Match(List<Tok> l, int open) {
			int d = 0;
			for (int i = open; i < l.Count; i++) {
				if (l[i].Sym("(")) d++;
				else if (l[i].Sym(")") && --d == 0) return i;
			}
			throw new TsqlError(102, "Incorrect syntax: missing ')'.");
		}

		public static List<List<Tok>> Split(List<Tok> l, int s, int e) {
			var r = new List<List<Tok>>();
			int d = 0, st = s;
			for (int i = s; i < e; i++) {
				if (l[i].Sym("(")) d++;
				else if (l[i].Sym(")")) d--;
				else if (d == 0 && l[i].Sym(",")) { r.Add(l.GetRange(st, i - st)); st = i + 1; }
			}
			r.Add(l.GetRange(st, e - st));
			return r;
		}

		/// <summary>
		/// Only the last part of a multi-part name is kept, so schema and database are lost and
		/// dbo.T and x.T name the same table, unlike SQL Server.
		/// </summary>
		public static string Name(Tok k) {
			var s = k.T;
			if (s.EndsWith("]")) s = s.Substring(s.LastIndexOf('['));
			else if (s.EndsWith("\"")) s = s.Substring(s.LastIndexOf('"', s.Length - 2));
			else s = s.Substring(s.LastIndexOf('.') + 1);
			return s.Trim('[', ']', '"');
		}

		public static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

		public static string TypeText(List<Tok> l, ref int i) {
			var sb = new StringBuilder(l[i++].T);
			if (i < l.Count && l[i].Sym("(")) {
				int j = Match(l, i);
				sb.Append('(').Append(string.Join("", l.GetRange(i + 1, j - i - 1).Select(x => x.T))).Append(')');
				i = j + 1;
			}
			return sb.ToString().Trim('[', ']');
		}

		public static string BaseType(string type) {
			if (type == null) return "";
			int k = type.IndexOf('(');
			return (k < 0 ? type : type.Substring(0, k)).Trim().Trim('[', ']').ToLowerInvariant();
		}

		public static int TypeLength(string type) {
			int k = type.IndexOf('(');
			if (k < 0) return -1;
			var a = type.Substring(k + 1).TrimEnd(')').Split(',');
			return int.TryParse(a[0], out var n) ? n : -1;
		}

		public static int TypeScale(string type) {
			int k = type.IndexOf(',');
			return k < 0 ? 0 : int.Parse(type.Substring(k + 1).TrimEnd(')'));
		}

		// ---- statements ----
		bool Is(string w) => p < t.Count && t[p].Is(w);
		bool AtSym(string s) => p < t.Count && t[p].Sym(s);
		TsqlError Syntax() => new TsqlError(102, p < t.Count ? "Incorrect syntax near '" + t[p].T + "'." : "Incorrect syntax near the end of the batch.");

		// the tokens from here to the end of the current statement (or the next top-level comma, or a stop word)
		List<Tok> Scan(bool comma = false, params string[] stops) {
			int s = p, d = 0, cs = 0;
			for (; p < t.Count; p++) {
				var x = t[p];
				if (x.Sym("(")) d++;
				else if (x.Sym(")")) { if (d == 0) break; d--; }
				else if (d == 0) {
					if (x.Sym(";") || comma && cs == 0 && x.Sym(",")) break;
					if (x.K != K.Word) continue;
					if (x.Is("case")) cs++;
					else if (x.Is("end") && cs > 0) cs--;
					else if (cs == 0 && stops.Any(x.Is)) break;
					else if (cs == 0 && Kw.Contains(x.T)) break;
				}
			}
			return t.GetRange(s, p - s);
		}

		St Stmt() {
			if (p >= t.Count) throw Syntax();
			var k = t[p];
			if (k.K != K.Word) throw Syntax();
			int start = p;
			switch (k.T.ToLowerInvariant()) {
			case "begin": {
				p++;
				var b = new Block();
				while (!Is("end")) {
					if (p >= t.Count) throw Syntax();
					if (AtSym(";")) { p++; continue; }
					b.Body.Add(Stmt());
				}
				p++;
				return b;
			}
			case "declare": {
				p++;
				var dcl = new Declare();
				while (true) {
					if (p >= t.Count || t[p].K != K.Var) throw Syntax();
					var name = t[p++].T;
					if (Is("as")) p++;
					if (Is("table") || Is("cursor")) throw new TsqlError(102, "DECLARE of a table or cursor variable is not supported by the stand-in.");
					var type = TypeText(t, ref p);
					List<Tok> e = null;
					if (AtSym("=")) { p++; e = Scan(true); }
					dcl.Vars.Add((name, type, e));
					if (AtSym(",")) { p++; continue; }
					break;
				}
				return dcl;
			}
			case "set": {
				p++;
				if (p < t.Count && t[p].K == K.Var) {
					var name = t[p++].T;
					if (p >= t.Count || t[p].K != K.Sym) throw Syntax();
					var op = t[p++].T;
					var e = Scan();
					if (op != "=") {
						if (op.Length != 2 || op[1] != '=') throw Syntax();
						e = new List<Tok> { new Tok(K.Var, name), new Tok(K.Sym, op.Substring(0, 1)), new Tok(K.Sym, "(") }.Concat(e).Append(new Tok(K.Sym, ")")).ToList();
					}
					return new SetVar { Name = name, Expr = e };
				}
				// Any SET option other than NOCOUNT ON or OFF is parsed and then ignored, whereas
				// SQL Server applies it.
				var opts = Scan();
				if (opts.Count == 2 && opts[0].Is("nocount")) return new NoCount { On = opts[1].Is("on") };
				return new Nop();
			}
			case "select": {
				p++;
				int q = p;
				while (q < t.Count && (t[q].Is("distinct") || t[q].Is("all"))) q++;
				if (q < t.Count && t[q].Is("top")) q += t[q + 1].Sym("(") ? Match(t, q + 1) - q + 1 : 2;
				if (q + 1 < t.Count && t[q].K == K.Var && t[q + 1].Sym("=")) {
					var sa = new SelectAssign();
					var query = t.GetRange(start, q - start);
					p = q;
					while (true) {
						sa.Names.Add(t[p].T);
						p += 2;
						query.AddRange(Scan(true, "from", "where", "group", "order", "having", "into"));
						if (!AtSym(",")) break;
						query.Add(t[p++]);
						if (p + 1 >= t.Count || t[p].K != K.Var || !t[p + 1].Sym("=")) throw Syntax();
					}
					query.AddRange(Scan());
					sa.Query = query;
					return sa;
				}
				Scan();
				return new Sql { Kind = "select", Toks = t.GetRange(start, p - start) };
			}
			case "insert": {
				p++;
				if (Is("into")) p++;
				var table = Name(t[p++]);
				if (AtSym("(")) p = Match(t, p) + 1;
				if (Is("select")) p++;
				else if (Is("exec") || Is("execute")) throw new TsqlError(102, "INSERT ... EXEC is not supported by the stand-in.");
				Scan();
				var toks = t.GetRange(start, p - start);
				if (!toks[1].Is("into")) toks.Insert(1, new Tok(K.Word, "INTO"));
				return new Sql { Kind = "insert", Table = table, Toks = toks };
			}
			case "update": {
				p++;
				var table = Name(t[p++]);
				if (!Is("set")) throw Syntax();
				p++;
				Scan();
				return new Sql { Kind = "update", Table = table, Toks = t.GetRange(start, p - start) };
			}
			case "delete": {
				p++;
				Scan();
				var toks = t.GetRange(start, p - start);
				if (!toks[1].Is("from")) toks.Insert(1, new Tok(K.Word, "FROM"));
				return new Sql { Kind = "delete", Table = Name(toks[2]), Toks = toks };
			}
			case "if": {
				p++;
				var st = new If { Cond = Scan() };
				while (AtSym(";")) p++;
				st.Then = Stmt();
				while (AtSym(";") && p + 1 < t.Count && t[p + 1].Is("else")) p++;
				if (Is("else")) { p++; st.Else = Stmt(); }
				return st;
			}
			case "while": {
				p++;
				var cond = Scan();
				return new While { Cond = cond, Body = Stmt() };
			}
			case "return": {
				p++;
				var r = new Return();
				if (p < t.Count && !AtSym(";") && !(t[p].K == K.Word && Kw.Contains(t[p].T))) r.Expr = Scan();
				return r;
			}
			case "raiserror": {
				p++;
				if (!AtSym("(")) throw Syntax();
				int j = Match(t, p);
				var r = new RaiseError { Args = Split(t, p + 1, j) };
				p = j + 1;
				// The WITH options are skipped and not kept on the statement, so NOWAIT, LOG and
				// SETERROR have no effect here.
				if (Is("with")) { p++; while (p < t.Count && (t[p].Is("nowait") || t[p].Is("log") || t[p].Is("seterror") || t[p].Sym(","))) p++; }
				return r;
			}
			case "exec": case "execute": {
				p++;
				var ex = new Exec();
				if (AtSym("(")) {
					int j = Match(t, p);
					ex.Dynamic = t.GetRange(p + 1, j - p - 1);
					p = j + 1;
					return ex;
				}
				if (p + 1 < t.Count && t[p].K == K.Var && t[p + 1].Sym("=")) { ex.RetVar = t[p].T; p += 2; }
				ex.Proc = Name(t[p++]);
				var args = Scan();
				if (args.Count > 0)
					foreach (var a in Split(args, 0, args.Count)) {
						var e = a;
						string name = null;
						bool output = false;
						if (e.Count > 1 && e[0].K == K.Var && e[1].Sym("=")) { name = e[0].T; e = e.GetRange(2, e.Count - 2); }
						if (e.Count > 1 && (e[^1].Is("output") || e[^1].Is("out"))) { output = true; e = e.GetRange(0, e.Count - 1); }
						ex.Args.Add((name, e, output));
					}
				return ex;
			}
			case "create": {
				p++;
				if (Is("table")) {
					p++;
					var name = Name(t[p++]);
					if (!AtSym("(")) throw Syntax();
					int j = Match(t, p);
					var ct = new CreateTable { Name = name, Def = t.GetRange(p + 1, j - p - 1) };
					p = j + 1;
					while (p < t.Count && !AtSym(";") && !(t[p].K == K.Word && Kw.Contains(t[p].T))) p++; // ON [PRIMARY], WITH (...)
					return ct;
				}
				if (Is("proc") || Is("procedure")) {
					p++;
					var pr = new Proc { Name = Name(t[p++]) };
					bool paren = AtSym("(");
					if (paren) p++;
					while (p < t.Count && t[p].K == K.Var) {
						var pn = t[p++].T;
						if (Is("as")) p++;
						var type = TypeText(t, ref p);
						List<Tok> def = null;
						bool output = false;
						if (AtSym("=")) {
							p++;
							def = new List<Tok> { t[p++] };
							if (def[0].Sym("-") || def[0].Sym("+")) def.Add(t[p++]);
						}
						if (Is("output") || Is("out")) { output = true; p++; }
						if (Is("readonly")) p++;
						pr.Params.Add((pn, type, def, output));
						if (AtSym(",")) p++;
					}
					if (paren && AtSym(")")) p++;
					while (p < t.Count && !Is("as")) p++;
					p++;
					var body = new List<St>();
					while (p < t.Count) {
						if (AtSym(";")) { p++; continue; }
						body.Add(Stmt());
					}
					pr.Body = body;
					return pr;
				}
				var rest = Scan();
				// CLUSTERED and NONCLUSTERED are removed, so an index or key keeps no such kind
				// here, unlike SQL Server.
				return new Sql { Kind = "other", Toks = t.GetRange(start, p - start).Where(x => !x.Is("clustered") && !x.Is("nonclustered")).ToList() };
			}
			}
			throw Syntax();
		}
	}
}
