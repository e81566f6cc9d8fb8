// Program.cs: the SQL Server stand-in. A small TDS listener on 127.0.0.1 that Mono's System.Data.SqlClient logs into
// (any login, no encryption) and that runs each request on MariaDB through MySqlConnector; it holds no project logic.
// Usage: dotnet SqlServer.dll <port> "<MySqlConnector connection string>"
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using MySqlConnector;
using SqlServer;

if (args.Length != 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: dotnet SqlServer.dll <port> \"<MySqlConnector connection string>\"");
    return 2;
}
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
// "@name" in a text command is either a parameter or one of MariaDB's user variables.
var connectionString = new MySqlConnectionStringBuilder(args[1]) { AllowUserVariables = true }.ConnectionString;

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SqlServer stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    client.NoDelay = true;
    _ = Task.Run(() => new Session(client, connectionString).RunAsync());
}
