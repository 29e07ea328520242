/*
 * Exposes a WCF service to COM clients by forwarding each call to the channel held in com and
 * turning every failure into a COMException. Set_Appserver must run first, because it builds the
 * channel and records the server and port. ProgramLogin records the login input, so
 * InicializaServer can later rebuild the channel from those stored values and replay the login.
 * Each method converts COM variants (DBNull, single values, object) into the object[] shapes the
 * contract needs. On a communication or timeout failure, some methods reconnect and retry once,
 * some reconnect and then throw, and others throw the inactivity message without reconnecting.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;
using System.Runtime.InteropServices;


namespace KBpPagveBD
{
    /// <summary>
    /// COM interface with a fixed GUID, so existing clients keep binding to it. Its members match
    /// the WCF contract, except that array parameters are typed object, because COM clients pass
    /// variants.
    /// </summary>
    [ComVisible(true)]
    [Guid("7801CDCA-99F2-4BA9-979B-3E4A2C77B48A")]
    public interface IKBpPagve
    {
        void Set_Appserver(string pStServidor, string pStPuerto);

        /// <summary>
        /// Returns the service's result code; InicializaServer treats 1 as a failed login and
        /// anything else as success.
        /// </summary>
        int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual builds a class interface from every public member, so the Midas.IAppServer and
    /// Dispose methods are also reachable from COM under this ProgId.
    /// </summary>
    [ProgId("KBpPagveBD.KBpPagve")]
    [Guid("B6DDD8B1-34E3-4837-BF58-657164FE51CC")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]

    public class KBpPagve : IKBpPagve, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Forwards a delta to the service. A null reply becomes DBNull.Value, so the COM caller
        /// receives a Null variant rather than an Empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var response = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (response == null)
                    return DBNull.Value;
                else
                    return response;

            }
            catch (FaultException e)
            {
                // A FaultException carries the service's own error text, so only its message is
                // passed on, with no type name in front.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The server may have applied the delta before the connection dropped, so it is not
                // sent again: the session is restored and the caller is told.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                // Reconnects before throwing, so the caller's next call runs on a fresh, logged-in
                // channel, even though this update is reported as failed.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        } 
        /// <summary>
        /// Normalises the variant arguments to the shapes the contract expects, then calls the
        /// service. On a communication or timeout failure it reconnects and repeats the same
        /// request once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null CommandText is sent as an empty string, and a DBNull Params is turned into ""
            // before it is wrapped below.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull)
                Params = "";

            // Params becomes an object[] that the contract can send. An array is passed through as
            // it is, and any other value is wrapped: DBNull gives [""], 5 gives [5].
            object[] param;
            if (Params is object[])
                param = (object[])Params;
            else
            {
                param = new object[1];
                param[0] = Params;
            }
            try
            {
                var response= com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // The caller's Params is always reset to "". The param array as returned through
                // ref by the service is not copied back to it.
                Params = "";
                return response;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // This retry runs outside the try, so a second failure reaches the caller as the
                // raw WCF exception instead of a COMException. RecsOut and OwnerData then come
                // from this second call.
                var response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return response;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                var response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return response;
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Data must be DBNull or an object[]. DBNull is sent as [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // This cast happens before the try, so a Data of any other type throws
            // InvalidCastException unwrapped.
            object[] Param;
            if (!(Data is DBNull))
            { Param = (object[])Data; }
            else
            {
                Param = new object[1];
                Param[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Param);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // After a communication failure it reconnects and retries once, unguarded. A
                // timeout, by contrast, is reported without reconnecting.
                return com.AS_DataRequest(ProviderName, Param);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same pattern as AS_DataRequest: one reconnect and retry on a communication failure, and
        /// an inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Row and OwnerData are passed through unconverted. Only a communication failure triggers
        /// reconnect and retry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Params and OwnerData are passed by ref straight through, so any change the service makes
        /// to them reaches the caller.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure is reported with its message only. No reconnect happens,
                // so the next call still uses the current channel.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Null until Set_Appserver runs. Every forwarding method dereferences it, and a call made
        /// before Set_Appserver ends up in the general catch as a COMException.
        /// </summary>
        ServiceReference.IAppServerWcfContract com;

        /// <summary>
        /// Last login input, saved by ProgramLogin and replayed by InicializaServer. The next two
        /// fields receive the replay's output and error text, overwriting earlier values.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused when reconnecting.
        /// </summary>
        string g_servidor;
        string g_puerto;
        /// <summary>
        /// Appended to the exception type name. The AS_ methods and Generic join them with no
        /// separator, while the later methods put two spaces between them.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Left empty. Creating the class through its ProgId needs a public parameterless
        /// constructor, and no channel exists until Set_Appserver is called.
        /// </summary>
        public KBpPagve()
        {


        }

        /// <summary>
        /// Rebuilds the channel from the stored server and port, then logs in again with the stored
        /// input. A login result of 1 is thrown with the service's error text. ProgramLogin returns
        /// 0 after its own communication or timeout failure, so that case does not throw here, and
        /// the caller's retry proceeds on the new channel.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// Stores the arguments so InicializaServer can rebuild the same endpoint later. Each call
        /// replaces the channel in com and aborts the previous channel.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // Abort is used rather than Close, because Abort does not throw even when the old
            // channel is already faulted.
            if (com != null)
                ((IClientChannel)com).Abort();

            // Later code casts com to IClientChannel, so the object returned by Channel must
            // implement it.
            com = new ServiceWrapper<ServiceReference.IAppServerWcfContract>(pStServidor, pStPuerto).Channel;
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead. Any
                // other state gets a normal Close.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }
                ((IClientChannel)com).Close();
            }
        }

        public int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast and the call, so a later reconnect replays it
                // even if this login fails.
                g_data_in = p_data_in;
                // Callers must pass an object[]. Any other type throws InvalidCastException, which
                // the general catch below wraps.
                var data_in = (object[])p_data_in;
                object[] data_out;
                int resp = com.ProgramLogin(data_in, out data_out, out p_txtError);

                p_data_out = data_out;

                return resp;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure is not thrown. It returns 0, with p_data_out set to a
                // boxed 0 and the message in p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }
        /// <summary>
        /// DBNull input is sent as [""], and anything else must be an object[].
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Data_int;
            // The conversion runs before the try, so a wrong input type escapes as an unwrapped
            // InvalidCastException.
            if (pDataIN is DBNull) { Data_int = new object[1]; Data_int[0] = ""; } else { Data_int = (object[])pDataIN; }
            try
            {
                object[] pDataOUT_int;
                int resp = com.Generic(Data_int, out pDataOUT_int);

                pDataOUT = pDataOUT_int;

                return resp;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect is attempted, so after a dropped connection every later call fails
                // the same way until Set_Appserver or a reconnecting method rebuilds the channel.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Returns the service's DateTime. All failures become COMExceptions, and none triggers a
        /// reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// pArrPrograma must be an object[]. pDataOUT is set only when the call succeeds, and every
        /// failure throws.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                var Data_int = (object[])pArrPrograma;
                object[] pDataOUT_int;
                com.BuscarPathProgramaArreglo(Data_int, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_int);
                pDataOUT = pDataOUT_int;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result. A wrong input type is caught by the general catch
        /// and wrapped.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                var Data_int = (object[])pDataIN;
                return com.GenerarRMT(Data_int);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Sends the object[] input and returns nothing. Failures are wrapped without a reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                var Data_int = (object[])pDataIN;
                com.AsignaEmpresa(Data_int);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// The only non-AS_ method that reconnects and retries. Both communication and timeout
        /// failures trigger InicializaServer followed by one more unguarded call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var Data_int = (object[])pDataIN;
                object[] pDataOUT_int;
                int resp = com.EjecutarSQL(Data_int,out pDataOUT_int, out pStError);
                pDataOUT = pDataOUT_int;
                return resp;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // The input is cast again because the array from the try block is out of scope
                // here. The retry's result, output and error text replace the failed call's.
                var Data_int = (object[])pDataIN;
                object[] pDataOUT_int;
                int resp = com.EjecutarSQL(Data_int,out pDataOUT_int, out pStError);
                pDataOUT = pDataOUT_int;

                return resp;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                var Data_int = (object[])pDataIN;
                object[] pDataOUT_int;
                int resp = com.EjecutarSQL(Data_int,out pDataOUT_int, out pStError);
                pDataOUT = pDataOUT_int;

                return resp;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

    }

}
