/*
 * Exposes a remote WCF service to COM callers by forwarding each call through the channel held in
 * com, converting COM values such as DBNull and single values into the object[] shapes the service
 * contract expects. Set_Appserver must run first to build the channel, and ProgramLogin should
 * follow, because it records the login data that InicializaServer replays. After a communication
 * error or timeout, AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect, log in again and
 * repeat the call once; AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest do so
 * only for communication errors. Other caught exceptions are rethrown as COMException, except that
 * ProgramLogin reports communication errors and timeouts through its return value.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

using KNmRedanBD.ServiceReference;														  
using KactusDiscovery;
using Midas;

namespace KNmRedanBD
{
    [ComVisible(true)]
    [ProgId("KNmRedanBD.KNmRedan"), ClassInterface(ClassInterfaceType.AutoDual), Guid("1C6D86AF-B09D-4C2B-87AC-E3B62F229683")]
    public class KNmRedan : IKNmRedan, IAppServer, IDisposable
    {
        /// <summary>
        /// The proxy that every forwarding method calls. It stays null until Set_Appserver runs,
        /// and it is cast to IClientChannel whenever it has to be closed or aborted.
        /// </summary>
        private IKNmRedanWCF com = default(IKNmRedanWCF);
        /// <summary>
        /// A fixed Spanish notice asking the user to sign in again after inactivity; several catch
        /// blocks report it in place of the exception's own text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The last input passed to ProgramLogin, kept so that InicializaServer can log in again
        /// with the same data.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login; InicializaServer uses it as the
        /// COMException message when that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint values saved by Set_Appserver so that a reconnect targets the same server and
        /// port.
        /// </summary>
        private string g_Servidor;
        private string g_Puerto;
        public KNmRedan()
        {
        }


        #region METODOS CREADOS

        /// <summary>
        /// Rebuilds the channel from the saved endpoint and replays the last login. A result of 1
        /// raises a COMException carrying the login's error text. ProgramLogin turns a
        /// communication error or timeout into 0, so such a failure here does not prevent the
        /// caller's retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        #endregion

        #region IAppServer implementation




        #region Dispose

        /// <summary>
        /// Closes the channel normally but aborts it when it is faulted, because Close on a faulted
        /// channel throws. Does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
        #endregion
        #region METODOS DE INTERFAZ

        /// <summary>
        /// A null result is returned as DBNull.Value, so the COM caller receives a Null variant.
        /// FaultException must be caught before CommunicationException because it derives from it;
        /// in the reverse order, a service-side fault would trigger a reconnect and a second
        /// application of the same delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object deltaDataOUT;
            try
            {
                deltaDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (deltaDataOUT == null)
                    return DBNull.Value;
                else
                    return deltaDataOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects first, since the failed call may have left the channel faulted, then
                // repeats the update once. An exception thrown by this repeat leaves the method
                // unwrapped, because exceptions raised inside a catch block are not handled by its
                // sibling catch clauses.
                InicializaServer();
                deltaDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (deltaDataOUT == null)
                    return DBNull.Value;
                else
                    return deltaDataOUT;
            }
            catch (System.TimeoutException)
            {
                // A timeout gets the same single reconnect and repeat as a communication error.
                InicializaServer();
                deltaDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (deltaDataOUT == null)
                    return DBNull.Value;
                else
                    return deltaDataOUT;
            }
            catch (Exception ex)
            {
                // The full type name is joined directly to the message with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        /// <summary>
        /// Normalizes COM inputs into the shapes the contract needs: a null CommandText becomes "",
        /// a DBNull Params becomes "", and any value that is not an array is wrapped in a
        /// one-element array. For example, Params = 7 is sent as {7}, DBNull is sent as {""}, and
        /// an object[] passes through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] ParamsLocal;
            if (Params is object[])
                ParamsLocal = (object[])Params;
            else
            {
                ParamsLocal = new object[1];
                ParamsLocal[0] = Params;
            }
            object Respuesta;
            try
            {
                Respuesta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsLocal, ref OwnerData);
                // The caller always gets "" back through the ref Params, so whatever the service
                // wrote into ParamsLocal is not returned.
                Params = "";
                return Respuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The repeat after reconnecting reuses the already normalized ParamsLocal and
                // CommandText.
                InicializaServer();
                Respuesta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsLocal, ref OwnerData);
                Params = "";
                return Respuesta;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Respuesta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsLocal, ref OwnerData);
                Params = "";
                return Respuesta;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }



        /// <summary>
        /// A DBNull Data is sent as {""}. Any other value is cast to object[] before the try block,
        /// so a Data that is not an array throws InvalidCastException straight to the caller,
        /// without COMException wrapping.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataLocal;
            if (Data is DBNull)
            {
                DataLocal = new object[1];
                DataLocal[0] = "";
            }
            else
                DataLocal = (object[])Data;


            try
            {
                return com.AS_DataRequest(ProviderName, DataLocal);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication errors are retried here; a timeout is reported with the
                // inactivity notice instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataLocal);
            }
            catch (System.TimeoutException ex)
            {
                // The type name and the notice are joined with no separator, unlike the later
                // methods, which insert two spaces.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Uses the same error policy as AS_DataRequest: one reconnect and repeat on a
        /// communication error, and the inactivity notice on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }

        /// <summary>
        /// OwnerData is passed by ref, so changes the service makes to it come back to the caller.
        /// Errors follow the AS_DataRequest policy.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Row is forwarded as received, with no conversion; errors follow the AS_DataRequest
        /// policy.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Has no reconnect path: a communication error is rethrown as a COMException carrying only
        /// the WCF message, and a timeout reports the inactivity notice.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region PROGRAM LOGIN
        /// <summary>
        /// Stores the input in g_data_in before the call, so InicializaServer can replay it even if
        /// this login fails. A communication error or timeout is returned as 0, with the exception
        /// text in p_txtError and 0 in p_data_out. An input that is not an array fails its cast
        /// inside the try and surfaces as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] p_data_in_Local = (object[])p_data_in;
                object[] pDataOUT_Local;

                int ret;
                // The service's result is returned unchanged; InicializaServer treats 1 as a
                // failed login.
                ret = com.ProgramLogin(p_data_in_Local, out pDataOUT_Local, out p_txtError);
                p_data_out = pDataOUT_Local;
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        #endregion
        #region GENERIC
        /// <summary>
        /// A DBNull input is sent as {""}. Otherwise the cast runs outside the try, so a non-array
        /// input raises InvalidCastException unwrapped. There is no retry: communication errors and
        /// timeouts both report the inactivity notice.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN_Local;
            if (pDataIN is DBNull)
            {
                pDataIN_Local = new object[1];
                pDataIN_Local[0] = "";
            }
            else
                pDataIN_Local = (object[])pDataIN;
            try
            {
                object[] pDataOUT_Local;
                int ret;
                ret = com.Generic(pDataIN_Local, out pDataOUT_Local);
                pDataOUT = pDataOUT_Local;
                return ret;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region BuscarFechaServidor

        /// <summary>
        /// Like ActualizarSalidas, BuscarPathProgramaArreglo, GenerarRMT and AsignaEmpresa, this
        /// method never reconnects. Apart from service faults, its catch blocks put two spaces
        /// between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        #endregion

        #region ACTUALIZARSALIDAS

        /// <summary>
        /// The program code is passed through without any check here.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        #endregion

        #region BuscarPathProgramaArreglo

        /// <summary>
        /// The cast to object[] runs inside the try, so a non-array pArrPrograma surfaces as a
        /// COMException whose text starts with the InvalidCastException type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pArrProgram_Local = (object[])pArrPrograma;
                object[] pDataOUT_Local;

                com.BuscarPathProgramaArreglo(pArrProgram_Local, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_Local);

                // The object[] from the service is handed back to COM as a plain object.
                pDataOUT = pDataOUT_Local;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        #endregion

        #region GenerarRMT

        /// <summary>
        /// Returns the service's integer result unchanged; the input must be an object array, or
        /// the cast failure is reported as a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDataIN_Local = (object[])pDataIN;

                return com.GenerarRMT(pDataIN_Local);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        #endregion

        #region AsignaEmpresa

        /// <summary>
        /// Has the same input rule and error handling as GenerarRMT, but returns nothing.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataIN_Local = (object[])pDataIN;

                com.AsignaEmpresa(pDataIN_Local);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        #endregion

        #region EjecutarSQL

        /// <summary>
        /// Reconnects and repeats once after either a communication error or a timeout, recasting
        /// pDataIN for the repeat. If the repeat fails, its exception leaves the method unwrapped,
        /// and out values are set only when a call completes.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pDataIN_Local;
            int retorno;
            object[] pDataOUT_Local;

            try
            {
                pDataIN_Local = (object[])pDataIN;

                retorno = com.EjecutarSQL(pDataIN_Local, out pDataOUT_Local, out pStError);
                pDataOUT = pDataOUT_Local;

                return retorno;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The reconnect must come before the repeat, because the failed call may have left
                // the channel faulted.
                InicializaServer();
                pDataIN_Local = (object[])pDataIN;

                retorno = com.EjecutarSQL(pDataIN_Local, out pDataOUT_Local, out pStError);
                pDataOUT = pDataOUT_Local;

                return retorno;

            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                pDataIN_Local = (object[])pDataIN;

                retorno = com.EjecutarSQL(pDataIN_Local, out pDataOUT_Local, out pStError);
                pDataOUT = pDataOUT_Local;

                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        #endregion
        #endregion

        #region ChannelFactory

        /// <summary>
        /// Saves the endpoint settings for InicializaServer, then replaces the current proxy with
        /// the wrapper's Channel. The previous channel is aborted once the new one is built, since
        /// after a lost connection it may have faulted and Close would throw.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;
            ServiceWrapper<IKNmRedanWCF> com_fac;
            com_fac = new ServiceWrapper<IKNmRedanWCF>(pStServidor, pStPuerto);
            // On the first call com is still null, so there is nothing to abort.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = com_fac.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
