// Stand-in for SQL Server: reads settings.json, serves each instance's TCP port and the SQL Browser (UDP), makes databases.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStub;

sealed class Settings
{
    /// <summary>Instance name to TCP port; MSSQLSERVER is the default instance, reached without an instance name.</summary>
    public Dictionary<string, int> Instances { get; set; } = [];
    public int BrowserPort { get; set; } = 1434;
    public string Postgres { get; set; } = "";
    public string User { get; set; } = "";
    public string Password { get; set; } = "";
    public string SchemaScript { get; set; } = "";
}

static class Program
{
    static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        if (args is ["--rewrite"]) // shows the PostgreSQL that T-SQL from standard input becomes
        {
            foreach (var statement in TSql.Split(Console.In.ReadToEnd())) Console.WriteLine(TSql.Rewrite(statement, null) + ";");
            return 0;
        }
        string path = Path.GetFullPath(args.Length > 0 ? args[0] : "settings.json");
        var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(path),
            new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, PropertyNameCaseInsensitive = true });
        settings.Instances = new(settings.Instances, StringComparer.OrdinalIgnoreCase);
        settings.SchemaScript = Path.GetFullPath(settings.SchemaScript, Path.GetDirectoryName(path));

        var addresses = new List<IPAddress> { IPAddress.Loopback };
        try { addresses.AddRange(Dns.GetHostAddresses(Dns.GetHostName()).Where(a => a.AddressFamily == AddressFamily.InterNetwork)); }
        catch (SocketException) { }
        foreach (var address in addresses.Distinct())
        {
            foreach (var (instance, port) in settings.Instances)
            {
                var listener = new TcpListener(address, port);
                listener.Start();
                Background(() =>
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        client.NoDelay = true;
                        Background(new Session(client, instance, settings).Run);
                    }
                });
            }
            var udp = new UdpClient(new IPEndPoint(address, settings.BrowserPort));
            Background(() => Browser(udp, settings));
        }
        Console.WriteLine($"{DateTime.Now:s} Ready: tcp {string.Join(" ", settings.Instances.Values)} udp {settings.BrowserPort}");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    static void Background(ThreadStart run) => new Thread(run) { IsBackground = true }.Start();

    /// <summary>SQL Server Browser: CLNT_UCAST_INST (4, instance name) or CLNT_BCAST_EX/CLNT_UCAST_EX (2, 3) is answered with
    /// SVR_RESP (5, length, "ServerName;...;InstanceName;...;tcp;port;;"); unknown instances get no answer, as with the real one.</summary>
    static void Browser(UdpClient udp, Settings settings)
    {
        string host = Dns.GetHostName().ToUpperInvariant();
        while (true)
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            byte[] q;
            try { q = udp.Receive(ref from); }
            catch (SocketException) { continue; }
            if (q.Length == 0) continue;
            string wanted = Encoding.ASCII.GetString(q, 1, q.Length - 1).TrimEnd('\0');
            var answer = Encoding.ASCII.GetBytes(string.Concat(settings.Instances
                .Where(i => q[0] is 2 or 3 || q[0] == 4 && i.Key.Equals(wanted, StringComparison.OrdinalIgnoreCase))
                .Select(i => $"ServerName;{host};InstanceName;{i.Key};IsClustered;No;Version;14.0.1000.169;tcp;{i.Value};;")));
            if (answer.Length == 0) continue;
            udp.Send([5, (byte)answer.Length, (byte)(answer.Length >> 8), .. answer], answer.Length + 3, from);
        }
    }
}

/// <summary>Each instance and catalog is a PostgreSQL database of its own, e.g. MIVOLIX + PRIDENIA is "mivolix_pridenia".
/// One that does not exist yet is made: CREATE DATABASE, the helpers below, then the schema script through the T-SQL rewriter.</summary>
static class Databases
{
    static readonly HashSet<string> ready = [];

