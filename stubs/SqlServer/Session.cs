// Session.cs: one client connection of the SQL Server stand-in. It answers pre-login and login, then runs each
// SQL batch and RPC request (stored procedure, sp_executesql) on its own MariaDB connection through MySqlConnector
// and answers with TDS tokens: result sets, output parameters, row counts, and MariaDB's errors.
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServer;

sealed class Session(TcpClient client, string connectionString)
{
    readonly TdsStream _io = new(client.GetStream());
    MySqlConnection _db;

    // Each MariaDB procedure's parameters (name, IN/OUT/INOUT) in order, looked up once by procedure name.
    static readonly ConcurrentDictionary<string, List<(string Name, string Mode)>> ProcParams = new(StringComparer.OrdinalIgnoreCase);

    sealed class Param { public string Name; public bool Output; public TdsType Type; public object Value; }

    public async Task RunAsync()
    {
        try
        {
            while (await _io.ReadMessageAsync() is { } msg)
            {
                var w = new TdsWriter();
                int packetSize = 0;
                switch (msg.Type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10: packetSize = await LoginAsync(msg.Data, w); break;
                    case 0x01 or 0x03:
                        try
                        {
                            if (_db.State != ConnectionState.Open) { await _db.CloseAsync(); await _db.OpenAsync(); }
                            // RESETCONNECTION(SKIPTRAN): a pooled connection is reused; MariaDB's session is reset likewise.
                            if ((msg.Status & 0x18) != 0) await _db.ResetConnectionAsync();
                            if (msg.Type == 0x01) await BatchAsync(msg.Data, w); else await RpcAsync(msg.Data, w);
                        }
                        catch (Exception e) when (e is not IOException)
                        {
                            w = new TdsWriter(); // nothing half-written goes out
                            w.Error(e is MySqlException m ? m.Number : 50000, e.Message);
                            w.Done(0xFD, TdsWriter.ErrorFlag, 0, 0);
                        }
                        break;
                    case 0x06: w.Done(0xFD, TdsWriter.Attention, 0, 0); break;
                    default:
                        w.Error(50000, $"TDS request type {msg.Type} is not handled by the SQL Server stand-in");
                        w.Done(0xFD, TdsWriter.ErrorFlag, 0, 0);
                        break;
                }
                await _io.SendAsync(w.ToArray());
                if (packetSize > 0) _io.PacketSize = packetSize;
            }
        }
        catch (Exception e) when (e is IOException or SocketException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            _db?.Dispose();
            client.Dispose();
        }
    }

