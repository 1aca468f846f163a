/*
 * Drives AppServerClient the way a COM caller would, against the in-memory AppServerService hosted
 * on a free loopback port in the same process. Each test gets its own instance, so the constructor
 * opens a fresh host and client and Dispose closes both. The providers, however, live in the
 * service's static dictionary, so they carry over from test to test and across host restarts.
 * Failures the service raises as FaultException are expected to reach the caller as COMException
 * with the same message.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace AppBridge.Tests
{
    /// <summary>
    /// Usa AppServerClient como lo haría un cliente COM, contra el servidor sustituto abierto en este proceso.
    /// </summary>
    public class AppServerClientTests : IDisposable
    {
        private readonly int g_puerto;
        private ServiceHost g_host;
        private readonly AppServerClient g_cliente = new AppServerClient();
        /// <summary>
        /// Passed by ref as OwnerData on every provider call; the service neither reads nor sets
        /// it.
        /// </summary>
        private object g_owner;

        public AppServerClientTests()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the host can take that port.
            TcpListener mbbLibre = new TcpListener(IPAddress.Loopback, 0);
            mbbLibre.Start();
            g_puerto = ((IPEndPoint)mbbLibre.LocalEndpoint).Port;
            mbbLibre.Stop();
            g_host = AppServerService.Abrir(g_puerto);
            g_cliente.Set_Appserver("localhost", g_puerto.ToString());
        }

        public void Dispose()
        {
            g_cliente.Dispose();
            g_host.Close();
        }

        private int Entrar(string pStUsuario, out object pDataOUT, out string pStError)
        {
            // A non-empty user opens the session and returns 0; an empty one returns 1 with
            // "Usuario requerido".
            return g_cliente.ProgramLogin(new object[] { pStUsuario, "clave" }, out pDataOUT, out pStError);
        }

        private void Entrar()
        {
            object mbbSalida;
            string mbbError;
            Assert.Equal(0, Entrar("ana", out mbbSalida, out mbbError));
        }

        private void Guardar(string pStProveedor, params string[] pFilas)
        {
            int mbbErrores;
            // The assertion requires the client to hand back DBNull.Value where the service
            // returns null.
            foreach (string mbbFila in pFilas)
                Assert.Equal(DBNull.Value, g_cliente.AS_ApplyUpdates(pStProveedor, mbbFila, 0, out mbbErrores, ref g_owner));
        }

        private object Leer(string pStProveedor, int pCantidad, out int pLeidas, object pParams)
        {
            return g_cliente.AS_GetRecords(pStProveedor, pCantidad, out pLeidas, 0, null, ref pParams, ref g_owner);
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            object mbbSalida;
            string mbbError;
            Assert.Equal(0, Entrar("ana", out mbbSalida, out mbbError));
            Assert.Equal(new object[] { "ana" }, (object[])mbbSalida);
            Assert.Equal(1, Entrar("", out mbbSalida, out mbbError));
            Assert.Equal("Usuario requerido", mbbError);
        }

        [Fact]
        public void DatosDelProveedor_SeGuardanYSeLeen()
        {
            Entrar();
            Guardar("clientes", "c1", "c2");
            int mbbLeidas;
            Assert.Equal("c1", Leer("clientes", 1, out mbbLeidas, DBNull.Value));
            Assert.Equal(1, mbbLeidas);
            object mbbParams = null;
            // The service appends c3 as a row and writes the new row count, 3, back into Params.
            g_cliente.AS_Execute("clientes", "c3", ref mbbParams, ref g_owner);
            Assert.Equal(3, mbbParams);
            Assert.Equal("c1\nc2\nc3", Leer("clientes", -1, out mbbLeidas, DBNull.Value));
            Assert.Equal(3, mbbLeidas);
        }

        [Fact]
        public void NombresParamsYFilasDelProveedor()
        {
            Entrar();
            Guardar("productos", "p1 lapiz", "p2 papel");
            int mbbLeidas;
            Leer("productos", -1, out mbbLeidas, new object[] { "a", "b" });
            // Contains rather than Equal because other tests add their own providers to the same
            // static dictionary.
            Assert.Contains("productos", ((string)g_cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal("a,b", g_cliente.AS_GetParams("productos", ref g_owner));
            // The service returns the first row that begins with "p2" under ordinal comparison.
            Assert.Equal("p2 papel", g_cliente.AS_RowRequest("productos", "p2", 0, ref g_owner));
            // Of the two values only "p1 lapiz" matches a stored row, so the count is 1; with
            // DBNull.Value no row matches and the count is 0.
            Assert.Equal(1, g_cliente.AS_DataRequest("productos", new object[] { "p1 lapiz", "p3" }));
            Assert.Equal(0, g_cliente.AS_DataRequest("productos", DBNull.Value));
        }

        [Fact]
        public void GenericYFechaDelServidor()
        {
            Entrar();
            object mbbSalida;
            Assert.Equal(2, g_cliente.Generic(new object[] { "x", 5 }, out mbbSalida));
            Assert.Equal(new object[] { 5, "x" }, (object[])mbbSalida);
            // The service returns the input length and the reversed array, so the test expects
            // DBNull.Value to count as one element and come back as a single empty string.
            Assert.Equal(1, g_cliente.Generic(DBNull.Value, out mbbSalida));
            Assert.Equal(new object[] { "" }, (object[])mbbSalida);
            Assert.InRange(g_cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void LlamadasDePrograma()
        {
            Entrar();
            object mbbSalida;
            g_cliente.BuscarPathProgramaArreglo(new object[] { "nomina", "kardex" }, "/p", "A", "ana", out mbbSalida);
            Assert.Equal(new object[] { "nomina.exe /p", "kardex.exe /p" }, (object[])mbbSalida);
            g_cliente.ActualizarSalidas("nomina");
            Assert.Equal("Programa requerido", Assert.Throws<COMException>(() => g_cliente.ActualizarSalidas("")).Message);
            Assert.Equal(3, g_cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_UsaLaEmpresaAsignada()
        {
            Entrar();
            // The company is kept per session, so EjecutarSQL must run on the same session to echo
            // "E01" after the statement.
            g_cliente.AsignaEmpresa(new object[] { "E01" });
            object mbbSalida;
            string mbbError;
            Assert.Equal(0, g_cliente.EjecutarSQL(new object[] { "SELECT 1" }, out mbbSalida, out mbbError));
            Assert.Equal(new object[] { "SELECT 1", "E01" }, (object[])mbbSalida);
        }

        [Fact]
        public void Reconexion_AbreOtroCanalEIniciaSesionDeNuevo()
        {
            Entrar();
            Guardar("pedidos", "d1");
            // The restart drops the old session, so reading "d1" requires the client to open a new
            // channel and log in again; the row itself survives in the static dictionary.
            g_host.Close();
            g_host = AppServerService.Abrir(g_puerto);
            int mbbLeidas;
            Assert.Equal("d1", Leer("pedidos", -1, out mbbLeidas, DBNull.Value));

            // Si el nuevo inicio de sesión falla, su error llega al cliente.
            object mbbSalida;
            string mbbError;
            // The test expects the reconnect after the next restart to log in with these last,
            // empty credentials and surface their error through the read.
            Entrar("", out mbbSalida, out mbbError);
            g_host.Close();
            g_host = AppServerService.Abrir(g_puerto);
            Assert.Equal("Usuario requerido", Assert.Throws<COMException>(() => Leer("pedidos", -1, out mbbLeidas, DBNull.Value)).Message);

            // Si se agota el tiempo de espera, el servidor pudo haber terminado la llamada: no se repite.
            Entrar();
            ((IContextChannel)typeof(AppServerClient).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g_cliente)).OperationTimeout = TimeSpan.FromMilliseconds(500);
            // Holding the service's static lock keeps AS_ApplyUpdates blocked past the 500 ms
            // timeout set just above. EjecutarSQL takes no lock, yet it must fail too, so after a
            // timeout the client neither repeats the call nor reconnects by itself.
            lock (typeof(AppServerService).GetField("g_proveedores", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            {
                Assert.Throws<COMException>(() => Guardar("pedidos", "d2"));
                Assert.Throws<COMException>(() => g_cliente.EjecutarSQL(new object[] { "SELECT 1" }, out mbbSalida, out mbbError));
            }
            g_cliente.Set_Appserver("localhost", g_puerto.ToString());
            Entrar();
            // Once the lock was released the blocked call finished on the service, so "d2" is
            // stored exactly once.
            Assert.Equal("d1\nd2", Leer("pedidos", -1, out mbbLeidas, DBNull.Value));
        }

        [Fact]
        public void ErroresDelServidor_LleganComoCOMException()
        {
            // A new instance's session has not logged in, so VerificarSesion raises this before
            // Entrar.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => g_cliente.AS_GetProviderNames()).Message);
            Entrar();
            Assert.Equal("Proveedor desconocido: ninguno", Assert.Throws<COMException>(() => g_cliente.AS_GetParams("ninguno", ref g_owner)).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Entrar();
            g_cliente.Dispose();
            // After Dispose the call must fail rather than reconnect.
            Assert.Throws<COMException>(() => g_cliente.BuscarFechaServidor());
        }
    }
}
