/*
 * Converts values between TDS wire form and the interpreter's long, double, string, byte[] or null
 * values, and writes a reply's tokens into a memory buffer. TdsType reads parameter types and
 * values, and for result sets picks each column's type from its declared SQLite type or from the
 * values themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn {
	// A TDS type: what COLMETADATA, RPC parameters and RETURNVALUE carry
	class TdsType {
		public byte Type;
		public int MaxLen;
		public byte Prec, Scale;
		public byte[] Coll;
		public static readonly byte[] ServerCollation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };

		public bool Plp => MaxLen == 0xFFFF && Type is 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD;
		public bool ShortLen => Type is 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD;
		public bool LongLen => Type is 0x23 or 0x63 or 0x22;
		public bool Unicode => Type is 0xE7 or 0xEF or 0x63;
		public bool Ansi => Type is 0xA7 or 0xAF or 0x23;
		public bool Binary => Type is 0xA5 or 0xAD or 0x22;
		static int FixedLen(byte t) => t switch {
			0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B or 0x3A or 0x7A => 4, 0x7F or 0x3E or 0x3D or 0x3C => 8, 0x1F => 0, _ => -1
		};

		public static TdsType Int(int len) => new TdsType { Type = 0x26, MaxLen = len };
		public static TdsType NVarChar(bool max) => new TdsType { Type = 0xE7, MaxLen = max ? 0xFFFF : 8000, Coll = ServerCollation };

		// the type name the interpreter gives a variable of this type
		public string Name => Type switch {
			0x26 => MaxLen switch { 1 => "tinyint", 2 => "smallint", 8 => "bigint", _ => "int" },
			0x30 => "tinyint", 0x34 => "smallint", 0x38 => "int", 0x7F => "bigint",
			0x68 or 0x32 => "bit", 0x6D or 0x3E or 0x3B => "float", 0x6E or 0x3C or 0x7A => "money",
			0x6A or 0x6C => "decimal(" + Prec + "," + Scale + ")", 0x6F or 0x3D or 0x3A or 0x28 or 0x2A => "datetime",
			0xA7 => "varchar", 0xAF => "char(" + MaxLen + ")", 0xE7 => "nvarchar", 0xEF => "nchar(" + MaxLen / 2 + ")", 0x23 => "text", 0x63 => "ntext", 0x24 => "uniqueidentifier",
			_ => "varbinary"
		};

		public static TdsType Read(BinaryReader r) {
			var t = new TdsType { Type = r.ReadByte() };
			if (FixedLen(t.Type) >= 0) { t.MaxLen = FixedLen(t.Type); return t; }
			switch (t.Type) {
			case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: t.MaxLen = r.ReadByte(); break;
			case 0x6A: case 0x6C: t.MaxLen = r.ReadByte(); t.Prec = r.ReadByte(); t.Scale = r.ReadByte(); break;
			case 0x28: break;
			case 0x29: case 0x2A: case 0x2B: t.Scale = r.ReadByte(); break;
			case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.MaxLen = r.ReadUInt16(); t.Coll = r.ReadBytes(5); break;
			case 0xA5: case 0xAD: t.MaxLen = r.ReadUInt16(); break;
			case 0x23: case 0x63: t.MaxLen = r.ReadInt32(); t.Coll = r.ReadBytes(5); break;
			case 0x22: t.MaxLen = r.ReadInt32(); break;
			// Any parameter type not listed here is refused with error 8009, while SQL Server also
			// takes types such as xml and table-valued parameters.
			default: throw new TsqlError(8009, "The stand-in does not take parameters of TDS type 0x" + t.Type.ToString("X2") + ".");
			}
			return t;
		}

		public void Write(BinaryWriter w) {
			w.Write(Type);
			if (FixedLen(Type) >= 0) return;
			switch (Type) {
			case 0x6A: case 0x6C: w.Write((byte)MaxLen); w.Write(Prec); w.Write(Scale); break;
			case 0x28: break;
			case 0x29: case 0x2A: case 0x2B: w.Write(Scale); break;
			case 0xA7: case 0xAF: case 0xE7: case 0xEF: w.Write((ushort)MaxLen); w.Write(Coll ?? ServerCollation); break;
			case 0xA5: case 0xAD: w.Write((ushort)MaxLen); break;
			case 0x23: case 0x63: w.Write(MaxLen); w.Write(Coll ?? ServerCollation); break;
			case 0x22: w.Write(MaxLen); break;
			default: w.Write((byte)MaxLen); break;
			}
		}

		static Encoding AnsiEncoding(byte[] coll) {
			int lcid = coll == null ? 0x409 : (coll[0] | coll[1] << 8 | (coll[2] & 0x0F) << 16);
			try { return Encoding.GetEncoding(new CultureInfo(lcid).TextInfo.ANSICodePage); } catch { return Encoding.Latin1; }
		}

		static readonly DateTime Base1900 = new DateTime(1900, 1, 1), Base0001 = new DateTime(1, 1, 1);

		// a value in the interpreter's form: long, double, string (datetimes as 'yyyy-MM-dd HH:mm:ss.fff'), byte[] or null
		public object ReadValue(BinaryReader r) {
			byte[] data;
			if (Plp) data = ReadPlp(r);
			else if (ShortLen) { int n = r.ReadUInt16(); data = n == 0xFFFF ? null : r.ReadBytes(n); }
			else if (LongLen) { int n = r.ReadInt32(); data = n == -1 ? null : r.ReadBytes(n); }
			else {
				int n = FixedLen(Type) >= 0 ? FixedLen(Type) : r.ReadByte();
				if (n == 0) return null;
				data = r.ReadBytes(n);
			}
			if (data == null) return null;
			if (Unicode) return Encoding.Unicode.GetString(data);
			if (Ansi) return AnsiEncoding(Coll).GetString(data);
			if (Binary) return data;
			switch (Type) {
			case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F:
				return data.Length switch { 1 => (long)data[0], 2 => BitConverter.ToInt16(data), 4 => BitConverter.ToInt32(data), _ => BitConverter.ToInt64(data) };
			case 0x68: case 0x32: return data[0] != 0 ? 1L : 0L;
			case 0x6D: case 0x3E: case 0x3B: return data.Length == 4 ? BitConverter.ToSingle(data) : BitConverter.ToDouble(data);
			case 0x6E: case 0x3C: case 0x7A:
				return data.Length == 4 ? BitConverter.ToInt32(data) / 10000.0 : ((long)BitConverter.ToInt32(data, 0) << 32 | BitConverter.ToUInt32(data, 4)) / 10000.0;
			// Decimal values are turned into double, so digits beyond double precision are lost,
			// whereas SQL Server keeps the exact decimal.
			case 0x6A: case 0x6C: {
				var m = new BigInteger(data.AsSpan(1), isUnsigned: true);
				var v = (double)m / Math.Pow(10, Scale);
				return data[0] == 1 ? v : -v;
			}
			case 0x6F: case 0x3D: case 0x3A:
				if (data.Length == 4) return Database.Fmt(Base1900.AddDays(BitConverter.ToUInt16(data)).AddMinutes(BitConverter.ToUInt16(data, 2)));
				return Database.Fmt(Base1900.AddDays(BitConverter.ToInt32(data)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, 4) / 0.3)));
			case 0x28: return Database.Fmt(Base0001.AddDays(data[0] | data[1] << 8 | data[2] << 16));
			case 0x2A: {
				long units = 0;
				for (int i = data.Length - 4; i >= 0; i--) units = units << 8 | data[i];
				int n = data.Length - 3;
				var d = Base0001.AddDays(data[n] | data[n + 1] << 8 | data[n + 2] << 16);
				return Database.Fmt(d.AddTicks(units * (long)Math.Pow(10, 7 - Scale)));
			}
			case 0x24: return new Guid(data).ToString().ToUpperInvariant();
			}
			// Of the types that carry only a scale byte, only 0x2A has a case above, so the other
			// two are read and then come back as null.
			return null;
		}

		static byte[] ReadPlp(BinaryReader r) {
			ulong total = r.ReadUInt64();
			if (total == ulong.MaxValue) return null;
			var ms = new MemoryStream();
			for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n));
			return ms.ToArray();
		}

		// whether a value can be sent as this type
		public bool Fits(object v) {
			try { Encode(v); return true; } catch { return false; }
		}

		byte[] Encode(object v) {
			if (Unicode) return Encoding.Unicode.GetBytes(Database.Str(v));
			if (Ansi) return AnsiEncoding(Coll).GetBytes(Database.Str(v));
			if (Binary) return v is byte[] b ? b : Encoding.UTF8.GetBytes(Database.Str(v));
			switch (Type) {
			case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F: {
				long l = Database.Long(v);
				return MaxLen switch {
					1 => l is >= 0 and <= 255 ? new[] { (byte)l } : throw new OverflowException(),
					2 => BitConverter.GetBytes(checked((short)l)),
					4 => BitConverter.GetBytes(checked((int)l)),
					_ => BitConverter.GetBytes(l)
				};
			}
			case 0x68: case 0x32: return new[] { (byte)(Database.Long(v) != 0 ? 1 : 0) };
			case 0x6D: case 0x3E: case 0x3B: return MaxLen == 4 ? BitConverter.GetBytes((float)Database.Dbl(v)) : BitConverter.GetBytes(Database.Dbl(v));
			case 0x6E: case 0x3C: case 0x7A: {
				long m = (long)Math.Round(Database.Dbl(v) * 10000, MidpointRounding.AwayFromZero);
				if (MaxLen == 4) return BitConverter.GetBytes(checked((int)m));
				return BitConverter.GetBytes((int)(m >> 32)).Concat(BitConverter.GetBytes((uint)m)).ToArray();
			}
			case 0x6A: case 0x6C: {
				var d = v is string s ? decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) : (decimal)Database.Dbl(v);
				var m = new BigInteger(Math.Round(Math.Abs(d) * (decimal)Math.Pow(10, Scale), MidpointRounding.AwayFromZero));
				var bytes = new byte[MaxLen];
				bytes[0] = (byte)(d < 0 ? 0 : 1);
				var mb = m.ToByteArray(isUnsigned: true);
				if (mb.Length > MaxLen - 1) throw new OverflowException();
				mb.CopyTo(bytes, 1);
				return bytes;
			}
			case 0x6F: case 0x3D: case 0x3A: {
				var d = Database.Date(v is string ? v : Database.Str(v)) ?? throw new FormatException();
				if (MaxLen == 4) return BitConverter.GetBytes((ushort)(d.Date - Base1900).Days).Concat(BitConverter.GetBytes((ushort)d.TimeOfDay.TotalMinutes)).ToArray();
				int days = (d.Date - Base1900).Days;
				long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
				if (ticks >= 25920000) { days++; ticks = 0; }
				return BitConverter.GetBytes(days).Concat(BitConverter.GetBytes((uint)ticks)).ToArray();
			}
			case 0x28: case 0x2A: {
				var d = Database.Date(v) ?? throw new FormatException();
				int days = (d.Date - Base0001).Days;
				var date = new[] { (byte)days, (byte)(days >> 8), (byte)(days >> 16) };
				if (Type == 0x28) return date;
				long units = d.TimeOfDay.Ticks / (long)Math.Pow(10, 7 - Scale);
				int n = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
				return BitConverter.GetBytes(units).Take(n).Concat(date).ToArray();
			}
			case 0x24: return Guid.Parse(Database.Str(v)).ToByteArray();
			}
			throw new NotSupportedException();
		}

		public void WriteValue(BinaryWriter w, object v) {
			if (Database.Null(v)) {
				if (Plp) w.Write(ulong.MaxValue);
				else if (ShortLen) w.Write((ushort)0xFFFF);
				else if (LongLen) w.Write(-1);
				else if (FixedLen(Type) < 0) w.Write((byte)0);
				else throw new TsqlError(50000, "NULL in a not-null type");
				return;
			}
			var data = Encode(v);
			if (Plp) {
				w.Write((ulong)data.Length);
				if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
				w.Write(0);
			} else if (ShortLen) {
				if (data.Length > MaxLen) data = data.Take(Unicode ? MaxLen & ~1 : MaxLen).ToArray();
				w.Write((ushort)data.Length);
				w.Write(data);
			} else if (LongLen) {
				w.Write(data.Length);
				w.Write(data);
			} else {
				if (FixedLen(Type) < 0) w.Write((byte)data.Length);
				w.Write(data);
			}
		}

		// the type of a result-set column: from its declared type, else from its values
		public static TdsType ForColumn(string decl, List<object> values) {
			var b = Parser.BaseType(decl);
			// Character types and uniqueidentifier all go out as nvarchar, money as decimal(19,4)
			// and every date type as datetime, so clients see other column types than SQL Server
			// would report for the same table.
			TdsType t = b switch {
				"int" => Int(4), "bigint" => Int(8), "smallint" => Int(2), "tinyint" => Int(1), "bit" => new TdsType { Type = 0x68, MaxLen = 1 },
				"float" or "real" or "double" => new TdsType { Type = 0x6D, MaxLen = 8 },
				"decimal" or "numeric" => Dec(decl.Contains('(') ? Parser.TypeLength(decl) : 18, Parser.TypeScale(decl)),
				"money" or "smallmoney" => Dec(19, 4),
				"datetime" or "smalldatetime" or "date" or "datetime2" => new TdsType { Type = 0x6F, MaxLen = 8 },
				"char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "uniqueidentifier" => NVarChar(false),
				"binary" or "varbinary" or "image" => new TdsType { Type = 0xA5, MaxLen = 8000 },
				_ => null
			};
			var vals = values.Where(v => !Database.Null(v)).ToList();
			if (t == null) {
				if (vals.Count == 0) t = Int(4);
				else if (vals.All(v => v is long)) t = Int(4);
				else if (vals.All(v => v is long or double)) t = new TdsType { Type = 0x6D, MaxLen = 8 };
				else if (vals.All(v => v is byte[])) t = new TdsType { Type = 0xA5, MaxLen = 8000 };
				else if (vals.All(v => v is string s && StoredDate.IsMatch(s))) t = new TdsType { Type = 0x6F, MaxLen = 8 };
				else t = NVarChar(false);
			}
			if (t.Type == 0x26 && t.MaxLen == 4 && !vals.All(t.Fits)) t = Int(8);
			if (!vals.All(t.Fits)) t = NVarChar(false);
			if (t.Type == 0xE7 && vals.Any(v => Database.Str(v).Length > 4000) || t.Type == 0xA5 && vals.Any(v => v is byte[] x && x.Length > 8000)) t.MaxLen = 0xFFFF;
			return t;
		}

		static TdsType Dec(int p, int s) => new TdsType { Type = 0x6A, Prec = (byte)p, Scale = (byte)s, MaxLen = p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17 };
		static readonly Regex StoredDate = new(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");
	}

	// The tokens of one reply, written as they come and sent in packets at the end of the request.
	class Reply {
		public readonly MemoryStream Buf = new();
		public readonly BinaryWriter W;
		public Reply() { W = new BinaryWriter(Buf, Encoding.Unicode); }

		public void BVarChar(string s) { W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
		public void USVarChar(string s) { W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

		public int ResultSet(SqliteDataReader r, Database db) {
			int n = r.FieldCount;
			var decl = new string[n];
			var names = new string[n];
			for (int i = 0; i < n; i++) {
				names[i] = r.GetName(i);
				if (!Regex.IsMatch(names[i], @"^[\p{L}_#][\p{L}\p{N}_#$@]*$")) names[i] = ""; // an unnamed expression
				try { decl[i] = r.GetDataTypeName(i); } catch { decl[i] = ""; }
				if (decl[i] is "INTEGER" or "REAL" or "TEXT" or "BLOB") decl[i] = "";
			}
			if (decl.Any(x => x is "decimal" or "numeric")) { // SQLite's reader drops (p,s): take them from the table
				DataTable schema = null;
				try { schema = r.GetSchemaTable(); } catch (SqliteException) { }
				for (int i = 0; i < n && schema != null; i++)
					if (decl[i] is "decimal" or "numeric" && schema.Rows[i]["BaseTableName"] is string tn && db.Tables.TryGetValue(tn, out var tb)
						&& schema.Rows[i]["BaseColumnName"] is string cn && tb.Types.TryGetValue(cn, out var full)) decl[i] = full;
			}
			var rows = new List<object[]>();
			while (r.Read()) {
				var row = new object[n];
				for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
				rows.Add(row);
			}
			var types = Enumerable.Range(0, n).Select(i => TdsType.ForColumn(decl[i], rows.Select(x => x[i]).ToList())).ToArray();
			W.Write((byte)0x81);
			W.Write((ushort)n);
			for (int i = 0; i < n; i++) {
				// Every column goes out with user type 0 and flagged nullable, whatever the table
				// says, unlike SQL Server, which reports the real nullability.
				W.Write(0u);
				W.Write((ushort)0x0001);
				types[i].Write(W);
				BVarChar(names[i]);
			}
			foreach (var row in rows) {
				W.Write((byte)0xD1);
				for (int i = 0; i < n; i++) types[i].WriteValue(W, row[i]);
			}
			return rows.Count;
		}

		public void Done(byte token, ushort status, ushort cmd, long count) {
			W.Write(token);
			W.Write(status);
			W.Write(cmd);
			W.Write(count);
		}

		public void StatementDone(bool inProc, ushort cmd, long count, bool noCount) => Done(inProc ? (byte)0xFF : (byte)0xFD, (ushort)(noCount ? 0x01 : 0x11), cmd, count);

		void Message(byte token, int number, string msg, byte cls, byte state) {
			var body = new Reply();
			body.W.Write(number);
			body.W.Write(state);
			body.W.Write(cls);
			body.USVarChar(msg.Length > 4000 ? msg.Substring(0, 4000) : msg);
			// The server name is fixed, the procedure name is empty and the line number is always
			// 1, while SQL Server reports the procedure and line of the message.
			body.BVarChar("SqlServerStandIn");
			body.BVarChar("");
			body.W.Write(1);
			W.Write(token);
			W.Write((ushort)body.Buf.Length);
			W.Write(body.Buf.ToArray());
		}

		public void Error(int number, string msg, byte cls, byte state) => Message(0xAA, number, msg, cls, state);
		public void Info(int number, string msg, byte cls, byte state) => Message(0xAB, number, msg, cls, state);

		public void EnvChange(byte type, byte[] newValue, byte[] oldValue) {
			W.Write((byte)0xE3);
			W.Write((ushort)(3 + newValue.Length + oldValue.Length));
			W.Write(type);
			W.Write((byte)newValue.Length);
			W.Write(newValue);
			W.Write((byte)oldValue.Length);
			W.Write(oldValue);
		}

		public void EnvChange(byte type, string newValue, string oldValue) {
			W.Write((byte)0xE3);
			W.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
			W.Write(type);
			BVarChar(newValue);
			BVarChar(oldValue);
		}
	}
}
