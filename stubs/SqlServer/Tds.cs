// Stand-in for SQL Server: TDS packets, the request payloads a client sends and the token stream written back.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStub;

/// <summary>
/// Frames whole messages as TDS packets, decodes Login7 fields and RPC parameter values from
/// request payloads, and builds response token streams in a buffer. Tds holds the 1900 DATETIME
/// epoch and the collation-to-code-page lookup, which parameter decoding and string result columns
/// share.
/// </summary>
static class Tds
{
    public static readonly DateTime Epoch = new(1900, 1, 1);

    /// <summary>Japanese_CI_AS, as the product's servers run: the client encodes char/varchar parameters as code page 932.</summary>
    public static readonly byte[] Collation = [0x11, 0x04, 0xD0, 0x00, 0x00];

    public static Encoding CodePage(byte[] collation)
    {
        int lcid = collation[0] | collation[1] << 8 | (collation[2] & 0x0F) << 16;
        try { return Encoding.GetEncoding(collation[4] != 0 ? 1252 : CultureInfo.GetCultureInfo(lcid).TextInfo.ANSICodePage); }
        catch (Exception e) when (e is CultureNotFoundException or NotSupportedException or ArgumentException) { return Encoding.Latin1; }
    }
}

/// <summary>Whole messages in and out as TDS packets (8-byte header: type, status, length, spid, packet id, window).</summary>
sealed class TdsChannel(Stream stream)
{
    public int PacketSize = 4096;
    byte packetId;

    public (byte Type, byte[] Data) Read()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            stream.ReadExactly(header);
            var data = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            stream.ReadExactly(data);
            body.Write(data);
            if ((header[1] & 1) != 0) return (header[0], body.ToArray());
        }
    }

    public void Write(byte type, byte[] data)
    {
        int pos = 0;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - pos);
            var packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = (byte)(pos + n == data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            // The SPID in the header is always 51 here, whereas SQL Server writes the session's
            // own SPID.
            packet[5] = 51;
            packet[6] = ++packetId;
            Array.Copy(data, pos, packet, 8, n);
            stream.Write(packet);
            pos += n;
        } while (pos < data.Length);
        stream.Flush();
    }
}

/// <summary>Reads a request payload: Login7 fields, RPC parameters, transaction manager requests.</summary>
sealed class TdsReader(byte[] data)
{
    int pos;
    public bool End => pos >= data.Length;
    public byte U8() => data[pos++];
    public ushort U16() { pos += 2; return BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos - 2)); }
    public uint U32() { pos += 4; return BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(pos - 4)); }
    public byte[] Bytes(int n) { pos += n; return data[(pos - n)..pos]; }
    public string Utf16(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string Rest() => Encoding.Unicode.GetString(Bytes(data.Length - pos));

    /// <summary>ALL_HEADERS (transaction descriptor and the like) leads batches, RPCs and transaction requests.</summary>
    public TdsReader SkipHeaders() { pos += (int)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(pos)); return this; }

    /// <summary>A Login7 string field: offset and length in characters at the given place of the fixed part.</summary>
    public string Field(int at, bool password = false)
    {
        var b = data.AsSpan(BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2).ToArray();
        if (password)
            for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)(x << 4 | x >> 4); }
        return Encoding.Unicode.GetString(b);
    }

    /// <summary>One RPC parameter value: its TYPE_INFO, then the value in that type.</summary>
    public object Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26 or 0x68 or 0x6D or 0x6F: // INTN, BITN, FLTN, DATETIMN
            {
                U8();
                int len = U8();
                if (len == 0) return DBNull.Value;
                var v = Bytes(len);
                return type switch
                {
                    0x26 => len switch { 1 => (object)v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) },
                    0x68 => v[0] != 0,
                    0x6D => len == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v),
                    _ => len == 4 ? Tds.Epoch.AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
                                  : Tds.Epoch.AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0)),
                };
            }
            case 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD: // NVARCHAR, NCHAR, VARCHAR, CHAR, VARBINARY, BINARY
            {
                int max = U16();
                var collation = type is 0xA5 or 0xAD ? null : Bytes(5);
                if (max == 0xFFFF) return Text(type, collation, Plp());
                int len = U16();
                return Text(type, collation, len == 0xFFFF ? null : Bytes(len));
            }
            case 0x63 or 0x23 or 0x22: // NTEXT, TEXT, IMAGE
            {
                U32();
                var collation = type == 0x22 ? null : Bytes(5);
                uint len = U32();
                return Text(type, collation, len == uint.MaxValue ? null : Bytes((int)len));
            }
            // Parameters of any other type, such as decimal or uniqueidentifier, are refused here,
            // whereas SQL Server accepts them.
            default: throw new NotSupportedException($"RPC parameter type 0x{type:X2} is not supported by the stand-in.");
        }
    }

    byte[] Plp()
    {
        if (U32() == uint.MaxValue & U32() == uint.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = U32()) != 0;) ms.Write(Bytes((int)n));
        return ms.ToArray();
    }

    static object Text(byte type, byte[] collation, byte[] b) =>
        b == null ? DBNull.Value
        : collation == null ? b
        : type is 0xE7 or 0xEF or 0x63 ? Encoding.Unicode.GetString(b)
        : Tds.CodePage(collation).GetString(b);
}

