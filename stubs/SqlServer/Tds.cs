// Tds.cs: the TDS 7.4 wire format for the SQL Server stand-in, written from the MS-TDS spec:
// packets (TdsStream), request parsing (TdsReader), response tokens (TdsWriter) and the data types (TdsType).
using System.Buffers.Binary;
using System.Data.SqlTypes;
using System.Net.Sockets;
using System.Text;

namespace SqlServer;

/// Splits messages into TDS packets and joins them back.
sealed class TdsStream(NetworkStream net)
{
    public int PacketSize = 4096;
    byte _packetId;

    /// Reads one whole message (packets up to the end-of-message bit); null when the client has gone.
    public async Task<(byte Type, byte Status, byte[] Data)?> ReadMessageAsync()
    {
        var header = new byte[8];
        var data = new MemoryStream();
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            try { await net.ReadExactlyAsync(header); }
            catch (EndOfStreamException) { return null; }
            if (first) { type = header[0]; status = header[1]; first = false; }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            await net.ReadExactlyAsync(body);
            data.Write(body);
            if ((header[1] & 0x01) != 0) return (type, status, data.ToArray());
        }
    }

    /// Sends a response message (type 4, tabular result) in packets of the negotiated size.
    public async Task SendAsync(byte[] payload)
    {
        int room = PacketSize - 8, count = Math.Max(1, (payload.Length + room - 1) / room);
        var buf = new byte[payload.Length + 8 * count];
        for (int i = 0, o = 0; i < count; i++)
        {
            int n = Math.Min(room, payload.Length - i * room);
            buf[o] = 0x04;
            buf[o + 1] = (byte)(i == count - 1 ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(buf.AsSpan(o + 2), (ushort)(n + 8));
            // Every packet carries the fixed SPID 51, while SQL Server puts the session's own
            // server process id in this header field.
            buf[o + 5] = 51; // spid
            buf[o + 6] = ++_packetId;
            payload.AsSpan(i * room, n).CopyTo(buf.AsSpan(o + 8));
            o += n + 8;
        }
        await net.WriteAsync(buf);
    }
}

/// A TYPE_INFO: the type byte and its length, precision, scale and collation.
sealed class TdsType
{
    public byte Code;
    public int MaxLen;
    public byte Precision, Scale;
    public byte[] Collation;

    // Collation sent to the client at login and with strings: SQL_Latin1_General_CP1_CI_AS (code page 1252).
    public static readonly byte[] Latin1 = [0x09, 0x04, 0xD0, 0x00, 0x34];
    public static readonly Encoding Ansi = GetAnsi();
    static Encoding GetAnsi() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); return Encoding.GetEncoding(1252); }

    public bool IsByteLen => Code is 0x24 or 0x26 or 0x68 or 0x6A or 0x6C or 0x6D or 0x6E or 0x6F;
    public bool IsUShortLen => Code is 0xA5 or 0xA7 or 0xAD or 0xAF or 0xE7 or 0xEF;
    public bool IsLongLen => Code is 0x22 or 0x23 or 0x63;
    public bool IsPlp => IsUShortLen && MaxLen == 0xFFFF;
    public bool IsUnicode => Code is 0xE7 or 0xEF or 0x63;
    public bool IsAnsi => Code is 0xA7 or 0xAF or 0x23;
    public bool HasCollation => IsUnicode || IsAnsi;

    public static TdsType Int(int size) => new() { Code = 0x26, MaxLen = size };
    public static TdsType Bit() => new() { Code = 0x68, MaxLen = 1 };
    public static TdsType Float(int size) => new() { Code = 0x6D, MaxLen = size };
    public static TdsType DateTime() => new() { Code = 0x6F, MaxLen = 8 };
    public static TdsType Time() => new() { Code = 0x29, Scale = 7 };
    public static TdsType Guid() => new() { Code = 0x24, MaxLen = 16 };
    public static TdsType Decimal(byte precision, byte scale) => new() { Code = 0x6A, MaxLen = 17, Precision = precision, Scale = scale };
    public static TdsType NVarChar(int maxBytes) => new() { Code = 0xE7, MaxLen = maxBytes, Collation = Latin1 };
    public static TdsType VarBinary(int maxBytes) => new() { Code = 0xA5, MaxLen = maxBytes };

    /// The type to answer an output parameter with: the caller's own, text/ntext/image as their (max) successors.
    public TdsType ForOutput() => Code switch
    {
        0x22 => VarBinary(0xFFFF),
        0x23 => new() { Code = 0xA7, MaxLen = 0xFFFF, Collation = Collation },
        0x63 => NVarChar(0xFFFF),
        _ => this,
    };
}

