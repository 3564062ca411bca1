/*
 * Exposes a remote application server to COM clients by forwarding each service method over a WCF
 * channel to the IKNmAdaneWCF contract, and maps most exceptions from that call to COMException.
 * KNmAdane keeps two things in fields: the server and port from Set_Appserver, and the login input
 * from ProgramLogin. So the expected order is Set_Appserver, then ProgramLogin, then the other
 * calls. After a communication error, several methods call InicializaServer, which rebuilds the
 * channel from those fields, replays the stored login and retries the call once; the others report
 * the error without retrying. Dispose closes or aborts the current channel, and Set_Appserver also
 * uses it before replacing the channel.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmAdaneBD
{
    /// <summary>
    /// COM clients bind to this interface by its Guid and by the order of its slots, so renaming,
    /// reordering or changing signatures here breaks clients built against it. The AS_ methods are
    /// not on this interface and reach COM only through the class interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("BE373069-71AF-49AE-BD41-C25668F5351F")]
    public interface IKNmAdane
    {
        void Set_Appserver(String server, String port);
        /// <summary>
        /// Returns the service's login result. When the service can't be reached, it returns 0 with
        /// the exception text instead of throwing.
        /// </summary>
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        /// <summary>
        /// A DBNull input is sent as a one-element array holding an empty string.
        /// </summary>
        Int32 Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        Int32 GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }

    /// <summary>
    /// AutoDual exposes a dual class interface with all public members, which is how the AS_
    /// methods, absent from IKNmAdane, can be called from COM. ProgId is the name COM clients use
    /// to create the object.
    /// </summary>
    [ComVisible(true)]
    [Guid("74B656CF-9B80-465F-9940-C9C413774612")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmAdaneBD.KNmAdane")]
    public class KNmAdane : IKNmAdane, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Spanish notice that the idle time was exceeded and the user must log in again. It is
        /// appended after the exception type name when a timeout or communication failure is
        /// reported without reconnecting.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The current service channel. It is null until Set_Appserver runs and is replaced on each
        /// Set_Appserver call or reconnect.
        /// </summary>
        ServiceReference.IKNmAdaneWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, which InicializaServer replays on a new channel.
        /// </summary>
        Object g_data_in;
        Object g_data_out;
        String g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver, used to rebuild the channel on reconnect.
        /// </summary>
        String g_server;
        String g_port;

        public KNmAdane()
        {

        }

        /// <summary>
        /// Rebuilds the channel from g_server and g_port, then logs in again with g_data_in,
        /// overwriting g_data_out and g_Txterror. A login result of 1 counts as failure and raises
        /// COMException with the login's error text. So the callers retry their operation only
        /// after a replay that didn't fail.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            // ProgramLogin returns 0 on a communication or timeout failure too, leaving the channel
            // faulted; that stops the reconnect with its reason, as a server result of 1 does.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || (com as System.ServiceModel.ICommunicationObject).State == System.ServiceModel.CommunicationState.Faulted)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the address for later reconnects and replaces the channel. On the first call com
        /// is null, so Dispose does nothing and a channel is simply created.
        /// </summary>
        public void Set_Appserver(String server, String port)
        {
            g_server = server;
            g_port = port;
            // Closes the previous channel; where its connection is lost, Close throws and it is aborted.
            try
            {
                Dispose();
            }
            catch (System.Exception)
            {
                (com as System.ServiceModel.ICommunicationObject).Abort();
            }
            // Nothing here logs in on the new channel; InicializaServer follows this with
            // ProgramLogin.
            com = new ServiceWrapper<ServiceReference.IKNmAdaneWCF>(server, port).Channel;
        }

        /// <summary>
        /// Communication and timeout failures reconnect and retry once. Exceptions from that retry
        /// are thrown inside a catch block, so the later catch clauses don't see them and they
        /// reach the caller as they are.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            try
            {
                Object returnObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop passes to the client as a
                // null variant rather than an empty one.
                return returnObj == null ? System.DBNull.Value : returnObj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first. Otherwise a fault sent by the service would trigger a reconnect instead
                // of passing its message on.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // InicializaServer throws COMException if the replayed login fails, so the retry
                // below runs only on a channel where the login did not fail.
                InicializaServer();
                Object returnObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return returnObj == null ? System.DBNull.Value : returnObj;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Object returnObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return returnObj == null ? System.DBNull.Value : returnObj;
            }
            catch (System.Exception ex)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message with no separator, e.g. System.InvalidCastException and then the message
                // text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Puts the COM arguments into the form the contract takes: a non-null command text and an
        /// object array of parameters.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            // An array passes through unchanged and any other value is wrapped. For example,
            // DBNull becomes "" above and then a one-element array holding "", and a single number
            // 5 becomes an array holding 5.
            Object[] pDataInTemp = Params is Object[] && !(Params is System.DBNull) ? (Object[])Params : new Object[1] { Params };
            try
            {
                Object returnObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataInTemp, ref OwnerData);
                // Params is reset to an empty string, so the caller gets back no parameter values,
                // including any the service wrote into pDataInTemp.
                Params = "";
                return returnObj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                Object returnObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataInTemp, ref OwnerData);
                Params = "";
                return returnObj;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Object returnObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataInTemp, ref OwnerData);
                Params = "";
                return returnObj;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            // DBNull becomes a one-element array holding an empty string; anything else has to be
            // an object array already. This cast runs before the try, so an InvalidCastException
            // reaches the caller as it is.
            Object[] pDataInTemp = Data is System.DBNull ? new Object[1] { "" } : (Object[])Data;
            try
            {
                return com.AS_DataRequest(ProviderName, pDataInTemp);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication failures reconnect and retry here.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pDataInTemp);
            }
            catch (System.TimeoutException ex)
            {
                // Timeouts aren't retried: the client gets the exception type name followed by the
                // re-login notice.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one reconnect and retry on a communication failure, and
        /// the re-login notice on a timeout.
        /// </summary>
        public Object AS_GetProviderNames()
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Handles errors the same way as AS_GetProviderNames; OwnerData goes by ref to the service
        /// and back.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same reconnect-once pattern as AS_GetParams.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one never reconnects: a communication failure is
        /// reported with only its own message. Params and OwnerData pass by ref straight to the
        /// service, so values it returns reach the caller, unlike in AS_GetRecords.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                Int32 returnValue;
                // The input is saved before the call, so InicializaServer can replay this same
                // login after a reconnect even if this attempt fails.
                g_data_in = p_data_in;
                Object[] pDataOUT;
                // p_data_in has to be an object array. Any other type raises InvalidCastException,
                // which the last catch turns into a COMException carrying only its message.
                returnValue = com.ProgramLogin((Object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return returnValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures and timeouts don't throw here. The client gets 0 as the
                // result, a boxed 0 as output and the exception text as the error.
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: communication failures and timeouts both report the exception type
        /// name followed by the re-login notice.
        /// </summary>
        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            // As in AS_DataRequest, the DBNull conversion and the cast happen before the try.
            Object[] pDataInTemp = pDataIN is System.DBNull ? new Object[1] { "" } : (Object[])pDataIN;
            try
            {
                Int32 returnValue;
                Object[] pDataOUTTemp;
                returnValue = com.Generic(pDataInTemp, out pDataOUTTemp);
                pDataOUT = pDataOUTTemp;
                return returnValue;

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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Communication failures and timeouts are reported without reconnecting, as the exception
        /// type name, two spaces and the re-login notice. The methods below up to AsignaEmpresa
        /// follow the same pattern.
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] pDataOUTTemp;

                // The cast of pArrPrograma is inside the try, so a non-array is caught by the last
                // clause and reported with its type name.
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTTemp);
                pDataOUT = pDataOUTTemp;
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                // pDataIN has to be an object array; the integer from the service is returned
                // unchanged.
                return com.GenerarRMT((Object[])pDataIN);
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // Returns nothing; a failed cast or service error arrives as COMException.
                com.AsignaEmpresa((Object[])pDataIN);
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
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, communication failures and timeouts both reconnect and retry once.
        /// A failure in the retry, including a COMException from a failed reconnect, is thrown from
        /// the catch block and is not wrapped again.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                Object[] pDataOUTTemp;
                Int32 returnValue = com.EjecutarSQL((Object[])pDataIN, out pDataOUTTemp, out pStError);
                pDataOUT = pDataOUTTemp;
                return returnValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                Object[] pDataOUTTemp;
                Int32 returnValue = com.EjecutarSQL((Object[])pDataIN, out pDataOUTTemp, out pStError);
                pDataOUT = pDataOUTTemp;
                return returnValue;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Object[] pDataOUTTemp;
                Int32 returnValue = com.EjecutarSQL((Object[])pDataIN, out pDataOUTTemp, out pStError);
                pDataOUT = pDataOUTTemp;
                return returnValue;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted channel is aborted, because Close on a faulted WCF communication object
        /// throws. A healthy channel is closed gracefully, and that Close can still throw, which
        /// Set_Appserver catches. With no channel, nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if ((com as System.ServiceModel.Channels.IChannel).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    (com as System.ServiceModel.Channels.IChannel).Abort();
                }
                else
                {
                    (com as System.ServiceModel.ICommunicationObject).Close();
                }
            }
        }

        #endregion
    }
}
