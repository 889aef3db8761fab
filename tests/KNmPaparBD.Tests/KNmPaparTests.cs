using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using AppServer;
using KNmPaparBD;
using Xunit;

namespace KNmPaparBD.Tests
{
    // Each test starts the stand-in server on a free port and calls KNmPapar as a COM client would.
    public class KNmPaparTests : IDisposable
    {
        private const string Inactividad = "El tiempo de inactividad ha sido superado";
        private StringWriter log = new StringWriter();
        private Servidor servidor;

        private KNmPapar Conectar(int idleSeconds, string clave = "clave")
        {
            // A second call in the same test reuses the server; port 0 lets the listener pick a
            // free port, read back from Puerto. Only ana with password clave is known.
            servidor = servidor ?? Servidor.Iniciar(0, idleSeconds, log, "ana:clave");
            KNmPapar papar = new KNmPapar();
            papar.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
            Object datos;
            string error;
            // The login result is ignored, so a wrong password leaves the session with no user, as
            // the fault test needs.
            papar.ProgramLogin(new Object[] { "ana", clave }, out datos, out error);
            return papar;
        }

        public void Dispose()
        {
            // Stopping the listener refuses new connections; sessions already accepted keep
            // running on their background threads.
            if (servidor != null) servidor.Dispose();
        }

