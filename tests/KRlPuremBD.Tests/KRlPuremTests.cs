/*
 * Tests KRlPurem end to end over net.tcp against the AppServer class hosted in-process on a
 * loopback port picked fresh for each test instance. xUnit builds a new instance per test, so each
 * test gets its own host and client, and Dispose tears both down. Most tests log in through
 * LoggedIn and then compare what comes back through the IKRlPurem or Midas.IAppServer view with
 * what the server's handlers compute from the inputs. RestartServer drops the client's session to
 * drive the reconnect and inactivity cases, and both server faults and client failures are
 * expected as COMException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KRlPuremBD;
using Xunit;

namespace KRlPuremBD.Tests
{
    /// <summary>
    /// Runs KRlPurem over a real net.tcp channel against the stand-in application server, hosted
    /// here on a port that is free on each run.
    /// </summary>
    public class KRlPuremTests : IDisposable
    {
        /// <summary>
        /// The text a COMException message is expected to end with when a call that does not retry
        /// meets a dropped session.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly int port;
        /// <summary>
        /// Not readonly, because RestartServer replaces it.
        /// </summary>
        ServiceHost server;
        readonly KRlPurem client = new KRlPurem();

        public KRlPuremTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped right away so that
            // the host can bind that same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = AppServer.AppServer.Open(port);
        }

        public void Dispose()
        {
            client.Dispose();
            // Abort ends the host at once, without waiting for open sessions to close.
            server.Abort();
        }

        /// <summary>
        /// Expects a byte[] packet; any other result throws InvalidCastException and fails the
        /// test.
        /// </summary>
        static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        /// <summary>
        /// Returns the field client itself, so a test's later calls on client use the same
        /// logged-in session. The server echoes the session user, which is why "ana" or "luis"
        /// shows up in results.
        /// </summary>
        KRlPurem LoggedIn(string user = "ana")
        {
            client.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "secreto" }, out dataOut, out error));
            return client;
        }

        /// <summary>Stops the server, so the client's session drops, and opens it again on the same port.</summary>
        void RestartServer()
        {
            // The new host starts with no logged-in user, so every call but ProgramLogin faults
            // until the client logs in again.
            server.Abort();
            server = AppServer.AppServer.Open(port);
        }

        [Fact]
        public void CallBeforeSetAppserverIsACOMException()
        {
            // Uses a fresh client on which Set_Appserver was never called.
            Assert.Throws<COMException>(() => new KRlPurem().BuscarFechaServidor());
        }

        [Fact]
        public void ConnectsAndLogsIn()
        {
            client.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;

            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "Welcome ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void FailedLoginComesBackAsTheServersResultAndText()
        {
            client.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;

            // The empty password makes the server answer 1 with its text, and the client passes
            // both through.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Login failed for 'ana': empty user or password", error);
        }

        [Fact]
        public void ReadsThroughTheMidasInterface()
        {
            Midas.IAppServer midas = LoggedIn();
            object owner = null, parameters = new object[] { "EMP01", 7 };
            int recsOut;

            Assert.Equal("dspEmpresas,dspEmpleados", midas.AS_GetProviderNames());
            Assert.Equal("dspEmpresas,params", Text(midas.AS_GetParams("dspEmpresas", ref owner)));
            // Count 1 with two parameters gives RecsOut = min(1, 2) = 1. The packet joins the
            // provider, a null command shown as empty, the flattened parameters and the user:
            // "dspEmpresas,,EMP01,7,ana".
            Assert.Equal("dspEmpresas,,EMP01,7,ana", Text(midas.AS_GetRecords("dspEmpresas", 1, out recsOut, 0, null, ref parameters, ref owner)));
            Assert.Equal(1, recsOut);
            // The array that was sent comes back as an empty string.
            Assert.Equal("", parameters);
            Assert.Equal("dspEmpresas,next,3", Text(midas.AS_DataRequest("dspEmpresas", new object[] { "next", 3 })));
            // The packet ends in an empty part, because DBNull reaches the server as an empty
            // value.
            Assert.Equal("dspEmpresas,", Text(midas.AS_DataRequest("dspEmpresas", DBNull.Value)));
            Assert.Equal("dspEmpresas,EMP01,2", Text(midas.AS_RowRequest("dspEmpresas", "EMP01", 2, ref owner)));
        }

        [Fact]
        public void WritesThroughTheMidasInterface()
        {
            Midas.IAppServer midas = LoggedIn();
            object owner = null, parameters = "EMP01";
            int errors;

            // The server returns null, which the client hands back as DBNull.Value. The owner text
            // shows the Delta string arrived as "EMP01=Nueva".
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("dspEmpresas", "EMP01=Nueva", 0, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal("applied EMP01=Nueva", owner);
            midas.AS_Execute("dspEmpresas", "DELETE FROM EMPRESAS WHERE CODIGO = :CODIGO", ref parameters, ref owner);
            Assert.Equal("executed DELETE FROM EMPRESAS WHERE CODIGO = :CODIGO with EMP01", owner);
        }

        [Fact]
        public void GenericSendsItsArrayAndDBNullAsAnEmptyString()
        {
            object dataOut;

            Assert.Equal(2, LoggedIn().Generic(new object[] { "CONSULTA", 7 }, out dataOut));
            Assert.Equal(new object[] { "CONSULTA", 7 }, dataOut);
            // DBNull goes out as a one-element array holding "", so the server counts 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            // A value that is neither an array nor DBNull fails in the client with
            // InvalidCastException, not wrapped in a COMException.
            Assert.Throws<InvalidCastException>(() => client.Generic("CONSULTA", out dataOut));
        }

        [Fact]
        public void ReadsTheServerDate()
        {
            // Server and test share one clock, so a two-minute window is enough.
            Assert.InRange(LoggedIn().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramSupportCalls()
        {
            IKRlPurem com = LoggedIn();
            object dataOut;

            com.ActualizarSalidas("NOMINA");
            com.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTABLE" }, "/m", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "programs/A/NOMINA.exe /m", "programs/A/CONTABLE.exe /m" }, dataOut);
            Assert.Equal(2, com.GenerarRMT(new object[] { "EMP01", "2026-12" }));
            com.AsignaEmpresa(new object[] { "EMP01" });
        }

        [Fact]
        public void ExecutesSQL()
        {
            object dataOut;
            string error;

            Assert.Equal(0, LoggedIn().EjecutarSQL(new object[] { "SELECT 1", "EMP01" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "SELECT 1,EMP01" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            // The fixture's Dispose then disposes the client a second time, so that second call
            // must not throw.
            LoggedIn().Dispose();

            var e = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            // The message begins with the exception's type name followed by two spaces.
            Assert.StartsWith("System.ObjectDisposedException  ", e.Message);
        }

        [Fact]
        public void ServiceFaultBecomesACOMExceptionWithItsText()
        {
            object owner = null;

            // The fault's text becomes the exception message unchanged.
            var e = Assert.Throws<COMException>(() => LoggedIn().AS_GetParams("dspNoExiste", ref owner));
            Assert.Equal("Unknown provider: dspNoExiste", e.Message);
        }

        [Fact]
        public void AfterADroppedConnectionRetryingCallsLogInAgain()
        {
            // Logs in as a user other than the default, to show that the later re-login reuses the
            // last credentials.
            LoggedIn("luis");
            object owner = null, parameters = 5, dataOut;
            int recsOut;
            string error;

            RestartServer();
            // The result carries "luis", so the client logged in again and retried the call. The
            // single value 5 goes out as one parameter.
            Assert.Equal("dspEmpresas,q,5,luis", Text(client.AS_GetRecords("dspEmpresas", -1, out recsOut, 0, "q", ref parameters, ref owner)));
            // A second drop checks that EjecutarSQL retries too.
            RestartServer();
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "luis", "SELECT 1" }, dataOut);
        }

        [Fact]
        public void AfterADroppedConnectionOtherCallsReportIt()
        {
            LoggedIn();
            RestartServer();

            // BuscarFechaServidor does not retry; it reports the drop instead.
            var e = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.EndsWith("  " + Inactivity, e.Message);
        }

        [Fact]
        public void AfterADroppedConnectionLoginAnswersZeroWithTheText()
        {
            LoggedIn();
            object dataOut;
            string error;
            RestartServer();

            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            // dataOut comes back as the integer 0 rather than an array, together with a non-empty
            // error.
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void GetRecordsSendsDBNullParamsAsOneEmptyString()
        {
            Midas.IAppServer midas = LoggedIn();
            object owner = null, parameters = DBNull.Value;
            int recsOut;

            // DBNull goes out as one empty parameter, giving an empty part in the packet and, with
            // Count -1, RecsOut 1.
            Assert.Equal("dspEmpresas,q,,ana", Text(midas.AS_GetRecords("dspEmpresas", -1, out recsOut, 0, "q", ref parameters, ref owner)));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
        }
    }
}
