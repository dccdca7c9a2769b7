// Stand-in for SQL Server: one client connection — prelogin, login, SQL batches, RPC calls and transactions, run on PostgreSQL.
using System.Data;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStub;

sealed class Session
{
    readonly TcpClient client;
    readonly string instance;
    readonly Settings settings;
    string server, database;
    NpgsqlConnection pg;
    NpgsqlTransaction tx;
    long txId;
    TdsWriter w = new();

    /// <summary>The first error of the batches run so far (used when a database is made from the schema script).</summary>
    public string FirstError { get; private set; }

    public Session(TcpClient client, string instance, Settings settings) => (this.client, this.instance, this.settings) = (client, instance, settings);

    public Session(NpgsqlConnection pg, string database) => (this.pg, this.database, server) = (pg, database, "");

    public void Run()
    {
        using var _ = client;
        var io = new TdsChannel(client.GetStream());
        try
        {
            while (true)
            {
                var (type, data) = io.Read();
                w = new TdsWriter();
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10:
                        if (!Login(data)) { io.Write(4, w.ToArray()); return; }
                        break;
                    case 0x01: Batch(new TdsReader(data).SkipHeaders().Rest(), null, false); break;
                    case 0x03: Rpc(data); break;
                    case 0x0E: TransactionRequest(data); break;
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); w.Final(); break; // attention: the response is already complete
                    default: throw new InvalidDataException($"TDS packet type {type} is not supported by the stand-in.");
                }
                io.Write(4, w.ToArray());
                if (type == 0x10) io.PacketSize = Math.Clamp((int)BitConverter.ToUInt32(data, 8), 512, 32767);
            }
        }
        catch (Exception e) when (e is EndOfStreamException or IOException) { }
        catch (Exception e) { Console.Error.WriteLine($"{DateTime.Now:s} session {server}/{database}: {e}"); }
        finally { pg?.Dispose(); }
    }

    /// <summary>PRELOGIN answer: version 14.0.1000, encryption not supported, instance ok, no MARS.</summary>
    void PreLogin()
    {
        byte[][] options = [[14, 0, 0x03, 0xE8, 0, 0], [2], [0], [0]];
        byte[] ids = [0, 1, 2, 4];
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.U8(ids[i]);
            w.U8(offset >> 8); w.U8(offset); w.U8(0); w.U8(options[i].Length);
            offset += options[i].Length;
        }
        w.U8(0xFF);
        foreach (var o in options) w.Bytes(o);
    }

    bool Login(byte[] data)
    {
        var r = new TdsReader(data);
        string user = r.Field(40), password = r.Field(44, true), host = r.Field(52), catalog = r.Field(68);
        server = host.Length > 0 ? host : instance;
        if (!user.Equals(settings.User, StringComparison.OrdinalIgnoreCase) || password != settings.Password)
            return Refuse(18456, 14, $"Login failed for user '{user}'.");
        // Without a catalog in the login, the stub always opens "master", whereas SQL Server would
        // use the default database set for that login.
        database = catalog.Length > 0 ? catalog : "master";
        try { pg = Databases.Open(instance, database, settings); }
        catch (Exception e)
        {
            Console.Error.WriteLine($"{DateTime.Now:s} database {instance}/{database}: {e}");
            return Refuse(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed. ({e.Message})");
        }
        w.EnvChange(1, database, "master");
        w.Message(false, 5701, 0, $"Changed database context to '{database}'.", server);
        w.EnvChange(7, Tds.Collation, []);
        w.EnvChange(2, "us_english", "");
        w.LoginAck();
        w.EnvChange(4, Math.Clamp((int)BitConverter.ToUInt32(data, 8), 512, 32767).ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
        w.Final();
        return true;
    }

    bool Refuse(int number, int severity, string message)
    {
        w.Message(true, number, severity, message, server);
        w.Done(0xFD, 2, 0, 0);
        w.Final();
        return false;
    }

    /// <summary>An RPC: SqlCommand with parameters calls sp_executesql (procedure id 10) with the text, the declarations and the values.</summary>
    void Rpc(byte[] data)
    {
        var r = new TdsReader(data).SkipHeaders();
        int nameLength = r.U16();
        // Only procedure id 10 is recognised here. Any other id, as sent for sp_prepare or
        // sp_execute, is named "system procedure" and answered with error 2812, where SQL Server
        // would run that procedure.
        string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "system procedure") : r.Utf16(nameLength);
        r.U16();
        var args = new List<(string Name, object Value)>();
        string error = proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) ? null : $"Could not find stored procedure '{proc}'.";
        try
        {
            while (error == null && !r.End)
            {
                string name = r.Utf16(r.U8());
                r.U8();
                args.Add((name, r.Value()));
            }
        }
        catch (NotSupportedException e) { error = e.Message; }
        if (error != null || args.Count == 0 || args[0].Value is not string sql)
        {
            w.Message(true, error == null || error.StartsWith("Could") ? 2812 : 8016, 16, error ?? "sp_executesql needs a statement.", server);
            w.Done(0xFE, 2, 0, 0);
            w.Final();
            return;
        }
        var pars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Every argument after the statement and its declarations is written into the text as a
        // literal. Parameters declared OUTPUT get no value sent back, unlike SQL Server, which
        // returns them after the call.
        foreach (var (name, value) in args.Skip(2)) pars[name.StartsWith('@') ? name : "@" + name] = TSql.Literal(value);
        Batch(sql, pars, true);
    }

    /// <summary>Runs a batch statement by statement, as SQL Server does: a failing statement reports its error and the batch
    /// goes on (compile errors end it); inside a transaction a savepoint undoes just that statement.</summary>
    public void Batch(string text, IDictionary<string, string> pars, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        var statements = TSql.Split(text);
        for (int i = 0; i < statements.Count; i++)
        {
            var s = statements[i];
            try
            {
                switch (TSql.Head(s))
                {
                    case "if":
                        string condition = TSql.Condition(s, pars);
                        // A false condition skips just the one statement that follows. ELSE has no
                        // case of its own here, while SQL Server would run the ELSE branch
                        // instead.
                        if (Guard(() => Convert.ToInt32(new NpgsqlCommand(condition, pg, tx).ExecuteScalar())) == 0) i++;
                        break;
                    case "set":
                        string option = TSql.SetOption(s);
                        if (option != null) Guard(() => new NpgsqlCommand(option, pg, tx).ExecuteNonQuery());
                        w.Done(done, 0, 0, 0);
                        break;
                    case "begin" when s.Count > 1 && s[1].Lower.StartsWith("tran"): Begin(IsolationLevel.ReadCommitted); w.Done(done, 0, 0, 0); break;
                    case "commit": Commit(); w.Done(done, 0, 0, 0); break;
                    case "rollback": Rollback(); w.Done(done, 0, 0, 0); break;
                    default: Execute(TSql.Rewrite(s, pars), TSql.Head(s), done); break;
                }
            }
            catch (Exception e) when (e is not NpgsqlException || e is PostgresException) // a lost PostgreSQL connection ends the session
            {
                var (number, severity, message) = e switch
                {
                    PostgresException p => Error(p),
                    InvalidOperationException => (3902, 16, e.Message),
                    FormatException => (102, 15, e.Message),
                    _ => (50000, 16, e.Message),
                };
                FirstError ??= $"{message} [{string.Join(" ", s.Select(t => t.Text))}]";
                w.Message(true, number, severity, message, server);
                w.Done(done, 2, 0, 0);
                if (number is 102 or 207 or 208) break;
            }
        }
        if (!rpc) { w.Final(); return; }
        w.ReturnStatus(0);
        w.Done(0xFE, 0, 0, 0);
        w.Final();
    }

    /// <summary>One statement on PostgreSQL; a result set goes back with SQL Server's types, other statements with their row count.</summary>
    void Execute(string sql, string head, byte done)
    {
        Guard(() =>
        {
            using var cmd = new NpgsqlCommand(sql, pg, tx);
            using var r = cmd.ExecuteReader();
            if (r.FieldCount == 0)
            {
                r.Close();
                int command = head switch { "insert" => 0xC3, "delete" => 0xC4, "update" => 0xC5, _ => 0 };
                w.Done(done, command != 0 ? 0x10 : 0, command, Math.Max(0, r.RecordsAffected));
                return 0;
            }
            int n = r.FieldCount;
            var names = new string[n];
            var types = new Type[n];
            var fixedChar = new bool[n];
            for (int c = 0; c < n; c++)
            {
                names[c] = r.GetName(c) == "?column?" ? "" : r.GetName(c);
                types[c] = r.GetFieldType(c);
                fixedChar[c] = r.GetDataTypeName(c).StartsWith("character(") || r.GetDataTypeName(c) == "character";
            }
            var rows = new List<object[]>();
            while (r.Read())
            {
                var row = new object[n];
                r.GetValues(row);
                rows.Add(row);
            }
            w.Table(names, types, fixedChar, rows);
            w.Done(done, 0x10, 0xC1, rows.Count);
            return 0;
        });
    }

    T Guard<T>(Func<T> f)
    {
        if (tx == null) return f();
        tx.Save("tsql");
        try
        {
            var result = f();
            tx.Release("tsql");
            return result;
        }
        catch
        {
            try { tx.Rollback("tsql"); }
            catch (NpgsqlException) { }
            throw;
        }
    }

    /// <summary>Transaction manager request: SqlConnection.BeginTransaction, Commit, Rollback and Save arrive this way.</summary>
    void TransactionRequest(byte[] data)
    {
        var r = new TdsReader(data).SkipHeaders();
        try
        {
            switch (r.U16())
            {
                case 5:
                    Begin(r.U8() switch
                    {
                        1 => IsolationLevel.ReadUncommitted, 3 => IsolationLevel.RepeatableRead,
                        4 => IsolationLevel.Serializable, 5 => IsolationLevel.Snapshot, _ => IsolationLevel.ReadCommitted,
                    });
                    break;
                case 7: Commit(); break;
                case 8:
                    string name = r.Utf16(r.U8() / 2);
                    if (name.Length > 0 && tx != null) tx.Rollback(name);
                    else Rollback();
                    break;
                case 9: tx?.Save(r.Utf16(r.U8() / 2)); break;
                default: throw new NotSupportedException("This transaction request is not supported by the stand-in.");
            }
        }
        catch (Exception e) when (e is PostgresException or NotSupportedException or InvalidOperationException)
        {
            var (number, severity, message) = e is PostgresException p ? Error(p) : (3902, 16, e.Message);
            w.Message(true, number, severity, message, server);
            if (tx != null && pg.State == ConnectionState.Open) Rollback();
        }
        w.Done(0xFD, 0, 0, 0);
        w.Final();
    }

    void Begin(IsolationLevel level)
    {
        if (tx != null) return; // nested BEGIN TRAN only counts in SQL Server; the outer transaction goes on
        tx = pg.BeginTransaction(level);
        w.EnvChange(8, BitConverter.GetBytes(++txId), []);
    }

    void Commit()
    {
        // Nested BEGIN TRAN is not counted, so the first COMMIT here ends the whole transaction,
        // where SQL Server would only lower @@TRANCOUNT until the outermost COMMIT.
        if (tx == null) throw new InvalidOperationException("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        var t = tx;
        tx = null;
        try { t.Commit(); }
        catch (PostgresException) { w.EnvChange(10, [], BitConverter.GetBytes(txId)); throw; }
        w.EnvChange(9, [], BitConverter.GetBytes(txId));
    }

    void Rollback()
    {
        if (tx == null) throw new InvalidOperationException("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        var t = tx;
        tx = null;
        t.Rollback();
        w.EnvChange(10, [], BitConverter.GetBytes(txId));
    }

    /// <summary>SQL Server's error number, severity and message for a PostgreSQL error.</summary>
    (int, int, string) Error(PostgresException e)
    {
        string name = Regex.Match(e.MessageText, "\"([^\"]*)\"").Groups[1].Value;
        string keys = Regex.Match(e.Detail ?? "", @"\)=\((.*)\) already exists").Groups[1].Value;
        // A PostgreSQL error with no case below comes back as error 50000 with PostgreSQL's own
        // text and SQLSTATE, where SQL Server would give its own error number.
        return e.SqlState switch
        {
            "23505" when e.ConstraintName is { } c && (c.EndsWith("_pkey") || c.StartsWith("pk_")) =>
                (2627, 14, $"Violation of PRIMARY KEY constraint '{e.ConstraintName}'. Cannot insert duplicate key in object 'dbo.{e.TableName}'. The duplicate key value is ({keys})."),
            "23505" => (2601, 14, $"Cannot insert duplicate key row in object 'dbo.{e.TableName}' with unique index '{e.ConstraintName}'. The duplicate key value is ({keys})."),
            "23503" => (547, 16, $"The statement conflicted with the FOREIGN KEY constraint \"{e.ConstraintName}\". The conflict occurred in database \"{database}\", table \"dbo.{e.TableName}\"."),
            "23502" => (515, 16, $"Cannot insert the value NULL into column '{e.ColumnName}', table '{database}.dbo.{e.TableName}'; column does not allow nulls. INSERT fails."),
            "42P01" => (208, 16, $"Invalid object name '{name}'."),
            "42703" => (207, 16, $"Invalid column name '{name}'."),
            "42P07" or "42710" => (2714, 16, $"There is already an object named '{name}' in the database."),
            "42704" => (3728, 16, $"'{name}' is not a constraint."),
            "42601" => (102, 15, $"Incorrect syntax near '{name}'. ({e.MessageText})"),
            "22P02" or "22007" or "22008" => (245, 16, $"Conversion failed: {e.MessageText}"),
            "22003" => (8115, 16, $"Arithmetic overflow error: {e.MessageText}"),
            "22012" => (8134, 16, "Divide by zero error encountered."),
            "22001" => (8152, 16, "String or binary data would be truncated."),
            "55P03" => (1222, 16, "Lock request time out period exceeded."),
            "40P01" => (1205, 13, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction."),
            _ => (50000, 16, $"{e.MessageText} (PostgreSQL {e.SqlState})"),
        };
    }
}
