/*
 * Reads TDS messages from one socket, joining packets until the end-of-message bit. It dispatches
 * prelogin, login, SQL batch, RPC and transaction-manager requests to one Session, and answers
 * each with a single token reply that is split into packets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn {
	// One client connection: TDS packets in, requests run on a Session, token replies out.
	class TdsSession {
		readonly TcpClient client;
		readonly NetworkStream net;
		readonly Database db;
		Session sql;
		int packetSize = 4096;
		byte packetId;

		public TdsSession(TcpClient client, Database db) { this.client = client; net = client.GetStream(); this.db = db; }

		public void Run() {
			try {
				while (true) {
					var (type, status, data) = ReadMessage();
					if (data == null) break;
					Handle(type, status, data);
				}
			} catch (IOException) {
			} catch (Exception e) {
				Console.Error.WriteLine("connection: " + e);
			} finally {
				sql?.Dispose();
				client.Close();
			}
		}

		(byte, byte, byte[]) ReadMessage() {
			var ms = new MemoryStream();
			var h = new byte[8];
			byte type = 0, first = 0;
			bool start = true;
			while (true) {
				if (!Fill(h)) return (0, 0, null);
				if (start) { type = h[0]; first = h[1]; start = false; }
				var body = new byte[(h[2] << 8 | h[3]) - 8];
				if (!Fill(body)) return (0, 0, null);
				ms.Write(body);
				if ((h[1] & 1) != 0) return (type, first, ms.ToArray());
			}
		}

		bool Fill(byte[] b) {
			for (int n = 0; n < b.Length;) {
				int k = net.Read(b, n, b.Length - n);
				if (k <= 0) return false;
				n += k;
			}
			return true;
		}

		// polled between statements: an ATTENTION packet that came in while a request runs
		bool Attention() {
			if (!net.DataAvailable) return false;
			var h = new byte[8];
			if (!Fill(h)) throw new IOException("closed");
			Fill(new byte[(h[2] << 8 | h[3]) - 8]);
			return h[0] == 0x06;
		}

		void Send(Reply r) {
			var data = r.Buf.ToArray();
			int max = packetSize - 8, off = 0;
			do {
				int n = Math.Min(max, data.Length - off);
				var h = new byte[] { 0x04, (byte)(off + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x34, ++packetId, 0 };
				net.Write(h);
				net.Write(data, off, n);
				off += n;
			} while (off < data.Length);
			net.Flush();
		}

		void Handle(byte type, byte status, byte[] data) {
			var reply = new Reply();
			switch (type) {
			case 0x12: Prelogin(reply); Send(reply); return;
			case 0x10: Login(reply, data); Send(reply); return;
			case 0x06: reply.Done(0xFD, 0x20, 0, 0); Send(reply); return;
			}
			if (sql == null) throw new IOException("request before login");
			sql.Out = reply;
			if ((status & 0x18) != 0) { // reset connection
				// A reset here only rolls back an open transaction. SQL Server's connection reset
				// also clears the rest of the session's state.
				if ((status & 0x10) == 0 && sql.InTran) sql.Rollback();
				reply.EnvChange(18, new byte[0], new byte[0]);
			}
			var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
			r.BaseStream.Position = r.ReadInt32(); // ALL_HEADERS
			bool rpc = type == 0x03;
			try {
				switch (type) {
				case 0x01: {
					sql.Depth = 0;
					sql.RunBatch(Encoding.Unicode.GetString(data, (int)r.BaseStream.Position, data.Length - (int)r.BaseStream.Position));
					reply.Done(0xFD, 0, 0, 0);
					break;
				}
				case 0x03: Rpc(r, reply); break;
				case 0x0E: {
					var req = r.ReadUInt16();
					if (req == 5) sql.Begin();
					else if (req == 7) sql.Commit();
					else if (req == 8) sql.Rollback();
					else throw new TsqlError(50000, "Transaction manager request " + req + " is not supported by the stand-in.");
					reply.Done(0xFD, 0, 0, 0);
					break;
				}
				default: throw new TsqlError(50000, "TDS message type " + type + " is not supported by the stand-in.");
				}
			} catch (OperationCanceledException) {
				reply.Done(0xFD, 0x20, 0, 0);
			} catch (Exception e) when (e is TsqlError or SqliteException) {
				var t = e as TsqlError ?? Session.Map((SqliteException)e, null);
				reply.Error(t.Number, t.Message, t.Class, t.State);
				reply.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
			}
			Send(reply);
		}

		void Rpc(BinaryReader r, Reply reply) {
			int len = r.ReadUInt16();
			string name = len == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : null) : Encoding.Unicode.GetString(r.ReadBytes(2 * len));
			if (name == null) throw new TsqlError(50000, "Only sp_executesql is supported among the system procedures of the stand-in.");
			r.ReadUInt16(); // option flags
			var ps = new List<(string Name, byte Status, TdsType Type, object Value)>();
			while (r.BaseStream.Position < r.BaseStream.Length) {
				int nl = r.ReadByte();
				if (nl == 0x80 || nl == 0xFF) break; // batched RPCs: only the first runs
				var pn = Encoding.Unicode.GetString(r.ReadBytes(2 * nl));
				var st = r.ReadByte();
				var ty = TdsType.Read(r);
				ps.Add((pn, st, ty, ty.ReadValue(r)));
			}
			sql.Depth = 0;
			int status = 0;
			Scope sc;
			var outs = new List<(int Ord, string Name, TdsType Type, string Var)>();
			if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || name.Equals("dbo.sp_executesql", StringComparison.OrdinalIgnoreCase)) {
				var args = ps.Skip(2).Select(p => new Arg { Name = p.Name, Type = p.Type.Name, Value = p.Value }).ToList();
				for (int i = 2; i < ps.Count; i++) if ((ps[i].Status & 1) != 0) outs.Add((i, ps[i].Name, ps[i].Type, ps[i].Name));
				sc = sql.RunWith(Database.Str(ps[0].Value) ?? "", args);
			} else {
				var pname = Parser.Name(Parser.Lex(name)[0]);
				var args = ps.Select(p => new Arg { Name = p.Name, Value = p.Value, Default = (p.Status & 2) != 0 }).ToList();
				status = sql.CallProc(pname, args, out sc, out var pr);
				for (int i = 0; i < ps.Count; i++)
					if ((ps[i].Status & 1) != 0) {
						var v = string.IsNullOrEmpty(ps[i].Name) ? (i < pr.Params.Count ? pr.Params[i].Name : null) : (ps[i].Name.StartsWith("@") ? ps[i].Name : "@" + ps[i].Name);
						outs.Add((i, ps[i].Name, ps[i].Type, v));
					}
			}
			reply.W.Write((byte)0x79);
			reply.W.Write(status);
			foreach (var o in outs) {
				object v = o.Var != null && sc.Vars.TryGetValue(o.Var, out var vv) ? vv.Value : null;
				reply.W.Write((byte)0xAC);
				reply.W.Write((ushort)o.Ord);
				reply.BVarChar(o.Name);
				reply.W.Write((byte)0x01);
				reply.W.Write(0u);
				reply.W.Write((ushort)0x0001);
				o.Type.Write(reply.W);
				if (!o.Type.Fits(v)) v = null;
				o.Type.WriteValue(reply.W, v);
			}
			reply.Done(0xFE, 0, 0xE0, 0);
		}

		void Prelogin(Reply r) {
			var w = r.W;
			byte[][] opts = { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
			byte[] ids = { 0, 1, 2, 4 };
			int off = opts.Length * 5 + 1;
			for (int i = 0; i < opts.Length; i++) {
				w.Write(ids[i]);
				w.Write((byte)(off >> 8)); w.Write((byte)off);
				w.Write((byte)0); w.Write((byte)opts[i].Length);
				off += opts[i].Length;
			}
			w.Write((byte)0xFF);
			foreach (var o in opts) w.Write(o);
		}

		void Login(Reply r, byte[] d) {
			uint version = BitConverter.ToUInt32(d, 4);
			int want = BitConverter.ToInt32(d, 8);
			if (want >= 512 && want <= 32767) packetSize = want;
			string Field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), 2 * BitConverter.ToUInt16(d, at + 2));
			// No user name or password is checked, and any database name is accepted and echoed
			// back in the environment change. SQL Server authenticates the login and rejects a
			// database that does not exist.
			var database = Field(68);
			if (database == "") database = "master";
			sql = new Session(db, r) { Cancelled = Attention };
			r.EnvChange(1, database, "master");
			r.EnvChange(7, TdsType.ServerCollation, new byte[0]);
			r.EnvChange(4, packetSize.ToString(), "4096");
			var ack = new Reply();
			ack.W.Write((byte)1);
			uint v = Math.Min(version, 0x74000004u);
			ack.W.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
			ack.BVarChar("Microsoft SQL Server");
			ack.W.Write(new byte[] { 15, 0, 0x07, 0xD0 });
			r.W.Write((byte)0xAD);
			r.W.Write((ushort)ack.Buf.Length);
			r.W.Write(ack.Buf.ToArray());
			r.Done(0xFD, 0, 0, 0);
		}
	}
}