        [Fact]
        public void ProgramLoginAcceptsKnownUsersRejectsOthersAndReportsNoServer()
        {
            KNmPapar papar = Conectar(60);
            Object datos;
            string error;
            Assert.Equal(0, papar.ProgramLogin(new Object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new Object[] { "ana" }, datos);
            Assert.Equal(1, papar.ProgramLogin(new Object[] { "ana", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);

            // A fresh KNmPapar on the stopped port can't connect, and the expected outcome is 0
            // with datos 0 and the failure only in the error text, not an exception.
            servidor.Dispose();
            KNmPapar sinServidor = new KNmPapar();
            sinServidor.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
            Assert.Equal(0, sinServidor.ProgramLogin(new Object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void AppServerCallsReadAndWriteProviderData()
        {
            KNmPapar papar = Conectar(60);
            Object filas, owner = null;
            string error;
            int cuenta;
            papar.EjecutarSQL(new Object[] { "create table t(a, b)" }, out filas, out error);
            // The server returns null when every row inserts; the client is expected to give that
            // back as DBNull.Value with a count of 0. SQLite integers come back as long, hence 1L.
            Assert.Equal(DBNull.Value, papar.AS_ApplyUpdates("t", new Object[] { new Object[] { 1L, "x" }, new Object[] { 2L, "y" } }, 0, out cuenta, ref owner));
            Assert.Equal(0, cuenta);
            // A non-array Params is expected back as an empty string. A null CommandText is
            // expected to read the whole table, as the empty one does later. Count -1 skips the
            // server's Take, so both rows return.
            Object parametros = 5;
            Object registros = papar.AS_GetRecords("t", -1, out cuenta, 0, null, ref parametros, ref owner);
            Assert.Equal(new Object[] { new Object[] { 1L, "x" }, new Object[] { 2L, "y" } }, registros);
            Assert.Equal(2, cuenta);
            Assert.Equal("", parametros);
            Assert.Contains("t", ((string)papar.AS_GetProviderNames()).Split(','));
            Assert.Equal(new Object[] { "a", "b" }, papar.AS_GetParams("t", ref owner));
            // The server matches Row against the first column, a, so {2L} finds only the second
            // row.
            Assert.Equal(new Object[] { new Object[] { 2L, "y" } }, papar.AS_RowRequest("t", new Object[] { 2L }, 0, ref owner));
            // The server echoes Data unchanged, so this shows DBNull arriving as an array with one
            // empty string.
            Assert.Equal(new Object[] { "" }, papar.AS_DataRequest("t", DBNull.Value));

            // The server binds Params in order as @p1, so this deletes the row where a is 1.
            parametros = new Object[] { 1L };
            papar.AS_Execute("t", "delete from t where a = @p1", ref parametros, ref owner);
            Assert.Equal(new Object[] { new Object[] { 2L, "y" } }, papar.AS_GetRecords("t", -1, out cuenta, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void GenericSendsDBNullAsEmptyStringAndEchoesArrays()
        {
            KNmPapar papar = Conectar(60);
            Object salida;
            // DBNull goes over as {""}, so the server's count of inputs is 1.
            Assert.Equal(1, papar.Generic(DBNull.Value, out salida));
            Assert.Equal(new Object[] { "" }, salida);
            Assert.Equal(2, papar.Generic(new Object[] { "a", 7 }, out salida));
            Assert.Equal(new Object[] { "a", 7 }, salida);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersTime()
        {
            Assert.InRange(Conectar(60).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramCallsReachTheServerWithTheirArguments()
        {
            KNmPapar papar = Conectar(60);
            papar.AsignaEmpresa(new Object[] { "E01" });
            papar.ActualizarSalidas("P01");
            Assert.Equal(3, papar.GenerarRMT(new Object[] { 1, 2, 3 }));
            Object rutas;
            papar.BuscarPathProgramaArreglo(new Object[] { "P01", "P02" }, "-x", "A", "ana", out rutas);
            Assert.Equal(new Object[] { "P01 -x", "P02 -x" }, rutas);
            // The server logs each call before running it, so the AsignaEmpresa line shows no
            // company yet and the next call shows ana@E01.
            Assert.Contains("ana AsignaEmpresa({E01})", log.ToString());
            Assert.Contains("ana@E01 ActualizarSalidas(P01)", log.ToString());
        }

        [Fact]
        public void EjecutarSQLReturnsRowsOrTheDatabaseError()
        {
            KNmPapar papar = Conectar(60);
            Object filas;
            string error;
            // SQLite's integer 1 arrives as long 1L; a missing table gives 1 and SQLite's own
            // message in error.
            Assert.Equal(0, papar.EjecutarSQL(new Object[] { "select 1, 'x'" }, out filas, out error));
            Assert.Equal(new Object[] { new Object[] { 1L, "x" } }, filas);
            Assert.Equal(1, papar.EjecutarSQL(new Object[] { "select * from nada" }, out filas, out error));
            Assert.Contains("no such table", error);
        }

        [Fact]
        public void DroppedSessionsReconnectWithTheSavedLoginOrReportInactivity()
        {
            // With a 1-second idle limit, each 2-second sleep lets the server close the socket, so
            // the next call finds its session gone.
            KNmPapar papar = Conectar(1);
            Object filas, owner = null, parametros = "";
            string error;
            int cuenta;
            papar.EjecutarSQL(new Object[] { "create table t(a)" }, out filas, out error);
            Thread.Sleep(2000);
            // This still succeeds after the drop, which the test name puts down to logging in
            // again with the saved login. The table survives because all sessions share the
            // server's single in-memory connection.
            Assert.Equal(0, papar.EjecutarSQL(new Object[] { "insert into t values (1)" }, out filas, out error));
            Thread.Sleep(2000);
            Assert.Equal(new Object[] { new Object[] { 1L } }, papar.AS_GetRecords("t", -1, out cuenta, 0, "", ref parametros, ref owner));
            Thread.Sleep(2000);
            Object salida;
            // After the third idle spell the call is expected to throw with the inactivity text
            // instead of succeeding.
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => papar.Generic(new Object[] { 1 }, out salida)).Message);
        }

        [Fact]
        public void ServerFaultsAndRejectedReplaysBecomeCOMExceptions()
        {
            KNmPapar papar = Conectar(1, "mala");
            Object filas;
            string error;
            // The bad login left no user, so the server answers with its Sesión no iniciada fault,
            // surfacing as a COMException.
            Assert.Contains("Sesión no iniciada", Assert.Throws<COMException>(() => papar.BuscarFechaServidor()).Message);
            Thread.Sleep(2000);
            // After the idle drop, replaying the saved bad login is expected to throw with exactly
            // the login error as message.
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => papar.EjecutarSQL(new Object[] { "select 1" }, out filas, out error)).Message);
            // A KNmPapar never pointed at a server, given 5 as Data, is expected to throw with a
            // message beginning with the exception's type name.
            COMException ex = Assert.Throws<COMException>(() => new KNmPapar().AS_DataRequest("p", 5));
            Assert.StartsWith("System.InvalidCastException", ex.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmPapar papar = Conectar(60);
            papar.Dispose();
            // After Dispose a call is expected to throw rather than reopen the channel.
            Assert.Throws<COMException>(() => papar.BuscarFechaServidor());
        }
    }
}
