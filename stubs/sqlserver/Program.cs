// Stand-in for SQL Server, not SQL Server: it speaks the part of TDS 7.4 that Mono's SqlClient uses,
// on 127.0.0.1:PORT, and hands every statement to SQLite (Microsoft.Data.Sqlite) on the file DBFILE.
// It holds one stored procedure, Pagination, called as sqlpag.Pag calls it.
// Usage: dotnet sqlserver.dll PORT DBFILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

class Program
{
	static string dbFile;
	static Encoding gbk;
	// Chinese_PRC_CI_AS: LCID 0x0804 (code page 936), sort id 0
	static readonly byte[] collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };

	static void Main(string[] args)
	{
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		gbk = Encoding.GetEncoding(936);
		dbFile = args[1];
		TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => Serve(client)) { IsBackground = true }.Start();
		}
	}

	static void Serve(TcpClient client)
	{
		using (client)
		using (SqliteConnection db = new SqliteConnection("Data Source=" + dbFile))
		{
			db.Open();
			Stream net = client.GetStream();
			try
			{
				int type;
				byte[] msg;
				while ((msg = ReadMessage(net, out type)) != null)
				{
					MemoryStream o = new MemoryStream();
					BinaryWriter w = new BinaryWriter(o);
					try
					{
						// PRELOGIN: VERSION 15.0.2000 and ENCRYPTION 2 (not supported), so no TLS
						if (type == 0x12) w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
						else if (type == 0x10) Login(w);
						else if (type == 0x01) Run(db, Encoding.Unicode.GetString(msg, BitConverter.ToInt32(msg, 0), msg.Length - BitConverter.ToInt32(msg, 0)), new List<KeyValuePair<string, object>>(), w);
						else if (type == 0x03) Rpc(db, msg, w);
						else if (type == 0x06) Done(w, 0x20, 0, 0);
					}
					catch (Exception e)
					{
						// A failing statement answers as SQL Server does: ERROR, then DONE with the error bit.
						o.SetLength(0);
						Error(w, e.Message);
					}
					Send(net, o.ToArray());
				}
			}
			catch (IOException) { }
		}
	}

	static byte[] ReadMessage(Stream s, out int type)
	{
		MemoryStream msg = new MemoryStream();
		byte[] head = new byte[8];
		do
		{
			if (!Fill(s, head)) { type = 0; return null; }
			byte[] body = new byte[(head[2] << 8 | head[3]) - 8];
			if (!Fill(s, body)) { type = 0; return null; }
			msg.Write(body, 0, body.Length);
		} while ((head[1] & 1) == 0);
		type = head[0];
		return msg.ToArray();
	}

	static bool Fill(Stream s, byte[] b)
	{
		for (int n = 0, r; n < b.Length; n += r)
			if ((r = s.Read(b, n, b.Length - n)) == 0) return false;
		return true;
	}

	static void Send(Stream s, byte[] data)
	{
		int at = 0, id = 1;
		do
		{
			int n = Math.Min(4088, data.Length - at);
			s.Write(new byte[] { 4, (byte)(at + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 });
			s.Write(data, at, n);
			at += n;
		} while (at < data.Length);
	}

	static void Login(BinaryWriter w)
	{
		string name = "SQLite stand-in";
		w.Write((byte)0xAD); w.Write((ushort)(10 + 2 * name.Length));
		w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 });
		BVarChar(w, name); w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
		w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(collation); w.Write((byte)0);
		Done(w, 0, 0, 0);
	}

	// An RPC is sp_executesql (procedure id 10: @stmt, @params, then the values) or Pagination by name.
	static void Rpc(SqliteConnection db, byte[] m, BinaryWriter w)
	{
		int p = BitConverter.ToInt32(m, 0);
		int nameLen = BitConverter.ToUInt16(m, p); p += 2;
		string proc;
		if (nameLen == 0xFFFF) { proc = "#" + BitConverter.ToUInt16(m, p); p += 2; }
		else { proc = Encoding.Unicode.GetString(m, p, 2 * nameLen); p += 2 * nameLen; }
		p += 2;
		List<KeyValuePair<string, object>> pars = new List<KeyValuePair<string, object>>();
		while (p < m.Length)
		{
			string name = Encoding.Unicode.GetString(m, p + 1, 2 * m[p]); p += 1 + 2 * m[p] + 1;
			pars.Add(new KeyValuePair<string, object>(name, ReadValue(m, ref p)));
		}
		if (proc == "#10")
		{
			string sql = (string)pars[0].Value;
			Run(db, sql, pars.GetRange(2, pars.Count - 2), w);
		}
		else if (proc == "Pagination")
		{
			Dictionary<string, object> a = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> kv in pars) a[kv.Key] = kv.Value;
			string where = a["@strWhere"] as string;
			string sql = "select " + a["@strGetFields"] + " from " + a["@tblName"]
				+ (string.IsNullOrEmpty(where) ? "" : " where " + where)
				+ " order by " + a["@fldName"] + (Convert.ToInt64(a["@OrderType"]) == 1 ? " desc" : "")
				+ " limit @size offset @skip";
			long size = Convert.ToInt64(a["@PageSize"]);
			pars = new List<KeyValuePair<string, object>>();
			pars.Add(new KeyValuePair<string, object>("@size", size));
			pars.Add(new KeyValuePair<string, object>("@skip", (Convert.ToInt64(a["@PageIndex"]) - 1) * size));
			Run(db, sql, pars, w);
		}
		else
		{
			// Only sp_executesql and Pagination can be called here; SQL Server also runs its other
			// system procedures and any procedure defined in the database.
			throw new InvalidOperationException("Could not find stored procedure '" + proc + "'.");
		}
	}

	// Values as Mono's client sends them: INTN, BITN, VARCHAR and NVARCHAR (and CHAR, NCHAR alike).
	static object ReadValue(byte[] m, ref int p)
	{
		byte type = m[p++];
		if (type == 0x26 || type == 0x68)
		{
			int len = m[p + 1]; p += 2 + len;
			if (len == 0) return null;
			return len == 1 ? m[p - 1] : len == 2 ? BitConverter.ToInt16(m, p - 2) : len == 4 ? BitConverter.ToInt32(m, p - 4) : (object)BitConverter.ToInt64(m, p - 8);
		}
		if (type != 0xA7 && type != 0xE7 && type != 0xAF && type != 0xEF)
			throw new InvalidDataException("parameter type 0x" + type.ToString("X2") + " is not handled by the stand-in");
		int max = BitConverter.ToUInt16(m, p); p += 7;
		MemoryStream data = new MemoryStream();
		if (max == 0xFFFF)
		{
			if (BitConverter.ToUInt64(m, p) == ulong.MaxValue) { p += 8; return null; }
			p += 8;
			for (int n; (n = BitConverter.ToInt32(m, p)) != 0; p += n) { p += 4; data.Write(m, p, n); }
			p += 4;
		}
		else
		{
			int n = BitConverter.ToUInt16(m, p); p += 2;
			if (n == 0xFFFF) return null;
			data.Write(m, p, n); p += n;
		}
		return (type == 0xE7 || type == 0xEF ? Encoding.Unicode : gbk).GetString(data.ToArray());
	}

	static void Run(SqliteConnection db, string sql, List<KeyValuePair<string, object>> pars, BinaryWriter w)
	{
		using (SqliteCommand cmd = db.CreateCommand())
		{
			// Statement text goes to SQLite unchanged, so it must be SQLite SQL, where SQL Server
			// expects T-SQL; the Pagination text above uses LIMIT, which T-SQL does not have.
			cmd.CommandText = sql;
			foreach (KeyValuePair<string, object> kv in pars) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
			using (SqliteDataReader r = cmd.ExecuteReader())
			{
				do { if (r.FieldCount > 0) Rows(r, w); } while (r.NextResult());
				Done(w, r.RecordsAffected >= 0 ? 0x10 : 0, 0xC3, Math.Max(r.RecordsAffected, 0));
			}
		}
	}

	// A column is sent as BIGINT, FLOAT or VARBINARY(MAX) when all its values are of that kind, else NVARCHAR(MAX).
	static void Rows(SqliteDataReader r, BinaryWriter w)
	{
		List<object[]> rows = new List<object[]>();
		while (r.Read())
		{
			object[] row = new object[r.FieldCount];
			r.GetValues(row);
			rows.Add(row);
		}
		char[] kinds = new char[r.FieldCount];
		w.Write((byte)0x81); w.Write((ushort)r.FieldCount);
		for (int i = 0; i < r.FieldCount; i++)
		{
			foreach (object[] row in rows)
			{
				char k = row[i] is long ? 'i' : row[i] is double ? 'f' : row[i] is byte[] ? 'b' : row[i] is string ? 's' : kinds[i];
				if (kinds[i] == '\0' || kinds[i] == k) kinds[i] = k;
				else kinds[i] = (kinds[i] == 'i' || kinds[i] == 'f') && (k == 'i' || k == 'f') ? 'f' : 's';
			}
			w.Write(0); w.Write((ushort)1);
			// Every integer column goes out as an 8-byte BIGINT, whatever type the table declares,
			// so a client reads an int column as a long; SQL Server sends each column with its
			// declared type.
			if (kinds[i] == 'i') w.Write(new byte[] { 0x26, 8 });
			else if (kinds[i] == 'f') w.Write(new byte[] { 0x6D, 8 });
			else if (kinds[i] == 'b') w.Write(new byte[] { 0xA5, 0xFF, 0xFF });
			else { w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(collation); }
			BVarChar(w, r.GetName(i));
		}
		foreach (object[] row in rows)
		{
			w.Write((byte)0xD1);
			for (int i = 0; i < row.Length; i++)
			{
				bool isNull = row[i] is DBNull;
				if (kinds[i] == 'i' || kinds[i] == 'f')
				{
					w.Write((byte)(isNull ? 0 : 8));
					if (kinds[i] == 'i' && !isNull) w.Write((long)row[i]);
					else if (!isNull) w.Write(Convert.ToDouble(row[i]));
				}
				else if (isNull) w.Write(ulong.MaxValue);
				else
				{
					byte[] data = kinds[i] == 'b' ? (byte[])row[i] : Encoding.Unicode.GetBytes(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture));
					w.Write((ulong)data.Length);
					if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
					w.Write(0);
				}
			}
		}
		Done(w, 0x11, 0xC1, rows.Count);
	}

	static void Done(BinaryWriter w, int status, int command, long count)
	{
		w.Write((byte)0xFD); w.Write((ushort)status); w.Write((ushort)command); w.Write(count);
	}

	static void Error(BinaryWriter w, string message)
	{
		string server = "127.0.0.1";
		w.Write((byte)0xAA); w.Write((ushort)(14 + 2 * (message.Length + server.Length)));
		// Every failure carries one fixed error number, state and severity, and the message is
		// SQLite's text; SQL Server gives each kind of error its own number and message.
		w.Write(50000); w.Write((byte)1); w.Write((byte)16);
		w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
		BVarChar(w, server); BVarChar(w, ""); w.Write(0);
		Done(w, 2, 0, 0);
	}

	static void BVarChar(BinaryWriter w, string s)
	{
		w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
	}
}
