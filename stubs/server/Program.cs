// Stand-in of the theatre's backend ("the cloud"): a small HTTP server over MariaDB.
// Every call is POST /<op> with a form body; replies are plain text (see Rows for the row format).
using System.Globalization;
using System.Text;
using MySqlConnector;

var port = Environment.GetEnvironmentVariable("THEATRE_PORT") ?? "8765";
var connStr = Environment.GetEnvironmentVariable("THEATRE_DB")
    ?? "Server=/tmp/theatre-db/mysqld.sock;Protocol=Unix;User ID=root;Database=theatre";
var tables = new HashSet<string> { "users", "shows", "rooms", "reserves", "agendas", "pms", "journaux", "companies", "sc" };
var inv = CultureInfo.InvariantCulture;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning); // no line per request
var app = builder.Build();
app.MapPost("/{op}", Handle);
app.Run();

async Task<IResult> Handle(HttpContext ctx, string op)
{
    var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
    string F(string key) => form[key].ToString();
    try
    {
        await using var db = new MySqlConnection(connStr);
        await db.OpenAsync();
        var cmd = db.CreateCommand();

        // Ops that do not work on a table.
        switch (op)
        {
            case "login":
                if (F("name") == "" || F("password") == "") return Text("refused", 403);
                cmd.CommandText = "SELECT id, owner, status FROM users WHERE name=@n AND password=@p AND name<>'' ORDER BY id LIMIT 1";
                cmd.Parameters.AddWithValue("@n", F("name"));
                cmd.Parameters.AddWithValue("@p", F("password"));
                await using (var r = await cmd.ExecuteReaderAsync())
                {
                    var rows = await Rows(r);
                    return rows == "" ? Text("refused", 403) : Text(rows);
                }
            case "setglobal":
                cmd.CommandText = "INSERT INTO globals(name,value) VALUES(@n,@v) ON DUPLICATE KEY UPDATE value=@v";
                cmd.Parameters.AddWithValue("@n", F("name"));
                cmd.Parameters.AddWithValue("@v", F("value"));
                await cmd.ExecuteNonQueryAsync();
                return Text("ok");
            case "getglobal":
                cmd.CommandText = "SELECT value FROM globals WHERE name=@n";
                cmd.Parameters.AddWithValue("@n", F("name"));
                var value = await cmd.ExecuteScalarAsync();
                return value == null ? Text("unknown", 404) : Text(value.ToString());
            case "list" or "add" or "update" or "delete":
                break;
            default:
                return Text("unknown op", 400);
        }

        // Ops on one table, always restricted to the caller's owner.
        var table = F("table");
        if (!tables.Contains(table)) return Text("unknown table", 400);
        cmd.Parameters.AddWithValue("@owner", int.Parse(F("owner"), inv));
        if (op != "list" && op != "add") cmd.Parameters.AddWithValue("@id", int.Parse(F("id"), inv));

        if (op == "list")
        {
            var where = F("where");
            cmd.CommandText = $"SELECT * FROM `{table}` WHERE owner=@owner"
                + (where != "" ? " AND (" + where + ")" : "") + " ORDER BY id";
            await using var r = await cmd.ExecuteReaderAsync();
            return Text(await Rows(r, "owner", "password"));
        }
        if (op == "delete")
        {
            cmd.CommandText = $"DELETE FROM `{table}` WHERE id=@id AND owner=@owner";
            return Text((await cmd.ExecuteNonQueryAsync()).ToString(inv));
        }

        // add / update: every other form field is a column of the table, passed as a string parameter.
        var columns = new HashSet<string>();
        await using (var c = new MySqlCommand($"SHOW COLUMNS FROM `{table}`", db))
        await using (var r = await c.ExecuteReaderAsync())
            while (await r.ReadAsync()) columns.Add(r.GetString(0));
        var names = new List<string>();
        foreach (var key in form.Keys)
        {
            if (key is "table" or "owner" or "id") continue;
            if (!columns.Contains(key)) return Text("unknown column " + key, 400);
            cmd.Parameters.AddWithValue("@p" + names.Count, F(key));
            names.Add(key);
        }
        if (op == "add")
        {
            var cols = string.Concat(names.Select(n => ", `" + n + "`"));
            var vals = string.Concat(names.Select((n, i) => ", @p" + i));
            cmd.CommandText = $"INSERT INTO `{table}` (`owner`{cols}) VALUES (@owner{vals})";
            await cmd.ExecuteNonQueryAsync();
            return Text(cmd.LastInsertedId.ToString(inv));
        }
        var sets = names.Count == 0 ? "`id`=`id`" : string.Join(", ", names.Select((n, i) => $"`{n}`=@p{i}"));
        cmd.CommandText = $"UPDATE `{table}` SET {sets} WHERE id=@id AND owner=@owner";
        return Text((await cmd.ExecuteNonQueryAsync()).ToString(inv));
    }
    catch (Exception e) when (e is MySqlException or FormatException)
    {
        return Text(e.Message, 400);
    }
}

// One row per line, each `name=value&...` escaped; NULL columns and the skipped ones are left out.
async Task<string> Rows(MySqlDataReader r, params string[] skip)
{
    var lines = new List<string>();
    while (await r.ReadAsync())
    {
        var parts = new List<string>();
        for (var i = 0; i < r.FieldCount; i++)
        {
            if (skip.Contains(r.GetName(i)) || r.IsDBNull(i)) continue;
            var text = r.GetValue(i) switch
            {
                DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss", inv),
                double d => d.ToString("R", inv),
                IFormattable f => f.ToString(null, inv),
                var v => v.ToString(),
            };
            parts.Add(Uri.EscapeDataString(r.GetName(i)) + "=" + Uri.EscapeDataString(text));
        }
        lines.Add(string.Join("&", parts));
    }
    return string.Join("\n", lines);
}

static IResult Text(string body, int status = 200) =>
    Results.Text(body, "text/plain; charset=utf-8", Encoding.UTF8, status);