    /// <summary>PostgreSQL pieces the rewritten T-SQL relies on.</summary>
    const string Helpers = """
        CREATE COLLATION ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);
        UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
        CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
        CREATE FUNCTION tsql_eq(boolean, integer) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 = ($2 <> 0)';
        CREATE FUNCTION tsql_ne(boolean, integer) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 <> ($2 <> 0)';
        CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_eq, NEGATOR = <>);
        CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_ne, NEGATOR = =);
        CREATE FUNCTION round(double precision, integer) RETURNS double precision IMMUTABLE LANGUAGE sql AS 'SELECT round($1::numeric, $2)::float8';
        CREATE FUNCTION tsql_isnull(anycompatible, anycompatible) RETURNS anycompatible IMMUTABLE LANGUAGE sql AS 'SELECT coalesce($1, $2)';
        CREATE FUNCTION tsql_isnull(text, anynonarray) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT coalesce($1, $2::text)';
        CREATE FUNCTION tsql_isnull(bpchar, anynonarray) RETURNS bpchar IMMUTABLE LANGUAGE sql AS 'SELECT coalesce($1, $2::text::bpchar)';
        CREATE FUNCTION tsql_identity() RETURNS numeric(38,0) LANGUAGE plpgsql AS 'BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END';
        CREATE VIEW sysobjects AS SELECT name COLLATE ci AS name, type FROM (
            SELECT relname::text AS name, CASE relkind WHEN 'v' THEN 'V' ELSE 'U' END AS type FROM pg_class
            WHERE relkind IN ('r', 'p', 'v') AND relnamespace = 'public'::regnamespace
            UNION ALL SELECT conname::text, CASE contype WHEN 'f' THEN 'F' WHEN 'p' THEN 'PK' WHEN 'u' THEN 'UQ' ELSE 'C' END
            FROM pg_constraint WHERE connamespace = 'public'::regnamespace) o;
        """;

    public static NpgsqlConnection Open(string instance, string catalog, Settings settings)
    {
        string name = Regex.Replace($"{instance}_{catalog}".ToLowerInvariant(), "[^a-z0-9_]", "_");
        var cs = new NpgsqlConnectionStringBuilder(settings.Postgres) { Database = name, IncludeErrorDetail = true, Timezone = TimeZoneInfo.Local.Id }.ConnectionString;
        lock (ready)
            if (!ready.Contains(name))
            {
                Create(name, cs, settings);
                ready.Add(name);
            }
        var pg = new NpgsqlConnection(cs);
        pg.Open();
        return pg;
    }

    /// <summary>A database the stand-in made carries the hash of its helpers and schema script; when these change it is made anew.</summary>
    static void Create(string name, string cs, Settings settings)
    {
        string schema = File.ReadAllText(settings.SchemaScript);
        string stamp = "sqlserverstub " + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(Helpers + schema)))[..16];
        using var admin = new NpgsqlConnection(settings.Postgres);
        admin.Open();
        using (var exists = new NpgsqlCommand("SELECT coalesce(shobj_description(oid, 'pg_database'), '') FROM pg_database WHERE datname = $1", admin) { Parameters = { new() { Value = name } } })
            if (exists.ExecuteScalar() is string comment)
            {
                if (comment == stamp || !comment.StartsWith("sqlserverstub ")) return;
                new NpgsqlCommand($"DROP DATABASE \"{name}\" WITH (FORCE)", admin).ExecuteNonQuery();
            }
        new NpgsqlCommand($"CREATE DATABASE \"{name}\"", admin).ExecuteNonQuery();
        try
        {
            using var pg = new NpgsqlConnection(cs);
            pg.Open();
            // The helpers imitate only pieces of SQL Server. Here sysobjects has just name and
            // type, limited to V, U, F, PK, UQ and C, unlike the real view. @@identity becomes
            // lastval(), which follows any sequence use in the session, not only identity inserts.
            new NpgsqlCommand(Helpers, pg).ExecuteNonQuery();
            var run = new Session(pg, name);
            foreach (var batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                run.Batch(batch, null, false);
            if (run.FirstError != null) throw new InvalidDataException($"{settings.SchemaScript}: {run.FirstError}");
            new NpgsqlCommand($"COMMENT ON DATABASE \"{name}\" IS '{stamp}'", admin).ExecuteNonQuery();
            Console.WriteLine($"{DateTime.Now:s} Created database {name} from {settings.SchemaScript}");
        }
        catch
        {
            NpgsqlConnection.ClearAllPools();
            new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", admin).ExecuteNonQuery();
            throw;
        }
    }
}
