/*
 * Forwards every call from a COM client to a sessionful WCF channel for IKNmDbconWCF. It converts
 * loosely typed COM arguments into the object[] shapes the contract expects, and turns failures
 * into COMException. Set_Appserver must run first to create the channel, and ProgramLogin records
 * its input so InicializaServer can rebuild the channel from the stored host and port and log the
 * new session in again. After a CommunicationException, most AS_ methods rebuild and resend once,
 * AS_ApplyUpdates and EjecutarSQL resend only when the channel was already faulted, and the
 * remaining methods just report the error.
 */
using KactusDiscovery;
using KNmDbconBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmDbconBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A3CB0468-99DF-4DF2-A2BC-005AAAB4A030")]
    [ProgId("KNmDbconBD.KNmDbcon")]
    public class KNmDbcon : IKNmDbcon, IAppServer, IDisposable
    {

        /// <summary>
        /// Proxy for the current session, also used as an IClientChannel; null until Set_Appserver
        /// runs, and replaced each time InicializaServer rebuilds it.
        /// </summary>
        IKNmDbconWCF com;

        /// <summary>
        /// Input of the last ProgramLogin call, stored before the service is reached, so
        /// InicializaServer can replay it on a new session.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Filled by the replayed login; when that login returns 1, this text becomes the
        /// COMException message.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused to build the replacement channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Sent to COM clients instead of the real message for most timeouts and communication
        /// failures, always prefixed by the exception's full type name.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object get = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is turned into DBNull.Value so the COM caller receives a Null
                // variant rather than Empty.
                if (get == null)
                    return DBNull.Value;
                else
                    return get;
            }
            catch (FaultException Ex)
            {
                // Faults raised by the service pass on only their message, without the type name
                // the other branches add.
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // The retry happens exactly once. An exception thrown inside this catch block is
                // not handled by the sibling catches, so a second failure reaches the caller
                // unwrapped. Only a channel that was already faulted shows that the Delta never
                // left; after any other failure the server may have applied it, so it is not
                // resent and the error reaches the caller on the new channel.
                InicializaServer();
                if (!(Ex is CommunicationObjectFaultedException))
                    throw new COMException(Ex.GetType().FullName + Ex.Message);
                object get = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (get == null)
                    return DBNull.Value;
                else
                    return get;
            }
            catch (TimeoutException Ex)
            {
                // The session is rebuilt for later calls, but the timed-out update is not resent
                // and the caller still gets an error.
                InicializaServer();
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
            catch (Exception ex)
            {
                // The type name is joined to the message with no separator, e.g.
                // "System.InvalidCastException" directly followed by its text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params is sent as an empty string, so after the wrapping below it arrives
            // as the one-element array [""].
            if (Params is DBNull)
                Params = "";
            object[] param;
            // The contract takes object[], so a variant array passes through as is and any scalar
            // is wrapped in a one-element array.
            if (Params is object[])
                param = (object[])Params;
            else
            {
                param = new object[1];
                param[0] = Params;
            }
            try
            {
                object get = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // The caller's Params always comes back as an empty string, not the array the
                // service may have written back by ref.
                Params = "";
                return get;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch(CommunicationException)
            {
                // The read is resent once on the rebuilt, re-logged-in session whether or not the
                // channel was faulted; a second failure thrown here escapes the sibling catches
                // unwrapped.
                InicializaServer();
                object get = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return get;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here is also retried once on a new
                // session.
                InicializaServer();
                object get = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return get;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] param;
            // Data must be DBNull or an object[]; DBNull is sent as [""].
            if (!(Data is DBNull))
                param = (object[])Data;
            else
            {
                param = new object[1];
                param[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // One resend on a rebuilt session; a failure of that resend, or of the relogin, is
                // not caught by the sibling handlers.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (TimeoutException Ex)
            {
                // Timeouts are not retried here: the client gets the type name followed by the
                // inactivity text, and the channel is left as it is.
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single resend on a rebuilt, re-logged-in session as AS_DataRequest.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref so whatever the service writes back reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same single resend after rebuilding and logging in again.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same single resend after rebuilding and logging in again.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retried, because a communication failure here is reported with its message only
        /// and the channel is not rebuilt; the next method that catches CommunicationException
        /// rebuilds it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored first, so even a login that fails is what InicializaServer will replay
                // later.
                g_data_in = p_data_in;
                // p_data_in must be an object[]; a failed cast is caught by the last handler and
                // reported with its message only.
                object[] data_in = (object[])p_data_in;
                object[] dataOUT;
                int retorno = com.ProgramLogin(data_in, out dataOUT, out p_txtError);
                p_data_out = dataOUT;
                return retorno;

            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Connection failures do not throw: they return 0, set p_data_out to 0 and put the
                // exception message in p_txtError. InicializaServer throws only on 1, so a relogin
                // ending here lets the caller's resend go ahead on the new channel.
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
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] dataIN;
            // A DBNull input is sent as [""]; anything else must already be an object[].
            if (pDataIN is DBNull)
            {
                dataIN = new object[1];
                dataIN[0] = "";
            }
            else
                dataIN = (object[])pDataIN;

            try
            {
                object[] dataOUT;
                int retorno = com.Generic(dataIN, out dataOUT);
                pDataOUT = dataOUT;
                return retorno;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // No retry and no rebuild: communication failures and timeouts both report the
                // inactivity text.
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // From here on, the type name and message are separated by two spaces.
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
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
                // A failure here is only reported; the channel is not rebuilt.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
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
                // pArrPrograma must be an object[]; a failed cast is caught below and reported
                // with its type name.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] dataOUT;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
                pDataOUT = dataOUT;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]; otherwise the last handler reports the cast
                // failure.
                object[] dataIN = (object[])pDataIN;
                return com.GenerarRMT(dataIN);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]; otherwise the last handler reports the cast
                // failure.
                object[] dataIN = (object[])pDataIN;
                com.AsignaEmpresa(dataIN);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                // pDataIN must be an object[]; otherwise the last handler reports the cast failure
                // with its type name.
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;
                int retorno = com.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return retorno;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                InicializaServer();
                // As in AS_ApplyUpdates, the statement is resent only when the channel was already
                // faulted, since after any other failure the server may have executed it.
                if (!(Ex is CommunicationObjectFaultedException))
                    throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
                // The input is cast again because the local declared in the try block is not in
                // scope in this handler.
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;
                int retorno = com.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return retorno;
            }
            catch (TimeoutException Ex)
            {
                // The session is rebuilt for later calls, but the statement is not resent, and the
                // timeout is reported with its real message.
                InicializaServer();
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Leaves com null; a COM client must call Set_Appserver before any other member, and
        /// ProgramLogin before a rebuild can log in again.
        /// </summary>
        public KNmDbcon()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then replays the stored login input,
        /// because the contract requires a session and a new channel starts a new one. It throws
        /// COMException with the server's text when the login returns 1; callers that do not throw
        /// first then resend their own request on the new channel.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // The replay goes through the public ProgramLogin, which stores the same input in
            // g_data_in again and overwrites g_data_out and g_Txterror.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// valueA is the application server's host name and valueB its port. The values are
        /// kept so InicializaServer can recreate the same channel. Each call aborts the previous
        /// channel, which may be faulted, before replacing it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            if (com != null)
                ((IClientChannel)com).Abort();
            // The new proxy is later cast to IClientChannel for Abort, Close and State, so it must
            // implement both that and IKNmDbconWCF.
            com = new ServiceWrapper<IKNmDbconWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted;
                // otherwise Close ends the session normally.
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
    }
}