    static void PreLogin(TdsWriter w)
    {
        // VERSION, ENCRYPTION (2: not supported, so nothing is encrypted), INSTOPT, THREADID, MARS (off).
        byte[][] options = [[11, 0, 0x0B, 0xB8, 0, 0], [2], [0], [], [0]];
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Byte(i); w.Byte(offset >> 8); w.Byte(offset); w.Byte(0); w.Byte(options[i].Length);
            offset += options[i].Length;
        }
        w.Byte(0xFF);
        foreach (var o in options) w.Bytes(o);
    }

    /// Any user and password log in; the answer's packet size is the one the client asked for.
    async Task<int> LoginAsync(byte[] login, TdsWriter w)
    {
        int packetSize = BitConverter.ToInt32(login, 8);
        packetSize = packetSize == 0 ? 4096 : Math.Clamp(packetSize, 512, 32767);
        try
        {
            _db = new MySqlConnection(connectionString);
            await _db.OpenAsync();
        }
        catch (Exception e)
        {
            w.Error(18456, "Login failed: MariaDB: " + e.Message, 14);
            w.Done(0xFD, TdsWriter.ErrorFlag, 0, 0);
            return 0;
        }
        w.EnvChange(1, _db.Database, "master");
        w.EnvChangeCollation();
        w.LoginAck();
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
        return packetSize;
    }

    // The T-SQL that MariaDB can't take, and only that, is rewritten before a batch or an sp_executesql statement runs:
    // - "set transaction isolation level <level>" followed by the next statement without a ';' (as T-SQL allows)
    //   gets a ';' put after it, so MariaDB runs both in turn (the level then holds for that next statement);
    // - the schema prefix "dbo." is dropped: MariaDB names tables by database only.
    // Nothing else is translated: the rest of the text must be MariaDB's SQL.
    static readonly Regex IsolationLevel = new(@"\bset\s+transaction\s+isolation\s+level\s+(read\s+uncommitted|read\s+committed|repeatable\s+read|serializable)\b(?!\s*;)", RegexOptions.IgnoreCase);
    static readonly Regex Dbo = new(@"(?<![\w.`])dbo\.", RegexOptions.IgnoreCase);
    static string Translate(string sql) => Dbo.Replace(IsolationLevel.Replace(sql, "$0;"), "");

    async Task BatchAsync(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        using var cmd = new MySqlCommand(Translate(r.Rest()), _db);
        var (rows, ok) = await ExecuteAsync(cmd, w, 0xFD);
        w.Done(0xFD, (ok ? 0 : TdsWriter.ErrorFlag) | (rows >= 0 ? TdsWriter.Count : 0), 0, Math.Max(rows, 0));
    }

    async Task RpcAsync(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        while (true)
        {
            ushort nameLength = r.UShort();
            string name = nameLength != 0xFFFF ? r.Unicode(nameLength) : r.UShort() is var id && id == 10 ? "sp_executesql" : $"procedure id {id}";
            r.UShort(); // option flags
            var ps = new List<Param>();
            while (!r.End && r.Peek() is not (0xFF or 0xFE)) // the batch separators; a parameter name is at most 128 characters
            {
                var p = new Param { Name = r.BVarChar(), Output = (r.Byte() & 0x01) != 0 };
                p.Type = r.TypeInfo();
                p.Value = r.Value(p.Type);
                ps.Add(p);
            }
            bool last = r.End;
            await CallAsync(name, ps, w, last);
            if (last) return;
            r.Byte();
        }
    }

    async Task CallAsync(string name, List<Param> ps, TdsWriter w, bool last)
    {
        long rows = -1;
        bool ok = true;
        var outputs = new Dictionary<Param, Func<object>>();
        if (name.Equals("sp_reset_connection", StringComparison.OrdinalIgnoreCase))
            await _db.ResetConnectionAsync();
        else if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            // @stmt, @params (the declarations, not needed here), then the named parameters.
            using var cmd = new MySqlCommand(Translate((string)ps[0].Value), _db);
            foreach (var p in ps.Skip(2)) cmd.Parameters.AddWithValue(p.Name, p.Value);
            (rows, ok) = await ExecuteAsync(cmd, w, 0xFF);
        }
        else if (name.StartsWith("procedure id "))
        {
            w.Error(50000, $"RPC {name} is not handled by the SQL Server stand-in");
            ok = false;
        }
        else
        {
            string proc = name.Split('.')[^1].Trim('[', ']'); // no "dbo." (or other schema) in MariaDB
            var declared = await ParamsOfAsync(proc);
            using var cmd = new MySqlCommand(proc, _db) { CommandType = CommandType.StoredProcedure };
            // Every declared parameter goes in, the caller's value or NULL (as a SQL Server default would).
            foreach (var (pname, mode) in declared)
            {
                var given = ps.Find(p => p.Name.TrimStart('@').Equals(pname, StringComparison.OrdinalIgnoreCase));
                var mp = cmd.Parameters.Add(new MySqlParameter(pname, given?.Value ?? DBNull.Value)
                {
                    Direction = mode == "IN" ? ParameterDirection.Input : mode == "OUT" ? ParameterDirection.Output : ParameterDirection.InputOutput,
                });
                if (given is { Output: true } && mode != "IN") outputs[given] = () => mp.Value;
            }
            var unknown = declared.Count == 0 ? null : ps.Find(p => !declared.Exists(d => d.Name.Equals(p.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase)));
            if (unknown != null)
            {
                w.Error(8145, $"{unknown.Name} is not a parameter for procedure {proc}.");
                ok = false;
            }
            else
            {
                if (declared.Count == 0) // not found (MariaDB will say so), or no parameters
                    foreach (var p in ps) cmd.Parameters.AddWithValue(p.Name.TrimStart('@'), p.Value);
                (rows, ok) = await ExecuteAsync(cmd, w, 0xFF);
            }
        }
        if (ok)
        {
            w.ReturnStatus(0);
            for (int i = 0; i < ps.Count; i++)
                if (ps[i].Output)
                    w.ReturnValue(i, ps[i].Name, ps[i].Type.ForOutput(), outputs.TryGetValue(ps[i], out var get) ? get() : ps[i].Value);
        }
        w.Done(0xFE, (last ? 0 : TdsWriter.More) | (ok ? 0 : TdsWriter.ErrorFlag) | (rows >= 0 ? TdsWriter.Count : 0), 0, Math.Max(rows, 0));
    }

    async Task<List<(string Name, string Mode)>> ParamsOfAsync(string proc)
    {
        if (ProcParams.TryGetValue(proc, out var known)) return known;
        var list = new List<(string, string)>();
        using (var cmd = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS " +
            "WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @p AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", _db))
        {
            cmd.Parameters.AddWithValue("@p", proc);
            using var rd = await cmd.ExecuteReaderAsync();
            while (await rd.ReadAsync()) list.Add((rd.GetString(0), rd.GetString(1)));
        }
        if (list.Count > 0) ProcParams[proc] = list; // none: looked up again next time, it may be created later
        return list;
    }

    /// Runs the command and writes its result sets; returns MariaDB's count of affected rows and whether it went without error.
    static async Task<(long Rows, bool Ok)> ExecuteAsync(MySqlCommand cmd, TdsWriter w, int doneToken)
    {
        long mark = w.Length;
        try
        {
            long rows;
            await using (var rd = await cmd.ExecuteReaderAsync())
            {
                do
                {
                    if (rd.FieldCount == 0) continue;
                    var cols = rd.GetColumnSchema().Select(c => (c.ColumnName, ColumnType(c))).ToList();
                    w.ColMetadata(cols);
                    var values = new object[cols.Count];
                    long n = 0;
                    while (await rd.ReadAsync())
                    {
                        rd.GetValues(values);
                        mark = w.Length;
                        w.Row(cols, values);
                        n++;
                    }
                    mark = w.Length;
                    w.Done(doneToken, TdsWriter.More | TdsWriter.Count, TdsWriter.Select, n);
                } while (await rd.NextResultAsync());
                rows = rd.RecordsAffected;
            }
            return (rows, true);
        }
        catch (Exception e) when (e is not IOException)
        {
            w.Cut(mark); // no half-written row
            w.Error(e is MySqlException m ? m.Number : 50000, e.Message);
            return (-1, false);
        }
    }

    /// How a MariaDB column comes across, by the .NET type MySqlConnector reads it as.
    static TdsType ColumnType(DbColumn c)
    {
        var t = c.DataType;
        int size = c.ColumnSize ?? -1;
        if (t == typeof(bool) || (c is MySqlDbColumn { ProviderType: MySqlDbType.Bit } && size == 1)) return TdsType.Bit();
        if (t == typeof(sbyte) || t == typeof(byte)) return TdsType.Int(1);
        if (t == typeof(short)) return TdsType.Int(2);
        if (t == typeof(ushort) || t == typeof(int)) return TdsType.Int(4);
        if (t == typeof(uint) || t == typeof(long) || t == typeof(ulong)) return TdsType.Int(8);
        if (t == typeof(float)) return TdsType.Float(4);
        if (t == typeof(double)) return TdsType.Float(8);
        if (t == typeof(decimal))
        {
            byte p = (byte)Math.Clamp(c.NumericPrecision ?? 38, 1, 38);
            return TdsType.Decimal(p, (byte)Math.Min(c.NumericScale ?? 0, p));
        }
        if (t == typeof(DateTime)) return TdsType.DateTime();
        if (t == typeof(TimeSpan)) return TdsType.Time();
        if (t == typeof(Guid)) return TdsType.Guid();
        if (t == typeof(byte[])) return TdsType.VarBinary(size is > 0 and <= 8000 ? size : 0xFFFF);
        return TdsType.NVarChar(size is > 0 and <= 4000 ? size * 2 : 0xFFFF);
    }
}
