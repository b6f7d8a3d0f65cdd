/*
 * Exposes a session-based WCF service to COM clients. Each public method turns the COM variants it
 * receives into object arrays, forwards the call over the single channel held in com, and copies
 * the results back into the out parameters. Set_Appserver has to run first to build that channel.
 * ProgramLogin's input is remembered so that InicializaServer can rebuild the channel and log in
 * again after a communication failure or timeout. Depending on the method, that reconnect is
 * followed by one retry of the call, by raising the error, or does not happen at all. Failures
 * caught in the try blocks are rethrown as COMException, except in ProgramLogin, which returns 0
 * and puts the message in p_txtError.
 */
using System;
using KactusDiscovery;
using System.Runtime.InteropServices;
using KNmCaPreBD.ServiceReference;
using System.ServiceModel;

namespace KNmCaPreBD
{
    /// <summary>
    /// The fixed GUID, the ProgId and AutoDual let COM clients create the class by ProgId and call
    /// every public member, including the Midas.IAppServer ones, through a dual interface.
    /// </summary>
    [GuidAttribute("76D07012-3642-427A-88EC-3C8CFACE7CA7")]
    [ProgIdAttribute("KNmCaPreBD.KNmCaPre")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmCaPre : IKNmCaPre, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced by every Set_Appserver call, including the one inside InicializaServer; the old
        /// channel is aborted at that point.
        /// </summary>
        private IKNmCaPreWCF com;

        /// <summary>
        /// Holds the input of the most recent ProgramLogin call so InicializaServer can send the
        /// same login again on a fresh channel.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the output of the login that InicializaServer replays; no other code in the
        /// class reads it.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Filled by the replayed login, and used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Kept together with g_service so that InicializaServer can call Set_Appserver again with
        /// the same endpoint.
        /// </summary>
        string g_address;
        string g_service;
        /// <summary>
        /// Appended to the exception type name when a call fails with a communication error or
        /// timeout. FaultException messages from the server are passed on unchanged instead.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Metodos para IAppserver

        /// <summary>
        /// On a communication error or timeout this reconnects and logs in again, then raises the
        /// error without sending the delta a second time, since the server may already have applied
        /// it. A null result becomes DBNull so the COM caller gets a variant rather than a missing
        /// value.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;

            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                    return DBNull.Value;
                return resultado;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one. Otherwise server faults would trigger a reconnect instead
                // of surfacing the server's own message.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Normalises the COM arguments before forwarding. A null CommandText becomes empty, and
        /// Params is always sent as an array: DBNull becomes {""}, a single value 5 becomes {5},
        /// and an array is passed through as it is.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            if ((Params is System.DBNull))
            {
                Params = "";
            }

            object[] aParams;
            if (Params is object[])
            {
                aParams = (object[])Params;
            }
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }

            object resultado;
            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                // Params is reset to an empty string instead of receiving aParams back, so
                // anything the service returns through the parameter array is dropped.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // After reconnecting and logging in again, the request is sent once more. This
                // retry sits outside the try, so a second failure leaves the method as the raw
                // exception, not as a COMException.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException ex)
            {
                // Timeouts get the same reconnect and single retry as communication errors here.
                // In AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest a timeout
                // is only reported.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Data is cast to object[] before the try, so a value that is neither DBNull nor an array
        /// throws InvalidCastException unwrapped. DBNull is sent as {""}.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            object[] aData;
            if (!(Data is System.DBNull)) aData = (object[])Data;
            else
            {
                aData = new object[1];
                aData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A communication error reconnects and retries once, outside any try. A timeout,
                // below, is reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }
        /// <summary>
        /// Follows the same rule as AS_DataRequest: one reconnect and retry on a communication
        /// error, none on a timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public Object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ methods, neither a communication error nor a timeout reconnects
        /// here. A communication error is reported with only the exception's own text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion Metodos para IAppserver
        /// <summary>
        /// Returns the server's login code, and InicializaServer treats 1 as a failed login. On a
        /// communication error or timeout it does not throw: it returns 0, sets p_data_out to the
        /// integer 0 and sets p_txtError to the exception text.
        /// </summary>
        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            object[] p_data_out_o;
            try
            {
                // Stored before the cast so InicializaServer can replay this login later. It is
                // overwritten even when the cast below fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, and the last catch turns it
                // into a COMException.
                object[] aData_in = (object[])p_data_in;
                int retorno;
                retorno = com.ProgramLogin(aData_in, out p_data_out_o, out p_txtError);
                p_data_out = p_data_out_o;

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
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

        /// <summary>
        /// DBNull is sent as {""}. Any other value is cast to object[] outside the try, so a
        /// non-array throws InvalidCastException unwrapped. No failure in this method triggers a
        /// reconnect.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] PDataINA;
            if ((pDataIN is System.DBNull))
            {
                PDataINA = new object[1];
                PDataINA[0] = "";
            }
            else
            {
                PDataINA = (object[])pDataIN;
            }

            try
            {
                object[] PDataOUTA;
                int retorno;
                retorno = com.Generic(PDataINA, out PDataOUTA);
                pDataOUT = PDataOUTA;

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Like the next four methods, this one reports failures with two spaces between the
        /// exception type name and the text, and it never reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast is inside the try, so a non-array pArrPrograma surfaces as a
                // COMException naming InvalidCastException.
                object[] aArrPrograma = (object[])pArrPrograma;
                object[] pDataOUTo;
                com.BuscarPathProgramaArreglo(aArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTo);
                pDataOUT = pDataOUTo;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                return com.GenerarRMT(aDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                com.AsignaEmpresa(aDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// On a communication error or timeout this reconnects and logs in again, then raises the
        /// error without executing the statement again, since it may already have run on the server.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pDataINA;
            object[] pDataOUTA;
            Int32 retorno;
            try
            {
                pDataINA = (object[])pDataIN;
                retorno = com.EjecutarSQL(pDataINA, out pDataOUTA, out pStError);
                pDataOUT = pDataOUTA;

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // InicializaServer runs before the throw. If its replayed login returns 1, its own
                // COMException carrying the server's error text is raised instead of this one.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        #region Servidor
        /// <summary>
        /// Rebuilds the channel from the stored endpoint and replays the last ProgramLogin input.
        /// It is called only from catch blocks, so any exception it throws replaces the one being
        /// handled.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_address, g_service);
            // g_data_in is null if ProgramLogin was never called, and that null is sent as the
            // login input. A communication error during this login makes ProgramLogin return 0, so
            // nothing is thrown and the caller carries on with the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw (new COMException(g_Txterror));
            }
        }


        /// <summary>
        /// address and service are kept so InicializaServer can rebuild the channel after a failure.
        /// </summary>
        public void Set_Appserver(string address, string service)
        {
            g_address = address;
            g_service = service;
            // There is nothing to abort on the first call. Abort is used rather than Close because
            // Close on a faulted channel throws, and this path runs after failures.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Every later call uses this new channel, which opens a new session. InicializaServer
            // follows it with a login on that channel.
            com = new ServiceWrapper<IKNmCaPreWCF>(address, service).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close on it would throw. A channel in any other
        /// state is closed so its session ends in an orderly way.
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
