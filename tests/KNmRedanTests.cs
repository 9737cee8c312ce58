/*
 * Runs the KNmRedan client against ServicioKNmRedan over a real net.tcp connection on localhost.
 * Servidor is an xUnit class fixture, so one host on one free port serves every test in
 * KNmRedanTests, and each test opens at least one client through Conectar, which logs in as "ana".
 * Servidor.Reiniciar aborts and reopens the host so that open sessions break, which drives the
 * tests of lost connections. The service's login counter is static and shared by every session, so
 * tests compare it before and after a step rather than to a fixed number.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRedanServer;
using Xunit;

namespace KNmRedanBD.Tests
{
    /// <summary>
    /// Hosts the stand-in application server on a free localhost port for the tests of one class.
    /// </summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// AS_GetProviderNames joins these with ";", so LecturasMidas expects "Clientes;Pedidos"; a
        /// provider name outside this list makes every AS_ call fail with "Proveedor desconocido".
        /// </summary>
        private static readonly string[] Proveedores = { "Clientes", "Pedidos" };
        public readonly int Puerto;
        private ServiceHost host;

        public Servidor()
        {
            Puerto = PuertoLibre();
            // Abrir also stores the provider list in a static field, so every host in the process
            // serves the same list.
            host = ServicioKNmRedan.Abrir(Puerto, Proveedores);
        }

        /// <summary>
        /// Binding port 0 makes the system pick an unused port; the listener is stopped at once so
        /// the port is free for Abrir.
        /// </summary>
        public static int PuertoLibre()
        {
            TcpListener oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();
            return puerto;
        }

        /// <summary>
        /// Closes the service and opens it again on the same port, so open sessions are lost.
        /// </summary>
        public void Reiniciar()
        {
            // Abort drops open connections at once, and the new host starts with no sessions, so a
            // client's old channel fails on its next call.
            host.Abort();
            host = ServicioKNmRedan.Abrir(Puerto, Proveedores);
        }

        public void Dispose()
        {
            host.Abort();
        }
    }

    public class KNmRedanTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;

        public KNmRedanTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// ServicioKNmRedan accepts any non-empty user and password, so this login returns 0 and
        /// the session's user is "ana", which EjecutarSQL_DevuelveElCodigoLosDatosYElError relies
        /// on.
        /// </summary>
        private KNmRedan Conectar()
        {
            KNmRedan redan = new KNmRedan();
            redan.Set_Appserver("localhost", servidor.Puerto.ToString());
            object datos;
            string error;
            Assert.Equal(0, redan.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            return redan;
        }

        [Fact]
        public void ProgramLogin_DevuelveElCodigoLosDatosYElError()
        {
            KNmRedan redan = Conectar();
            object datos;
            string error;
            // A second login on the same session replaces the user; an empty password then gives
            // code 1 and the error text.
            Assert.Equal(0, redan.ProgramLogin(new object[] { "luis", "clave" }, out datos, out error));
            Assert.Equal("luis", ((object[])datos)[0]);
            Assert.Equal(1, redan.ProgramLogin(new object[] { "luis", "" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void ProgramLogin_ConexionPerdida_DevuelveCeroConElTextoDeLaExcepcion()
        {
            KNmRedan redan = Conectar();
            servidor.Reiniciar();
            object datos;
            string error;
            // Expects the client, when login meets a dropped connection, to return 0 with datos
            // set to 0 and the failure in error instead of throwing.
            Assert.Equal(0, redan.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void LecturasMidas()
        {
            KNmRedan redan = Conectar();
            Assert.Equal("Clientes;Pedidos", redan.AS_GetProviderNames());
            object parametros = new object[] { "a", 2 }, propietario = "p";
            int registros;
            // The service echoes the provider and command and formats Params with no spaces, so
            // {"a", 2} gives "[a,2]"; RecsOut is set to Count, here 5.
            Assert.Equal("Clientes: SELECT [a,2]", redan.AS_GetRecords("Clientes", 5, out registros, 0, "SELECT", ref parametros, ref propietario));
            Assert.Equal(5, registros);
            Assert.Equal("Pedidos: p", redan.AS_GetParams("Pedidos", ref propietario));
            Assert.Equal("fila", redan.AS_RowRequest("Clientes", "fila", 1, ref propietario));
            Assert.Equal("[x,3]", redan.AS_DataRequest("Clientes", new object[] { "x", 3 }));
        }

        [Fact]
        public void EscriturasMidas()
        {
            KNmRedan redan = Conectar();
            object propietario = "p", parametros = "";
            int errores;
            // The service returns null for a non-empty Delta; the test expects the client to turn
            // that null into DBNull.Value. A null Delta gives "Delta vacío" and ErrorCount 1.
            Assert.Same(DBNull.Value, redan.AS_ApplyUpdates("Clientes", new byte[] { 1 }, 0, out errores, ref propietario));
            Assert.Equal(0, errores);
            Assert.Equal("Delta vacío", redan.AS_ApplyUpdates("Clientes", null, 0, out errores, ref propietario));
            Assert.Equal(1, errores);
            // The service writes "Pedidos: BORRAR" into Params; the test checks that the ref value
            // reaches the caller.
            redan.AS_Execute("Pedidos", "BORRAR", ref parametros, ref propietario);
            Assert.Equal("Pedidos: BORRAR", parametros);
        }

        [Fact]
        public void Generic_DevuelveLosDatosDelServicio()
        {
            object datos;
            // Generic echoes the input array and returns its length, 2.
            Assert.Equal(2, Conectar().Generic(new object[] { "a", 1 }, out datos));
            Assert.Equal(new object[] { "a", 1 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServicio()
        {
            DateTime fecha = Conectar().BuscarFechaServidor();
            // A one-minute window on each side leaves room for the round trip.
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServicio()
        {
            KNmRedan redan = Conectar();
            redan.ActualizarSalidas("NOM001");
            // The service throws a FaultException for an empty code; the test expects a
            // COMException whose message is the fault's text.
            Assert.Equal("Código de programa vacío", Assert.Throws<COMException>(() => redan.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            object rutas;
            Conectar().BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "x", "ADM", "ana", out rutas);
            // Each program gives "program/params/user type/user", for example "NOM/x/ADM/ana".
            Assert.Equal(new object[] { "NOM/x/ADM/ana", "CON/x/ADM/ana" }, rutas);
        }

        [Fact]
        public void GenerarRMT_DevuelveElCodigoDelServicio()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_QuedaEnLaSesion()
        {
            KNmRedan redan = Conectar();
            // The service is per session, so the company set here is still there on the next call;
            // EjecutarSQL returns {sql, user, company}, so index 2 holds "07".
            redan.AsignaEmpresa(new object[] { "07" });
            object datos;
            string error;
            redan.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
            Assert.Equal("07", ((object[])datos)[2]);
        }

        [Fact]
        public void EjecutarSQL_DevuelveElCodigoLosDatosYElError()
        {
            KNmRedan redan = Conectar();
            object datos;
            string error;
            Assert.Equal(0, redan.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // A fresh session has company "".
            Assert.Equal(new object[] { "SELECT 1", "ana", "" }, datos);
            Assert.Equal(1, redan.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void AS_GetRecords_NormalizaCommandTextYParams()
        {
            KNmRedan redan = Conectar();
            object parametros = DBNull.Value, propietario = "p";
            int registros;
            // Expects the client to send a null CommandText as "" (hence the double space) and
            // DBNull Params as an empty array, and to leave "" in the ref Params afterwards.
            Assert.Equal("Clientes:  []", redan.AS_GetRecords("Clientes", 1, out registros, 0, null, ref parametros, ref propietario));
            Assert.Equal("", parametros);
            parametros = 7;
            // A single value is expected to arrive wrapped in a one-item array, giving "[7]".
            Assert.Equal("Clientes: x [7]", redan.AS_GetRecords("Clientes", 1, out registros, 0, "x", ref parametros, ref propietario));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void DBNull_SeEnviaComoUnTextoVacio()
        {
            KNmRedan redan = Conectar();
            object datos;
            // DBNull as Generic's input is expected to arrive as {""}, length 1, while as
            // AS_DataRequest's data it arrives as an empty array.
            Assert.Equal(1, redan.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            Assert.Equal("[]", redan.AS_DataRequest("Clientes", DBNull.Value));
        }

        [Fact]
        public void Errores_SeDevuelvenComoCOMException()
        {
            int registros;
            object parametros = "", propietario = "";
            COMException falla = Assert.Throws<COMException>(() => Conectar().AS_GetRecords("Otro", 1, out registros, 0, "", ref parametros, ref propietario));
            Assert.Equal("Proveedor desconocido: Otro", falla.Message);
            object datos;
            // Without Set_Appserver there is no channel; the message is expected to start with
            // NullReferenceException's full name.
            COMException sinCanal = Assert.Throws<COMException>(() => new KNmRedan().Generic(new object[] { "a" }, out datos));
            Assert.StartsWith(typeof(NullReferenceException).FullName, sinCanal.Message);
        }

        [Fact]
        public void ConexionPerdida_ReconectaYRepiteElLogin()
        {
            KNmRedan redan = Conectar();
            // Reads the private field "com" by reflection to keep the first channel, so the test
            // can check that reconnecting closed it; renaming that field breaks this test.
            ICommunicationObject anterior = (ICommunicationObject)typeof(KNmRedan).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(redan);
            int logins = ServicioKNmRedan.LoginsAceptados;
            servidor.Reiniciar();
            object datos;
            string error;
            // After the restart, EjecutarSQL is expected to succeed as "ana", so the client must
            // have reconnected and logged in again, which adds one accepted login.
            Assert.Equal(0, redan.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(CommunicationState.Closed, anterior.State);
            Assert.Equal("ana", ((object[])datos)[1]);
            Assert.Equal(logins + 1, ServicioKNmRedan.LoginsAceptados);

            servidor.Reiniciar();
            object parametros = "a", propietario = "p";
            int registros;
            // A second restart and reconnect, this time through AS_GetRecords, brings the count to
            // two more logins than the snapshot.
            Assert.Equal("Clientes: x [a]", redan.AS_GetRecords("Clientes", 1, out registros, 0, "x", ref parametros, ref propietario));
            Assert.Equal(logins + 2, ServicioKNmRedan.LoginsAceptados);

            servidor.Reiniciar();
            // After a third restart, Generic is expected to fail with a message asking the user to
            // log in again, not to reconnect as the two calls above did.
            COMException sinReintento = Assert.Throws<COMException>(() => redan.Generic(new object[] { "a" }, out datos));
            Assert.EndsWith("por favor ingrese nuevamente", sinReintento.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal_OLoAbortaSiFallo()
        {
            KNmRedan redan = Conectar();
            redan.Dispose();
            // After Dispose the client is expected to fail every call with a COMException.
            Assert.Throws<COMException>(() => redan.GenerarRMT(new object[] { "a" }));

            KNmRedan caido = Conectar();
            servidor.Reiniciar();
            object datos;
            Assert.Throws<COMException>(() => caido.Generic(new object[] { "a" }, out datos));
            // The channel already failed when the server restarted; Dispose must still return
            // without throwing.
            caido.Dispose();
        }
    }
}
