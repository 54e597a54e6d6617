/*
 * Forwards calls from a COM client to a sessionful WCF service through a channel that
 * Set_Appserver builds and stores in com. Each method converts COM variants such as DBNull or a
 * lone value into the object[] the contract expects, calls the channel and turns failures into
 * COMException. Faults pass their message unchanged, while communication failures and timeouts
 * usually carry the inactivity text. Several methods recover from a dropped channel by calling
 * InicializaServer, which rebuilds the channel from the stored endpoint values, replays the last
 * ProgramLogin input and then lets the caller repeat its call once. Set_Appserver and then
 * ProgramLogin must run first, since com is null before that and reconnects depend on the stored
 * login input.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmParfsBD.ServiceReference;
using KactusDiscovery;
using Midas;

namespace KNmParfsBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("39A3D254-C7AB-43D7-9875-C930D5E84019")]
    [ProgId("KNmParfsBD.KNmParfs")]
    public class KNmParfs : IKNmParfs, IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced on every Set_Appserver call, including each reconnect made by InicializaServer.
        /// </summary>
        private IKNmParfsWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, which InicializaServer replays after the channel is
        /// rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the replayed login's output and error text. Only g_Txterror is read, and only
        /// when the replayed login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused when reconnecting.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended to an exception's type name in the COMException text for timeouts and for some
        /// communication failures.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Implementation of IAppServer
        /// <summary>
        /// Retries once after a reconnect on communication failure; a second failure inside a catch
        /// block is not caught here and reaches the caller unwrapped. On a timeout the server may
        /// already have applied the delta, so it reconnects and reports the inactivity message
        /// without sending the delta again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a null variant
                // instead of an empty one.
                return (data == null) ? DBNull.Value : data;
            }
            catch (FaultException ex)
            {
                // Fault text goes to the caller as is, without the exception type name that the
                // other handlers prepend.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (data == null) ? DBNull.Value : data;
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
        /// Reconnects and repeats the call once after either a communication failure or a timeout.
        /// A failure during the repeat is not caught here.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Null CommandText is sent as an empty string.
            CommandText = (CommandText == null) ? "" : CommandText;
            // Normalizes Params so the next line always yields an array. For example, DBNull
            // becomes "" and then { "" }, a single value 5 becomes { 5 }, and an object[] passes
            // through unchanged.
            Params = Params is DBNull ? "" : Params;
            object[] tmpParams;
            tmpParams = Params is object[] ? (object[])Params : new object[] { Params };
            try
            {
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParams, ref OwnerData);
                // Params is reset to "" after the call, so any parameter values the service
                // returns in tmpParams are not passed back to the caller.
                Params = "";
                return (data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParams, ref OwnerData);
                Params = "";
                return (data);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParams, ref OwnerData);
                Params = "";
                return (data);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            // Non-DBNull Data must already be an object[]. Any other type throws
            // InvalidCastException before the try, so it is not converted to a COMException here.
            arrData = !(Data is DBNull) ? (object[])Data : new object[] { "" };
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported without reconnecting, so the next call reuses the same
                // channel.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one reconnect and one repeat on a
        /// communication failure, and no reconnect on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return (com.AS_GetProviderNames());
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return (com.AS_GetProviderNames());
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
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return (com.AS_GetParams(ProviderName, ref OwnerData));
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return (com.AS_GetParams(ProviderName, ref OwnerData));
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
        /// Row is passed through without conversion. Otherwise this follows the same reconnect-once
        /// pattern as AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return (com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData));
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return (com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData));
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
        /// This is the only AS_ method that never reconnects. A communication failure becomes a
        /// COMException that carries the exception's own message.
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
            catch (CommunicationException ex)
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
        #endregion

        /// <summary>
        /// Leaves com null, so Set_Appserver must run before any service call.
        /// </summary>
        public KNmParfs()
        {
        }

        #region IKnmParfs Members


        /// <summary>
        /// The contract requires a session, and a new channel starts a fresh one, so the stored
        /// login is replayed on it. A login result of 1 is treated as failure, and its error text
        /// becomes the COMException; any other result is accepted.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // If the replayed login itself hits a communication failure or timeout, it returns 0,
            // which passes this check, and the caller's repeat then runs on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        #endregion
        /// <summary>
        /// Stores the values so InicializaServer can recreate the channel later. A channel already
        /// in com is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmParfsWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            /* existe error de conexion CANAL */
        }

        /// <summary>
        /// Communication failures and timeouts are not thrown. They return 0, with p_data_out set
        /// to 0 and the exception message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so the input is kept for replay even if the
                // login then fails.
                g_data_in = p_data_in;
                object[] arrDataIN = (object[])p_data_in;
                object[] values;
                // The service's return value is passed back unchanged, and InicializaServer treats
                // 1 as a failed login.
                int valor = com.ProgramLogin(arrDataIN, out values, out p_txtError);
                p_data_out = values;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// DBNull input is sent as { "" }. This method never reconnects, so after a communication
        /// failure the channel is only rebuilt by Set_Appserver or by a method that calls
        /// InicializaServer.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrDataIN;
            arrDataIN = !(pDataIN is DBNull) ? (object[])pDataIN : new object[] { "" };
            try
            {
                object[] values;
                int valor = com.Generic(arrDataIN, out values);
                pDataOUT = values;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// No reconnect on any failure. From here on, messages put two spaces between the exception
        /// type name and the text.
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
            catch (CommunicationException ex)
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
            catch (CommunicationException ex)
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
        /// The cast is inside the try, so a wrong input type surfaces as a COMException naming
        /// InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrPrograma = (object[])pArrPrograma;
                object[] values;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out values);
                pDataOUT = values;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// Input must be an object[]. The service's integer result is returned as is, and failures
        /// are never retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                return com.GenerarRMT(arrDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// Same conversion and error mapping as GenerarRMT, with no result returned.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                com.AsignaEmpresa(arrDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// Retries once after a reconnect on communication failure. On a timeout the statement may
        /// already have run on the server, so it reconnects and reports the inactivity message
        /// without sending the statement again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                object[] values;
                int valor = com.EjecutarSQL(arrDataIN, out values, out pStError);
                pDataOUT = values;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // arrDataIN from the try block is out of scope here, so the cast is repeated. A
                // failed cast never reaches this handler, because the general handler catches it.
                object[] arrDataIN = (object[])pDataIN;
                object[] values;
                int valor = com.EjecutarSQL(arrDataIN, out values, out pStError);
                pDataOUT = values;
                return valor;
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

        #region IDisposable Members

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted and any other state
        /// is closed. com is not cleared, so it still refers to the closed channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();//if the faulted error insisted
                else
                    ((IClientChannel)com).Close();
            }
        }

        #endregion
    }
}
