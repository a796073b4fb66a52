using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using ComBridge.ServiceReference;
using ComBridge.Stubs;
using Xunit;

namespace ComBridge.Tests
{
    /// <summary>
    /// Each test opens the stand-in on a free port and drives a bridge that is connected and logged
    /// in, as a COM client would.
    /// </summary>
    public class AppServerBridgeTests : IDisposable
    {
        readonly int port;
        ServiceHost host;
        readonly AppServerBridge bridge;

        public AppServerBridgeTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServerStub.Open("127.0.0.1", port);
            bridge = LoggedIn("ana");
        }

        public void Dispose()
        {
            bridge.Dispose();
            host.Close();
        }

        AppServerBridge LoggedIn(string user, int? through = null)
        {
            var client = new AppServerBridge();
            client.Set_Appserver("127.0.0.1", (through ?? port).ToString());
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "secret" }, out dataOut, out error));
            Assert.Equal(new object[] { user }, (object[])dataOut);
            return client;
        }

        /// <summary>
        /// Log is static and is filled from the service's threads, so it is read under the same
        /// lock. Lines pile up across tests, so each test checks values that only it uses.
        /// </summary>
        static bool Logged(string line)
        {
            lock (AppServerStub.Log)
            {
                return AppServerStub.Log.Contains(line);
            }
        }

        object Apply(string provider, string packet)
        {
            int errorCount;
            object ownerData = "";
            object result = bridge.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(packet), -1, out errorCount, ref ownerData);
            Assert.Equal(0, errorCount);
            return result;
        }

        [Fact]
        public void RefusedLoginReturnsTheServersErrorText()
        {
            var client = new AppServerBridge();
            client.Set_Appserver("127.0.0.1", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("user and password are required", error);
            client.Dispose();
        }

        /// <summary>
        /// No Set_Appserver was called, so the bridge has no address to call.
        /// </summary>
        [Fact]
        public void CallsBeforeSetAppserverRaiseComException()
        {
            var client = new AppServerBridge();
            object dataOut;
            string error;
            Assert.Throws<COMException>(() => client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        }

        [Fact]
        public void ApplyUpdatesKeepsThePacketAndReturnsDBNull()
        {
            Assert.Equal(DBNull.Value, Apply("apply", "delta"));
            object ownerData = "";
            Assert.Equal(5, bridge.AS_GetParams("apply", ref ownerData));
        }

        [Theory]
        [InlineData(null, null, ":")]
        [InlineData("where id = ?", 5, "where id = ?:5")]
        [InlineData("in (?, ?)", new object[] { "a", "b" }, "in (?, ?):a,b")]
        public void GetRecordsNormalisesItsArguments(string commandText, object sqlParams, string sent)
        {
            Apply("records", "rows");
            // A null case becomes DBNull, as a COM client passes a missing value.
            object Params = sqlParams ?? DBNull.Value;
            object ownerData = "";
            int recsOut;
            object packet = bridge.AS_GetRecords("records", -1, out recsOut, 0, commandText, ref Params, ref ownerData);
            Assert.Equal("rows", Encoding.UTF8.GetString((byte[])packet));
            Assert.Equal(1, recsOut);
            Assert.Equal(sent, ownerData);
            Assert.Equal("", Params);
        }

        [Fact]
        public void ServerFaultsReachTheCallerAsComException()
        {
            object Params = "";
            object ownerData = "";
            int recsOut;
            // The server's fault text arrives as the COMException message.
            var unknown = Assert.Throws<COMException>(() => bridge.AS_GetRecords("nothing", -1, out recsOut, 0, "", ref Params, ref ownerData));
            Assert.Equal("unknown provider nothing", unknown.Message);
            var empty = Assert.Throws<COMException>(() => bridge.AS_Execute("records", "", ref Params, ref ownerData));
            Assert.Equal("empty command", empty.Message);
            bridge.AS_Execute("records", "refresh", ref Params, ref ownerData);
            Assert.True(Logged("AS_Execute records refresh"));
        }

        [Fact]
        public void ProviderNamesListTheKeptProviders()
        {
            Apply("names", "x");
            // Packets is static and shared by every test, so other providers are listed too. That
            // is why the check is Contains and not an exact match.
            Assert.Contains("names", ((string)bridge.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void DataRequestSendsDBNullAsOneEmptyItem()
        {
            Assert.Equal("", bridge.AS_DataRequest("data", DBNull.Value));
            Assert.Equal("a,b", bridge.AS_DataRequest("data", new object[] { "a", "b" }));
        }

        [Fact]
        public void RowRequestReturnsTheServersAnswer()
        {
            object ownerData = "";
            Assert.Equal("row", bridge.AS_RowRequest("rows", "row", 3, ref ownerData));
            // RequestType comes back through ownerData, so 3 here.
            Assert.Equal(3, ownerData);
        }

        [Fact]
        public void GenericReturnsCodeAndOutput()
        {
            object dataOut;
            Assert.Equal(2, bridge.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, (object[])dataOut);
        }

        [Fact]
        public void ServerDateIsTheServersClock()
        {
            // Both sides read the same machine's clock; the minute either way absorbs call time.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasIsDelivered()
        {
            bridge.ActualizarSalidas("PROG42");
            Assert.True(Logged("ActualizarSalidas PROG42"));
        }

        [Fact]
        public void ProgramPathsUseTheAssignedCompany()
        {
            bridge.AsignaEmpresa(new object[] { "ACME" });
            object paths;
            bridge.BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "p", "A", "ana", out paths);
            Assert.Equal(new object[] { "ACME/NOM?p", "ACME/CON?p" }, (object[])paths);
        }

        [Fact]
        public void GenerarRmtReturnsTheServersCode()
        {
            Assert.Equal(3, bridge.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSqlReturnsCodeOutputAndError()
        {
            object dataOut;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("empty statement", error);
        }

        [Fact]
        public void RetryingCallsReconnectAndLogInAgainAfterTheServerDropsTheSession()
        {
            // Packets outlives the host, so "kept" is still there after the restart.
            Apply("kept", "rows");
            var other = LoggedIn("reconnecting");
            // Closing the host drops every session. The new host's sessions start with no user.
            host.Close();
            host = AppServerStub.Open("127.0.0.1", port);

            object Params = "";
            object ownerData = "";
            int recsOut;
            object packet = other.AS_GetRecords("kept", -1, out recsOut, 0, "", ref Params, ref ownerData);
            Assert.Equal("rows", Encoding.UTF8.GetString((byte[])packet));
            lock (AppServerStub.Log)
            {
                // There are two logins: the first, and the one the retrying call made after the
                // drop.
                Assert.Equal(2, AppServerStub.Log.FindAll(line => line == "ProgramLogin reconnecting").Count);
            }
            object dataOut;
            // The first bridge lost its session too, yet Generic raises COMException instead of
            // reconnecting.
            Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out dataOut));
            other.Dispose();
        }

        /// <summary>
        /// Relays connections to the stand-in. Once armed, it closes the connection when the next
        /// reply arrives, so the server has done the work and the client never sees the answer.
        /// </summary>
        class ReplyLosingRelay
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly int Port;
            /// <summary>
            /// Set on the test thread and read on a pump thread. It is reset on use, so only one
            /// reply is lost.
            /// </summary>
            public volatile bool LoseNextReply;

            public ReplyLosingRelay(int serverPort)
            {
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Each accepted connection gets its own connection to the server. Stop
                            // makes AcceptTcpClient throw SocketException, which ends this loop.
                            TcpClient client = listener.AcceptTcpClient();
                            var server = new TcpClient("127.0.0.1", serverPort);
                            Pump(client, server, false);
                            Pump(server, client, true);
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public void Stop()
            {
                listener.Stop();
            }

            /// <summary>
            /// One thread per direction. Only the server-to-client pump, with replies true, can
            /// drop data.
            /// </summary>
            void Pump(TcpClient from, TcpClient to, bool replies)
            {
                new Thread(() =>
                {
                    var buffer = new byte[65536];
                    try
                    {
                        int read;
                        while ((read = from.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (replies && LoseNextReply)
                            {
                                LoseNextReply = false;
                                // Breaking closes both sockets, so the client sees the connection
                                // fail rather than a late answer.
                                break;
                            }
                            to.GetStream().Write(buffer, 0, read);
                        }
                    }
                    catch (Exception)
                    {
                        // The other direction closed both connections.
                    }
                    from.Close();
                    to.Close();
                }) { IsBackground = true }.Start();
            }
        }

        [Fact]
        public void StatementsAndUpdatesWhoseReplyIsLostAreNotSentAgain()
        {
            // The stand-in listens on the port but takes the messages that are addressed to the relay.
            var relay = new ReplyLosingRelay(port);
            host.Close();
            host = new ServiceHost(typeof(AppServerStub));
            host.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + relay.Port + "/AppServer", new Uri("net.tcp://127.0.0.1:" + port + "/AppServer"));
            host.Open();
            var client = LoggedIn("lost", relay.Port);

            object dataOut;
            string error;
            relay.LoseNextReply = true;
            // The statement ran once on the server, but the client only sees COMException.
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "insert once" }, out dataOut, out error));
            int errorCount;
            object ownerData = "";
            relay.LoseNextReply = true;
            Assert.Throws<COMException>(() => client.AS_ApplyUpdates("once", new byte[1], -1, out errorCount, ref ownerData));
            lock (AppServerStub.Log)
            {
                Assert.Single(AppServerStub.Log.FindAll(line => line == "EjecutarSQL insert once"));
                Assert.Single(AppServerStub.Log.FindAll(line => line == "AS_ApplyUpdates once"));
                // Three logins: the first, then one after each of the two dropped connections.
                // Neither lost call was sent again.
                Assert.Equal(3, AppServerStub.Log.FindAll(line => line == "ProgramLogin lost").Count);
            }
            client.Dispose();
            relay.Stop();
        }

        [Fact]
        public void CallsAfterDisposeRaiseComException()
        {
            var client = LoggedIn("disposing");
            client.Dispose();
            object dataOut;
            // After Dispose the bridge raises COMException instead of calling out.
            Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out dataOut));
        }
    }
}