/// <summary>Builds one response: tokens (ENVCHANGE, LOGINACK, COLMETADATA, ROW, DONE, ERROR, INFO...) in a buffer.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    int lastDone = -1;

    public byte[] ToArray() => ms.ToArray();
    public void U8(int v) => ms.WriteByte((byte)v);
    public void U16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); ms.Write(s); }
    public void U32(uint v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(s, v); ms.Write(s); }
    public void U64(ulong v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(s, v); ms.Write(s); }
    public void Bytes(byte[] b) => ms.Write(b);
    void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    int Start(byte token) { U8(token); U16(0); return (int)ms.Position; }

    void End(int start)
    {
        long end = ms.Position;
        ms.Position = start - 2;
        U16((int)(end - start));
        ms.Position = end;
    }

    public void EnvChange(byte type, string now, string before)
    {
        int s = Start(0xE3);
        U8(type); BVarChar(now); BVarChar(before);
        End(s);
    }

    public void EnvChange(byte type, byte[] now, byte[] before)
    {
        int s = Start(0xE3);
        U8(type); U8(now.Length); Bytes(now); U8(before.Length); Bytes(before);
        End(s);
    }

    public void Message(bool error, int number, int severity, string text, string server)
    {
        int s = Start(error ? (byte)0xAA : (byte)0xAB);
        // The state is always 1 here, the procedure name is always empty and the line number is
        // always 1, whereas SQL Server reports the actual ones.
        U32((uint)number); U8(1); U8(severity);
        U16(text.Length); Bytes(Encoding.Unicode.GetBytes(text));
        BVarChar(server); BVarChar(""); U32(1);
        End(s);
    }

    /// <summary>TDS 7.4, reported as SQL Server 2017 (14.0.1000).</summary>
    public void LoginAck()
    {
        int s = Start(0xAD);
        U8(1); Bytes([0x74, 0x00, 0x00, 0x04]); BVarChar("Microsoft SQL Server"); Bytes([14, 0, 0x03, 0xE8]);
        End(s);
    }

    public void ReturnStatus(int status) { U8(0x79); U32((uint)status); }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF); written with the MORE bit, cleared by Final.</summary>
    public void Done(byte token, int status, int command, long count)
    {
        U8(token);
        lastDone = (int)ms.Position;
        U16(status | 1); U16(command); U64((ulong)count);
    }

    /// <summary>Ends the response: the last DONE loses its MORE bit, or a final DONE is written if there was none.</summary>
    public void Final()
    {
        if (lastDone < 0) { U8(0xFD); U16(0); U16(0); U64(0); return; }
        ms.GetBuffer()[lastDone] &= 0xFE;
    }

    /// <summary>A result set: COLMETADATA with the types SQL Server would use for these CLR types, then a ROW per row.</summary>
    public void Table(string[] names, Type[] types, bool[] fixedChar, List<object[]> rows)
    {
        int n = names.Length;
        var kind = new int[n];
        var size = new int[n];
        var scale = new int[n];
        U8(0x81); U16(n);
        for (int c = 0; c < n; c++)
        {
            Type t = types[c];
            (kind[c], size[c]) = t == typeof(int) ? (0x26, 4) : t == typeof(long) ? (0x26, 8) : t == typeof(short) ? (0x26, 2)
                : t == typeof(byte) ? (0x26, 1) : t == typeof(bool) ? (0x68, 1) : t == typeof(double) ? (0x6D, 8)
                : t == typeof(float) ? (0x6D, 4) : t == typeof(DateTime) ? (0x6F, 8) : t == typeof(decimal) ? (0x6C, 17)
                : t == typeof(byte[]) ? (0xA5, 0) : (fixedChar[c] ? 0xEF : 0xE7, 0);
            // Every column is flagged nullable here, whereas SQL Server reports each column's
            // actual nullability.
            U32(0); U16(1); U8(kind[c]); // user type, flags (nullable), type
            if (kind[c] == 0x6C)
            {
                scale[c] = rows.Select(r => r[c] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max();
                U8(17); U8(38); U8(scale[c]);
            }
            else if (kind[c] is 0xA5 or 0xE7 or 0xEF)
            {
                foreach (var r in rows)
                    if (r[c] is not DBNull and not byte[])
                        r[c] = Encoding.Unicode.GetBytes(r[c] is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : r[c].ToString());
                int max = rows.Select(r => (r[c] as byte[])?.Length ?? 0).DefaultIfEmpty(0).Max();
                size[c] = max > 8000 ? 0xFFFF : Math.Max(2, max);
                U16(size[c]);
                if (kind[c] != 0xA5) Bytes(Tds.Collation);
            }
            else U8(size[c]);
            BVarChar(names[c]);
        }
        foreach (var row in rows)
        {
            U8(0xD1);
            for (int c = 0; c < n; c++) Value(row[c], kind[c], size[c], scale[c]);
        }
    }

    void Value(object v, int kind, int size, int scale)
    {
        if (v is DBNull)
        {
            if (kind is not (0xA5 or 0xE7 or 0xEF)) U8(0);
            else if (size == 0xFFFF) U64(ulong.MaxValue);
            else U16(0xFFFF);
            return;
        }
        switch (kind)
        {
            case 0x26:
                U8(size);
                Bytes(size switch { 1 => [(byte)v], 2 => BitConverter.GetBytes((short)v), 4 => BitConverter.GetBytes((int)v), _ => BitConverter.GetBytes((long)v) });
                break;
            case 0x68: U8(1); U8((bool)v ? 1 : 0); break;
            case 0x6D: U8(size); Bytes(size == 4 ? BitConverter.GetBytes((float)v) : BitConverter.GetBytes((double)v)); break;
            case 0x6F:
            {
                var d = (DateTime)v;
                if (d.Kind == DateTimeKind.Utc) d = d.ToLocalTime();
                int days = (d.Date - Tds.Epoch).Days;
                uint ticks = (uint)Math.Round((d - d.Date).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                if (ticks >= 300 * 86400) { days++; ticks = 0; }
                U8(8); U32((uint)days); U32(ticks);
                break;
            }
            case 0x6C:
            {
                int[] bits = decimal.GetBits((decimal)v);
                var mantissa = (new BigInteger((uint)bits[2]) << 64 | new BigInteger((uint)bits[1]) << 32 | (uint)bits[0])
                               * BigInteger.Pow(10, scale - (bits[3] >> 16 & 0xFF));
                var b = new byte[16];
                mantissa.TryWriteBytes(b, out _, isUnsigned: true);
                U8(17); U8(bits[3] < 0 ? 0 : 1); Bytes(b);
                break;
            }
            default:
            {
                var b = (byte[])v;
                if (size != 0xFFFF) { U16(b.Length); Bytes(b); break; }
                U64((ulong)b.Length);
                if (b.Length > 0) { U32((uint)b.Length); Bytes(b); }
                U32(0);
                break;
            }
        }
    }
}
