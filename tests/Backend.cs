global using Xunit;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using MySqlConnector;

namespace Tests;

/// <summary>Calls the started program as its users do, and reads and writes its MariaDB database.</summary>
public static class Backend
{
    /// <summary>
    /// Both settings can be overridden from the environment; the defaults reach a local server on
    /// port 8080 and the database over its Unix socket as root.
    /// </summary>
    public static readonly string Url = Environment.GetEnvironmentVariable("BACKEND_URL") ?? "http://127.0.0.1:8080";
    public static readonly string Database = Environment.GetEnvironmentVariable("BACKEND_DB")
        ?? "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User=root;Database=backend;Allow User Variables=true";
    public static readonly XNamespace Ns = "http://services.example/QuavaDex/";
    /// <summary>
    /// Redirects are not followed, so a test gets a 3xx answer back itself; Send passes it on
    /// because only status 500 and up fail.
    /// </summary>
    public static readonly HttpClient Http = new(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(100) };

    /// <summary>A user's name with a password that is not its own.</summary>
    public const string WrongLogin = "<username>office</username><password>not-secret</password>";

    /// <summary>The users that the tests log in to QuavaDex as.</summary>
    static Backend() => Exec("INSERT IGNORE INTO sa_User (UserName, Password) VALUES ('office', 'secret'), ('u', 'p'), ('tech', 'pw'), ('app', 'pw')");

    /// <summary>Calls a web method with WrongLogin's credentials in the body: it must refuse with the login's error.</summary>
    public static async Task Refused(string method, string body)
    {
        var response = await Soap(method, body);
        Assert.Equal("false", response.Value(method + "Result"));
        Assert.Equal("Invalid user name or password", response.Value("message"));
    }

    /// <summary>Calls a QuavaDex web method over SOAP 1.1; body holds the parameter elements; returns the method's Response element.</summary>
    public static async Task<XElement> Soap(string method, string body)
    {
        // body goes in as raw XML, not escaped, so callers pass ready-made elements; the method
        // element sets the service namespace as the default, and its children inherit it.
        var envelope = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><{method} xmlns=\"{Ns}\">{body}</{method}></soap:Body></soap:Envelope>";
        var request = new HttpRequestMessage(HttpMethod.Post, Url + "/QuavaDex/QuavaDex.asmx") { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
        // SOAP 1.1 wants the action as a quoted string, here the namespace followed by the method
        // name.
        request.Headers.Add("SOAPAction", $"\"{Ns}{method}\"");
        var response = await Http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // A SOAP fault comes back with a non-OK status; the failure message then holds the status
        // code and the body.
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{method}: {(int)response.StatusCode} {text}");
        // Single fails the test unless exactly one Response element comes back.
        return XDocument.Parse(text).Descendants(Ns + method + "Response").Single();
    }

    /// <summary>A child of a SOAP response (Result, message, ...), as text.</summary>
    public static string Value(this XElement response, string name) => (string)response.Element(Ns + name);

    /// <summary>The elements of a SOAP answer with that local name, at any depth.</summary>
    public static IEnumerable<XElement> Rows(XElement response, string name) => response.Descendants().Where(e => e.Name.LocalName == name);

    /// <summary>The text of a row's child element with that local name.</summary>
    public static string Field(XElement row, string name) => row.Elements().First(e => e.Name.LocalName == name).Value;

    /// <summary>The item of a JSON list whose key has that id.</summary>
    public static JsonElement Find(JsonElement list, string key, int id) => list.EnumerateArray().Single(e => e.GetProperty(key).GetInt32() == id);

    /// <summary>Sends a request with an optional JSON body; returns the response, failing on a server error.</summary>
    public static async Task<HttpResponseMessage> Send(HttpMethod method, string path, object json = null)
    {
        var request = new HttpRequestMessage(method, Url + path);
        request.Headers.Accept.ParseAdd("application/json");
        if (json != null)
            request.Content = new StringContent(JsonSerializer.Serialize(json), Encoding.UTF8, "application/json");
        var response = await Http.SendAsync(request);
        // Client errors (4xx) are returned to the caller, which may expect them.
        Assert.True((int)response.StatusCode < 500, $"{method} {path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return response;
    }

    /// <summary>GETs a path and parses its JSON answer.</summary>
    public static async Task<JsonElement> GetJson(string path)
    {
        var response = await Send(HttpMethod.Get, path);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>Runs SQL on the program's database (@p0, @p1, ... take the args).</summary>
    public static int Exec(string sql, params object[] args)
    {
        using var command = Command(sql, args);
        return command.ExecuteNonQuery();
    }

    /// <summary>The first column of the first row of a query.</summary>
    public static object Scalar(string sql, params object[] args)
    {
        using var command = Command(sql, args);
        return command.ExecuteScalar();
    }

    static MySqlCommand Command(string sql, object[] args)
    {
        var connection = new MySqlConnection(Database);
        connection.Open();
        var command = new MySqlCommand(sql, connection);
        // The connection belongs to the command: disposing the command closes it, so each Exec or
        // Scalar opens and closes its own connection.
        command.Disposed += (s, e) => connection.Dispose();
        for (int i = 0; i < args.Length; i++)
            command.Parameters.AddWithValue("@p" + i, args[i]);
        return command;
    }
}
