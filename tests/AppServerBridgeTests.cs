using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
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

        AppServerBridge LoggedIn(string user)
        {
            var client = new AppServerBridge();
            client.Set_Appserver("127.0.0.1", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "secret" }, out dataOut, out error));
            Assert.Equal(new object[] { user }, (object[])dataOut);
            return client;
        }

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
            Apply("kept", "rows");
            var other = LoggedIn("reconnecting");
            host.Close();
            host = AppServerStub.Open("127.0.0.1", port);

            object Params = "";
            object ownerData = "";
            int recsOut;
            object packet = other.AS_GetRecords("kept", -1, out recsOut, 0, "", ref Params, ref ownerData);
            Assert.Equal("rows", Encoding.UTF8.GetString((byte[])packet));
            lock (AppServerStub.Log)
            {
                Assert.Equal(2, AppServerStub.Log.FindAll(line => line == "ProgramLogin reconnecting").Count);
            }
            object dataOut;
            Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out dataOut));
            other.Dispose();
        }

        /// <summary>Does the work of EjecutarSQL and AS_ApplyUpdates, then drops the session before replying.</summary>
        public class ReplyLostStub : AppServerStub, IAppServerContract
        {
            public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
            {
                int code = base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
                OperationContext.Current.Channel.Abort();
                return code;
            }

            public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                object result = base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                OperationContext.Current.Channel.Abort();
                return result;
            }
        }

        [Fact]
        public void StatementsAndUpdatesWhoseReplyIsLostAreNotSentAgain()
        {
            host.Close();
            host = new ServiceHost(typeof(ReplyLostStub));
            host.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/AppServer");
            host.Open();
            var client = LoggedIn("lost");

            object dataOut;
            string error;
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "insert once" }, out dataOut, out error));
            int errorCount;
            object ownerData = "";
            Assert.Throws<COMException>(() => client.AS_ApplyUpdates("once", new byte[1], -1, out errorCount, ref ownerData));
            lock (AppServerStub.Log)
            {
                Assert.Single(AppServerStub.Log.FindAll(line => line == "EjecutarSQL insert once"));
                Assert.Single(AppServerStub.Log.FindAll(line => line == "AS_ApplyUpdates once"));
                Assert.Equal(3, AppServerStub.Log.FindAll(line => line == "ProgramLogin lost").Count);
            }
            client.Dispose();
        }

        [Fact]
        public void CallsAfterDisposeRaiseComException()
        {
            var client = LoggedIn("disposing");
            client.Dispose();
            object dataOut;
            Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out dataOut));
        }
    }
}