/// Reads a client request body.
sealed class TdsReader(byte[] data)
{
    int _pos;
    public bool End => _pos >= data.Length;
    public byte Peek() => data[_pos];
    public byte Byte() => data[_pos++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(_pos)); _pos += 2; return v; }
    public int Int() { var v = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(_pos)); _pos += 4; return v; }
    public ulong ULong() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(_pos)); _pos += 8; return v; }
    public byte[] Bytes(int n) { var v = data.AsSpan(_pos, n).ToArray(); _pos += n; return v; }
    public string Unicode(int chars) { var v = Encoding.Unicode.GetString(data, _pos, chars * 2); _pos += chars * 2; return v; }
    public string BVarChar() => Unicode(Byte());
    public string Rest() => Unicode((data.Length - _pos) / 2);

    /// Skips ALL_HEADERS (TDS 7.2+ SQLBatch and RPC requests start with them).
    public void SkipAllHeaders() => _pos += BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(_pos));

    /// <summary>
    /// Parameter types outside the branches below, such as xml, sql_variant or user-defined types,
    /// throw NotSupportedException, which Session's catch turns into an error token with number
    /// 50000; SQL Server accepts every TDS parameter type.
    /// </summary>
    public TdsType TypeInfo()
    {
        var t = new TdsType { Code = Byte() };
        if (t.IsByteLen) t.MaxLen = Byte();
        else if (t.IsUShortLen) t.MaxLen = UShort();
        else if (t.IsLongLen) t.MaxLen = Int();
        else if (t.Code is 0x29 or 0x2A) t.Scale = Byte();
        else if (t.Code != 0x28) throw new NotSupportedException($"TDS parameter type 0x{t.Code:X2} is not handled by the stand-in");
        if (t.Code is 0x6A or 0x6C) { t.Precision = Byte(); t.Scale = Byte(); }
        if (t.HasCollation) t.Collation = Bytes(5);
        return t;
    }

    /// Reads a parameter value of type t; DBNull for NULL.
    public object Value(TdsType t)
    {
        byte[] b;
        if (t.IsPlp)
        {
            if (ULong() == ulong.MaxValue) return DBNull.Value;
            var ms = new MemoryStream();
            for (int n; (n = Int()) != 0;) ms.Write(Bytes(n));
            b = ms.ToArray();
        }
        else
        {
            int len = t.IsUShortLen ? UShort() : t.IsLongLen ? Int() : Byte();
            if (t.IsUShortLen ? len == 0xFFFF : t.IsLongLen ? len == -1 : len == 0) return DBNull.Value;
            b = Bytes(len);
        }
        if (t.IsUnicode) return Encoding.Unicode.GetString(b);
        if (t.IsAnsi) return TdsType.Ansi.GetString(b);
        switch (t.Code)
        {
            case 0x26:
                return b.Length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => (object)BitConverter.ToInt64(b) };
            case 0x68: return b[0] != 0;
            case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case 0x6E: return (b.Length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
            case 0x6F:
                return b.Length == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                    : new SqlDateTime(BitConverter.ToInt32(b), BitConverter.ToInt32(b, 4)).Value;
            case 0x6A or 0x6C:
                var d = new int[4];
                Buffer.BlockCopy(b, 1, d, 0, b.Length - 1);
                return new SqlDecimal(38, t.Scale, b[0] == 1, d).Value;
            case 0x24: return new Guid(b);
            case 0x28: return Date(b, 0);
            case 0x29: return new TimeSpan(Time(b, b.Length, t.Scale));
            case 0x2A: return Date(b, b.Length - 3).AddTicks(Time(b, b.Length - 3, t.Scale));
            default: return b; // binary, varbinary, image
        }
    }

    static DateTime Date(byte[] b, int at) => new DateTime(1, 1, 1).AddDays(b[at] | b[at + 1] << 8 | b[at + 2] << 16);
    static long Time(byte[] b, int len, byte scale)
    {
        long v = 0;
        for (int i = len - 1; i >= 0; i--) v = v << 8 | b[i];
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }
}

