/*
 * Tests the data layer's failure paths without a database server. Both TestConnectionAsync and
 * LoginAsync must fail, with a message, against a loopback listener that closes every connection.
 * ConnectionDetails.IsValid must require both Server and Database.
 */
using System.Net;
using System.Net.Sockets;
using UserManager.Model;
using Xunit;

namespace Security.Tests
{
    [Collection("Database")]
    public class DataLayerTests
    {
        // A loopback port that drops every connection (a closed port fails the same way, but only after the 15 s connect timeout)
        [Fact]
        public async Task UnreachableServerGivesFailedResultWithMessage()
        {
            // Port 0 lets the system pick a free port, which is read back after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Runs in the background until listener.Stop makes the pending accept fail.
            _ = Task.Run(async () => { while (true) (await listener.AcceptSocketAsync()).Close(); });
            // SqlClient reads "host,port" as a server address on a given port.
            var c = new ConnectionDetails { Server = "127.0.0.1," + port, Database = "LiveRegister", User = "lradmin", Password = "Passw0rd!" };

            foreach (var result in new[] { await LiveRegisterDb.Server.TestConnectionAsync(c), await LiveRegisterDb.Server.LoginAsync(c) })
            {
                Assert.False(result.Success);
                Assert.NotEmpty(result.Error);
            }
            listener.Stop();
        }

        [Fact]
        public void ConnectionNeedsServerAndDatabase()
        {
            Assert.False(new ConnectionDetails { Database = "LiveRegister" }.IsValid());
            Assert.False(new ConnectionDetails { Server = "127.0.0.1,1433" }.IsValid());
            Assert.True(new ConnectionDetails { Server = "127.0.0.1,1433", Database = "LiveRegister" }.IsValid());
        }
    }
}
