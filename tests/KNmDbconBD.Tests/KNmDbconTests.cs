using AppServer;
using KNmDbconBD;
using Midas;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmDbconBD.ServiceReference;
using Xunit;

namespace KNmDbconBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server on a free loopback port and drives a real
    /// KNmDbcon through IKNmDbcon and IAppServer, as a COM client does.
    /// </summary>
    public class KNmDbconTests : IDisposable
    {
        const string User = "ana", Password = "secreto";
        readonly int port;
        AppServerHost host;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own KNmDbcon, server
        /// and session.
        /// </summary>
        readonly KNmDbcon knm = new KNmDbcon();
        IKNmDbcon Db { get { return knm; } }
        IAppServer App { get { return knm; } }

        public KNmDbconTests()
        {
            // Binding to port 0 makes the OS choose a free port. The listener is stopped right
            // away so the server can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServerHost.Start(port, User, Password);
        }

        public void Dispose()
        {
            // The client is closed before the host. Abort ends the host at once, without waiting
            // for open sessions.
            knm.Dispose();
            host.Abort();
        }

        int Login(string password, out object data, out string error)
        {
            return Db.ProgramLogin(new object[] { User, password }, out data, out error);
        }

        /// <summary>
        /// This is the usual setup for a test: point the client at the server, then log in. A
        /// failed login fails the test here.
        /// </summary>
        void Connect()
        {
            object data;
            string error;
            Db.Set_Appserver("localhost", port.ToString());
            Assert.Equal(0, Login(Password, out data, out error));
        }

        string ServerConsole(Action call)
        {
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { call(); }
            finally { Console.SetOut(previous); }
            return output.ToString();
        }

        [Fact]
        public void Set_Appserver_ConnectsEveryOtherCall()
        {
            object data;
            Assert.Throws<COMException>(() => Db.Generic(new object[] { "a" }, out data));
            Connect();
            Assert.Equal(1, Db.Generic(new object[] { "a" }, out data));
        }

        [Fact]
        public void ProgramLogin_AnswersTheServersResultAndText()
        {
            object data;
            string error;
            Db.Set_Appserver("localhost", port.ToString());
            Assert.Equal(1, Login("mala", out data, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(0, Login(Password, out data, out error));
            Assert.Equal(new object[] { User }, (object[])data);

            // With the server gone, the login is expected to return 0 and report the failure only
            // through a non-empty error text.
            host.Abort();
            Assert.Equal(0, Login(Password, out data, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            Connect();
            // Client and server run on the same machine and share one clock, so a window of one
            // minute either way is enough.
            Assert.InRange(Db.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_SendsDataAndDBNullAsEmptyText()
        {
            Connect();
            object data;
            Assert.Equal(2, Db.Generic(new object[] { "a", 1 }, out data));
            Assert.Equal(new object[] { "a", 1 }, (object[])data);
            Assert.Equal(1, Db.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, (object[])data);
        }

        [Fact]
        public void VoidCalls_ReachTheServer()
        {
            Connect();
            string output = ServerConsole(() =>
            {
                Db.ActualizarSalidas("PRG01");
                Db.AsignaEmpresa(new object[] { "EMP01" });
            });
            Assert.Contains("ActualizarSalidas: PRG01", output);
            Assert.Contains("AsignaEmpresa: EMP01", output);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AnswersForThePrograms()
        {
            Connect();
            object paths;
            Db.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "", "A", "U1", out paths);
            Assert.Equal(new object[] { "PRG01", "PRG02" }, (object[])paths);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersResult()
        {
            Connect();
            Assert.Equal(3, Db.GenerarRMT(new object[] { "RMT", 1, 2 }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultDataAndError()
        {
            Connect();
            object data;
            string error;
            Assert.Equal(1, Db.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])data);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProviderReads_AnswerAndNormaliseTheirInput()
        {
            Connect();
            object owner = "dueño", parms = DBNull.Value;
            int recs;
            // DBNull goes out as { "" }, so RecsOut is 1. The one-element array comes back to
            // parms as its single item "". A null CommandText returns as "".
            Assert.Equal("", App.AS_GetRecords("Clientes", -1, out recs, 0, null, ref parms, ref owner));
            Assert.Equal(1, recs);
            Assert.Equal("", parms);
            // A scalar is wrapped into a one-element array (recs 1). An array of 2 is sent as it
            // is (recs 2).
            parms = 5;
            Assert.Equal("SELECT", App.AS_GetRecords("Clientes", -1, out recs, 0, "SELECT", ref parms, ref owner));
            Assert.Equal(1, recs);
            parms = new object[] { 1, 2 };
            App.AS_GetRecords("Clientes", -1, out recs, 0, "", ref parms, ref owner);
            Assert.Equal(2, recs);

            Assert.Equal("", App.AS_DataRequest("Facturas", DBNull.Value));
            Assert.Equal("a,b", App.AS_DataRequest("Facturas", new object[] { "a", "b" }));
            Assert.Equal("dueño", App.AS_GetParams("Clientes", ref owner));
            Assert.Equal("fila", App.AS_RowRequest("Clientes", "fila", 1, ref owner));
            // Names are listed in the order they were first used, each only once. GetParams and
            // RowRequest reuse Clientes, so only Facturas is added.
            Assert.Equal("Clientes,Facturas", App.AS_GetProviderNames());
        }

        [Fact]
        public void ProviderWrites_AnswerAndNullBecomesDBNull()
        {
            Connect();
            object owner = "dueño", parms = "x";
            int errors;
            Assert.Equal(DBNull.Value, App.AS_ApplyUpdates("Clientes", new byte[] { 1, 2 }, 0, out errors, ref owner));
            Assert.Equal(0, errors);
            App.AS_Execute("Pedidos", "UPDATE", ref parms, ref owner);
            Assert.Equal("x", parms);
            // Each test has a fresh session, so only the providers used in this test appear.
            Assert.Equal("Clientes,Pedidos", App.AS_GetProviderNames());
        }

        /// <summary>
        /// Applies EjecutarSQL and AS_ApplyUpdates, counts them, then drops the connection before
        /// answering, as a server that fails after it applied the request.
        /// </summary>
        public class DroppingSession : AppServerSession, IKNmDbconWCF
        {
            /// <summary>
            /// Static, because the server makes a new session object for each connection and the
            /// count has to survive across them.
            /// </summary>
            public static int Applied;

            /// <summary>
            /// Because the class names IKNmDbconWCF again, these new methods replace the base ones
            /// for calls arriving through the contract. The login accepts any input, but it leaves
            /// the base session logged out.
            /// </summary>
            public new int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
            {
                pDataOUT = pDataIN;
                pStError = "";
                return 0;
            }

            public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                ErrorCount = Drop();
                return null;
            }

            public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
            {
                pDataOUT = pDataIN;
                pStError = "";
                return Drop();
            }

            int Drop()
            {
                Applied++;
                // Aborting the channel before the reply is sent means the client sees a broken
                // connection after the work was counted.
                OperationContext.Current.Channel.Abort();
                return 0;
            }
        }

        [Fact]
        public void RetryingCalls_ReconnectAndReplayTheLogin()
        {
            // The restarted server has no session for this client. AS_GetRecords can only succeed
            // if KNmDbcon opens a new channel and logs in again.
            Connect();
            host.Abort();
            host = AppServerHost.Start(port, User, Password);
            object owner = "dueño", parms = "x";
            int recs;
            Assert.Equal("SELECT", App.AS_GetRecords("Clientes", -1, out recs, 0, "SELECT", ref parms, ref owner));
            object data;
            string error;

            host.Abort();
            // The new password makes the replayed login fail, and the test expects its error text
            // as the exception message.
            host = AppServerHost.Start(port, User, "otra");
            var ex = Assert.Throws<COMException>(() => Db.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal("Usuario o clave incorrectos", ex.Message);

            // A write that the server may have applied before the connection dropped is not resent.
            host.Abort();
            // A plain ServiceHost is enough here, because DroppingSession's login never reads the
            // AppServerHost credentials.
            var dropping = new ServiceHost(typeof(DroppingSession));
            dropping.AddServiceEndpoint(typeof(IKNmDbconWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKNmDbconWCF");
            dropping.Open();
            try
            {
                Connect();
                Assert.Throws<COMException>(() => Db.EjecutarSQL(new object[] { "UPDATE" }, out data, out error));
                // Applied rising by exactly one per call shows the write was not sent a second
                // time after the connection dropped.
                Assert.Equal(1, DroppingSession.Applied);
                Assert.Throws<COMException>(() => App.AS_ApplyUpdates("Clientes", new byte[] { 1 }, 0, out recs, ref owner));
                Assert.Equal(2, DroppingSession.Applied);
            }
            finally { dropping.Abort(); }
        }

        [Fact]
        public void ServiceFault_IsACOMExceptionWithItsText()
        {
            Db.Set_Appserver("localhost", port.ToString());
            var ex = Assert.Throws<COMException>(() => Db.BuscarFechaServidor());
            Assert.Equal("No ha iniciado sesión en el servidor de aplicaciones", ex.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Connect();
            knm.Dispose();
            // After Dispose the channel is expected to stay closed rather than be reopened by the
            // call.
            Assert.Throws<COMException>(() => Db.GenerarRMT(new object[] { "RMT" }));
        }
    }
}