/// Builds a response message out of tokens.
sealed class TdsWriter
{
    readonly MemoryStream _ms = new();
    public byte[] ToArray() => _ms.ToArray();
    public long Length => _ms.Length;
    public void Cut(long length) => _ms.SetLength(length);

    public void Byte(int v) => _ms.WriteByte((byte)v);
    public void Bytes(ReadOnlySpan<byte> v) => _ms.Write(v);
    public void UShort(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); _ms.Write(s); }
    public void Int(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); _ms.Write(s); }
    public void Long(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); _ms.Write(s); }
    public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// Writes a token whose body starts with its USHORT length.
    void Sized(int token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        var b = inner.ToArray();
        Byte(token); UShort(b.Length); Bytes(b);
    }

    public const int More = 0x01, ErrorFlag = 0x02, Count = 0x10, Attention = 0x20;
    public const int Select = 0xC1;

    /// DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).
    public void Done(int token, int status, int curCmd, long rows)
    {
        Byte(token); UShort(status); UShort(curCmd); Long(rows);
    }

    public void EnvChange(int type, string now, string before) => Sized(0xE3, w => { w.Byte(type); w.BVarChar(now); w.BVarChar(before); });
    /// <summary>
    /// The same fixed collation is always announced, whereas SQL Server sends the collation of the
    /// database the login lands in.
    /// </summary>
    public void EnvChangeCollation() => Sized(0xE3, w => { w.Byte(7); w.Byte(5); w.Bytes(TdsType.Latin1); w.Byte(0); });

    /// <summary>
    /// TDS 7.4 and server version 11.0.3000 are answered whatever TDS version the client's login
    /// asked for, while SQL Server answers with the version it agrees on with that client.
    /// </summary>
    public void LoginAck() => Sized(0xAD, w =>
    {
        w.Byte(1); w.Bytes([0x74, 0x00, 0x00, 0x04]); // TDS 7.4
        w.BVarChar("Microsoft SQL Server"); w.Bytes([11, 0, 0x0B, 0xB8]); // version 11.0.3000
    });

    public void Error(int number, string message, int severity = 16) => Sized(0xAA, w =>
    {
        // The state and the line number are always 1, the server name is fixed and the procedure
        // name empty, whereas SQL Server fills these in from the place where the error arose.
        w.Int(number); w.Byte(1); w.Byte(severity); w.UsVarChar(message); w.BVarChar("SqlServer"); w.BVarChar(""); w.Int(1);
    });

    public void ReturnStatus(int v) { Byte(0x79); Int(v); }

    public void ColMetadata(IReadOnlyList<(string Name, TdsType Type)> cols)
    {
        Byte(0x81); UShort(cols.Count);
        foreach (var (name, type) in cols)
        {
            // Every column gets user type 0 and the same flags whatever MariaDB reports about it,
            // unlike SQL Server, which flags each column's real nullability, identity and
            // updateability.
            Int(0); UShort(0x09); // user type; flags: nullable, updateability unknown
            TypeInfo(type);
            BVarChar(name);
        }
    }

    public void Row(IReadOnlyList<(string Name, TdsType Type)> cols, object[] values)
    {
        Byte(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, values[i]);
    }

    public void ReturnValue(int ordinal, string name, TdsType type, object value)
    {
        Byte(0xAC); UShort(ordinal); BVarChar(name); Byte(0x01); Int(0); UShort(0x01);
        TypeInfo(type);
        Value(type, value);
    }

    public void TypeInfo(TdsType t)
    {
        Byte(t.Code);
        if (t.IsByteLen) Byte(t.MaxLen);
        else if (t.IsUShortLen) UShort(t.MaxLen);
        else if (t.Code is 0x29 or 0x2A) Byte(t.Scale);
        if (t.Code is 0x6A or 0x6C) { Byte(t.Precision); Byte(t.Scale); }
        if (t.HasCollation) Bytes(t.Collation ?? TdsType.Latin1);
    }

    /// Writes a value (with its length prefix) as type t; t is never text/ntext/image here (see ForOutput).
    public void Value(TdsType t, object v)
    {
        if (v is null or DBNull)
        {
            if (t.IsPlp) Long(-1);
            else if (t.IsUShortLen) UShort(0xFFFF);
            else Byte(0);
            return;
        }
        if (t.IsUShortLen)
        {
            if (v is byte[] raw && t.HasCollation) v = Encoding.UTF8.GetString(raw);
            var b = v as byte[] ?? (t.IsAnsi ? TdsType.Ansi : Encoding.Unicode).GetBytes(v as string ?? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            if (!t.IsPlp) { UShort(b.Length); Bytes(b); return; }
            Long(b.Length);
            if (b.Length > 0) { Int(b.Length); Bytes(b); }
            Int(0);
            return;
        }
        switch (t.Code)
        {
            case 0x26:
                long n = v is bool f ? (f ? 1 : 0) : Convert.ToInt64(v);
                Byte(t.MaxLen);
                for (int i = 0; i < t.MaxLen; i++) Byte((int)(n >> (8 * i)));
                break;
            case 0x68: Byte(1); Byte(Convert.ToBoolean(v) ? 1 : 0); break;
            case 0x6D:
                Byte(t.MaxLen);
                if (t.MaxLen == 4) Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); else Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                break;
            case 0x6E:
                long money = (long)Math.Round(Convert.ToDecimal(v) * 10000m);
                Byte(t.MaxLen);
                if (t.MaxLen == 4) Int((int)money); else { Int((int)(money >> 32)); Int((int)money); }
                break;
            case 0x6F:
                var dt = Convert.ToDateTime(v);
                Byte(t.MaxLen);
                if (t.MaxLen == 4) { UShort((dt - new DateTime(1900, 1, 1)).Days); UShort((int)dt.TimeOfDay.TotalMinutes); }
                else { var s = new SqlDateTime(dt); Int(s.DayTicks); Int(s.TimeTicks); }
                break;
            case 0x6A or 0x6C:
                var d = new SqlDecimal(Convert.ToDecimal(v));
                d = SqlDecimal.AdjustScale(d, t.Scale - d.Scale, true);
                Byte(17); Byte(d.IsPositive ? 1 : 0);
                foreach (var x in d.Data) Int(x);
                break;
            case 0x24: Byte(16); Bytes(v is Guid g ? g.ToByteArray() : System.Guid.Parse(v.ToString()).ToByteArray()); break;
            case 0x28: Byte(3); Date(Convert.ToDateTime(v)); break;
            case 0x29: Byte(TimeLen(t.Scale)); Time(v is TimeSpan ts ? ts.Ticks : TimeSpan.Parse(v.ToString()).Ticks, t.Scale); break;
            case 0x2A:
                var d2 = Convert.ToDateTime(v);
                Byte(TimeLen(t.Scale) + 3); Time(d2.TimeOfDay.Ticks, t.Scale); Date(d2);
                break;
            // Any type code not handled above throws, unlike SQL Server, which can send each of
            // its own types.
            default: throw new NotSupportedException($"TDS type 0x{t.Code:X2} is not handled by the stand-in");
        }
    }

    static int TimeLen(byte scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
    void Date(DateTime d) { int days = (d.Date - DateTime.MinValue).Days; Byte(days); Byte(days >> 8); Byte(days >> 16); }
    void Time(long ticks, byte scale)
    {
        for (int i = scale; i < 7; i++) ticks /= 10;
        for (int i = 0; i < TimeLen(scale); i++) Byte((int)(ticks >> (8 * i)));
    }
}
