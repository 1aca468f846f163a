// Sustituto del servidor de aplicaciones Kactus, programa anfitrión que no se puede tener aquí:
// implementa IAppServerService en memoria, con cada respuesta calculada a partir de lo que envía el cliente,
// para que AppBridge pueda ejecutarse y probarse.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AppBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private class Proveedor
        {
            public readonly List<string> Filas = new List<string>();
            public string Params;
        }

        // Los proveedores viven mientras vive el proceso, más allá de cada sesión.
        private static readonly Dictionary<string, Proveedor> g_proveedores = new Dictionary<string, Proveedor>();

        private bool g_sesionIniciada;
        private object g_empresa;

        public static ServiceHost Abrir(int pPuerto)
        {
            ServiceHost mbbHost = new ServiceHost(typeof(AppServerService));
            mbbHost.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + pPuerto + "/" + typeof(IAppServerService).Name);
            mbbHost.Open();
            return mbbHost;
        }

        public static void Main(string[] args)
        {
            using (ServiceHost mbbHost = Abrir(int.Parse(args[0])))
            {
                Console.WriteLine("Servidor de aplicaciones sustituto escuchando en " + mbbHost.Description.Endpoints[0].Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void VerificarSesion()
        {
            if (!g_sesionIniciada)
                throw new FaultException("Sesión no iniciada");
        }

        private Proveedor BuscarProveedor(string pStNombre)
        {
            VerificarSesion();
            Proveedor mbbProveedor;
            if (!g_proveedores.TryGetValue(pStNombre, out mbbProveedor))
                throw new FaultException("Proveedor desconocido: " + pStNombre);
            return mbbProveedor;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            VerificarSesion();
            lock (g_proveedores)
            {
                if (!g_proveedores.ContainsKey(ProviderName))
                    g_proveedores[ProviderName] = new Proveedor();
                g_proveedores[ProviderName].Filas.Add(Convert.ToString(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (g_proveedores)
            {
                Proveedor mbbProveedor = BuscarProveedor(ProviderName);
                List<string> mbbFilas = Count == -1 ? mbbProveedor.Filas : mbbProveedor.Filas.Take(Count).ToList();
                RecsOut = mbbFilas.Count;
                mbbProveedor.Params = string.Join(",", Params);
                return string.Join("\n", mbbFilas);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            lock (g_proveedores)
            {
                return BuscarProveedor(ProviderName).Filas.Count(pFila => Data.Contains(pFila));
            }
        }

        public object AS_GetProviderNames()
        {
            VerificarSesion();
            lock (g_proveedores)
            {
                return string.Join(",", g_proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (g_proveedores)
            {
                return BuscarProveedor(ProviderName).Params;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (g_proveedores)
            {
                return BuscarProveedor(ProviderName).Filas.FirstOrDefault(pFila => pFila.StartsWith(Convert.ToString(Row), StringComparison.Ordinal));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (g_proveedores)
            {
                List<string> mbbFilas = BuscarProveedor(ProviderName).Filas;
                mbbFilas.Add(CommandText);
                Params = mbbFilas.Count;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string mbbUsuario = Convert.ToString(pDataIN[0]);
            if (mbbUsuario == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario requerido";
                return 1;
            }
            g_sesionIniciada = true;
            pDataOUT = new object[] { mbbUsuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            VerificarSesion();
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            VerificarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            VerificarSesion();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Programa requerido");
            Console.WriteLine("Salida " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            VerificarSesion();
            pDataOUT = pArrPrograma.Select(pPrograma => (object)(pPrograma + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            VerificarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            VerificarSesion();
            g_empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            VerificarSesion();
            string mbbSentencia = Convert.ToString(pDataIN[0]);
            if (mbbSentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = new object[] { mbbSentencia, g_empresa };
            pStError = "";
            return 0;
        }
    }
}
