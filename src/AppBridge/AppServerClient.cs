/*
 * Exposes a remote application server to COM callers. The class implements a COM-visible interface
 * and the IAppServer interface, and forwards each call over a WCF channel held in com. Callers
 * first run Set_Appserver, which records server and port and builds the channel, and then
 * ProgramLogin, which records its input; InicializaServer later replays both to rebuild the
 * session. Several methods catch a CommunicationException, reconnect through InicializaServer and
 * repeat the call once. The rest turn failures into a COMException whose text is the exception
 * type plus either its message or the fixed inactivity text. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

using AppBridge.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace AppBridge
{
    /// <summary>
    /// COM clients bind to this interface by its fixed GUID. Parameters typed object arrive as
    /// variants, and the implementing methods cast them to object[] wherever the service contract
    /// expects arrays.
    /// </summary>
    [Guid("3AA3A88A-CB15-4ADD-AB57-825FE6E2DC5D"), ComVisible(true)]
    public interface IAppServerClient
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes a class interface usable both late-bound and early-bound, and the ProgId
    /// lets COM clients create the object by name.
    /// </summary>
    [Guid("24E10412-F8DA-4304-A035-9AE451027C57"), ProgId("KNmDMovtBD.KNmDMovt"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class AppServerClient : System.IDisposable, Midas.IAppServer, IAppServerClient
    {
        /// <summary>
        /// WCF channel proxy for the service contract. It stays null until Set_Appserver runs, so a
        /// call made earlier hits a NullReferenceException, which the general catch blocks rethrow
        /// as a COMException prefixed with that type name.
        /// </summary>
        private ServiceReference.IAppServerService com;
        public AppServerClient()
        {

        }

        /// <summary>
        /// Appended after the exception type name when a call times out or, in methods that do not
        /// reconnect, when it fails with a communication error.
        /// </summary>
        private readonly string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last login input, kept by ProgramLogin so that InicializaServer can log in again with
        /// the same data after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the outputs of a replayed login; g_Txterror becomes the COMException text when
        /// that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to build a
        /// fresh channel.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Rebuilds the channel and replays the stored login. Only a result of 1 throws. A replayed
        /// login that hits a communication or timeout error returns 0, so the caller still goes on
        /// to repeat its request on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            int mbbRes = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (mbbRes == 1)
                throw new COMException(g_Txterror);
        }


        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object mbbOut = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value so a COM caller receives a Null
                // variant rather than an empty one.
                if (mbbOut == null)
                    return DBNull.Value;
                else
                    return mbbOut;
            }

            catch (FaultException Ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first; a fault reported by the service keeps its own message and is never
                // retried.
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // The reconnect and the second call run inside the catch block, outside the try.
                // If either one fails, that exception reaches the caller unchanged, not as a
                // COMException.
                InicializaServer();
                object mbbOut = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (mbbOut == null)
                    return DBNull.Value;
                else
                    return mbbOut;
            }
            catch (TimeoutException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Prepares the arguments for the service, which takes a non-null command text and an
        /// object[] of parameters.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // DBNull is replaced before the array check, so it ends up as the one-element array
            // {""}.
            if (Params is DBNull) Params = "";

            object[] mbbObject;
            // An array is sent as it is, and any other single value is wrapped; for example,
            // Params = 5 is sent as {5}.
            if (Params is object[])
            {
                mbbObject = (object[])Params;
            }
            else
            {
                mbbObject = new object[1];
                mbbObject[0] = Params;
            }

            try
            {
                object mbbData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mbbObject, ref OwnerData);
                // Params is reset to "" after the call, so values the service writes back into
                // mbbObject are not returned to the caller.
                Params = "";
                return mbbData;
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {

                InicializaServer();
                object mbbData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mbbObject, ref OwnerData);
                Params = "";
                return mbbData;
            }
            catch (TimeoutException Ex)
            {

                // In this method a timeout is handled like a communication error: reconnect and
                // repeat the request once with the same prepared array.
                InicializaServer();
                object mbbData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mbbObject, ref OwnerData);
                Params = "";
                return mbbData;
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Ex.Message);
            }
        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] mbbObject;
            // Data must be DBNull, which is sent as {""}, or already an object[]. The cast runs
            // before the try, so any other type throws an InvalidCastException that reaches the
            // caller unconverted.
            if (!(Data is DBNull))
            {
                mbbObject = (object[])Data;
            }
            else
            {
                mbbObject = new object[1];
                mbbObject[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, mbbObject);
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {

                // Reconnects and resends the same prepared array once; a failure here is not
                // converted.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, mbbObject);
            }
            catch (TimeoutException Ex)
            {

                throw ObtenerComException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Passes the request through and reconnects once on a communication error; timeouts are
        /// not retried.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {

                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by reference in both directions, including on the repeated call after
        /// a reconnect.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {

                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {

                throw ObtenerComException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Row is passed as it is, with no DBNull or array handling; a communication error leads to
        /// one reconnect and repeat.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {

                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {

                throw ObtenerComException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a communication error is not retried here; it becomes a
        /// COMException that carries only the exception's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (TimeoutException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Each call replaces com with a new channel from ServiceWrapper and records server and
        /// port for later reconnects.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            com = new KactusDiscovery.ServiceWrapper<IAppServerService>(pStServidor, pStPuerto).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so a later reconnect replays exactly this input. A value
                // that is not an array fails the cast and is rethrown as a COMException with only
                // the cast error's message.
                g_data_in = p_data_in;
                object[] pin = (object[])p_data_in;
                object[] pdat;
                int resultado = com.ProgramLogin(pin, out pdat, out p_txtError);

                p_data_out = pdat;
                return resultado;
            }
            catch (FaultException Ex)
            {

                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Communication and timeout failures are reported instead of thrown: the result is
                // 0, p_data_out becomes the boxed integer 0 and p_txtError holds the message.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
            }
            catch (TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pin;
            // DBNull is sent as {""}. Any other value must be an object[]; that cast runs outside
            // the try, so a wrong type is not converted to a COMException.
            if (pDataIN is DBNull)
            {
                pin = new object[1];
                pin[0] = "";
            }
            else
            {
                pin = (object[])pDataIN;
            }

            try
            {
                object[] pdat;
                int resultado = com.Generic(pin, out pdat);
                pDataOUT = pdat;
                return resultado;
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Generic never reconnects. A communication error becomes a COMException with the
                // type name followed directly by the inactivity text.
                throw ObtenerComException(Ex.GetType().FullName + Message);
            }
            catch (TimeoutException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date with no reconnect. Error texts join type name and message with
        /// two spaces, e.g. "System.TimeoutException" plus two spaces plus the inactivity text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {

                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // A communication failure is not retried; it ends as a COMException with the
                // inactivity text.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {

                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast runs inside the try, so a value that is not an array becomes a
                // COMException naming InvalidCastException.
                object[] pin = (object[])pArrPrograma;
                object[] pdat;
                com.BuscarPathProgramaArreglo(pin, pStParams, pStTipUsua, pStCodUsua, out pdat);
                pDataOUT = pdat;
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {

                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same pattern: the input must be an object[], the service's integer result is
                // returned, and there is no reconnect.
                object[] pin = (object[])pDataIN;
                return com.GenerarRMT(pin);
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {

                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The input must be an object[]. Nothing is returned, and communication errors are
                // not retried.
                object[] pin = (object[])pDataIN;
                com.AsignaEmpresa(pin);
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {

                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pin;
            object[] pdat;
            int resultado;

            try
            {
                // The input is cast inside the try, so a wrong type becomes a COMException. This
                // is the only non-AS_ method that reconnects on a communication error.
                pin = (object[])pDataIN;
                resultado = com.EjecutarSQL(pin, out pdat, out pStError);
                pDataOUT = pdat;
                return resultado;
            }
            catch (FaultException Ex)
            {
                throw ObtenerComException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                InicializaServer();
                // The input is cast again because pin is not definitely assigned at this point for
                // the compiler; the request is repeated once on the new channel.
                pin = (object[])pDataIN;
                resultado = com.EjecutarSQL(pin, out pdat, out pStError);
                pDataOUT = pdat;
                return resultado;
            }
            catch (TimeoutException Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Ex)
            {
                throw ObtenerComException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        #region Métodos Protegidos

        /// <summary>
        /// Crea una COMException con el mensaje indicado.
        /// </summary>
        private COMException ObtenerComException(string Mensaje)
        {
            return new COMException(Mensaje);
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; otherwise
        /// Close ends the session gracefully. com is cast to IClientChannel, which WCF channel
        /// proxies implement.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion

    }
}
