/*
 * Exposes a WCF session channel to COM clients. Each public method checks or reshapes the loosely
 * typed COM arguments into object arrays, forwards them through the com proxy and turns failures
 * into COMException. Set_Appserver must run first to build the channel, and it saves its two
 * values; ProgramLogin saves its input, and InicializaServer replays both to rebuild the channel
 * and log in again. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL retry once after a
 * communication or timeout failure. AS_DataRequest, AS_GetProviderNames, AS_GetParams and
 * AS_RowRequest retry only after a communication failure, and the rest never retry. Dispose
 * releases the channel.
 */
using System;
using KactusDiscovery;
using KNmPaparBD.ServiceReference;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmPaparBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9465E4CE-9096-46DF-9005-D3754654ECD1")]
    [ProgId("KNmPaparBD.KNmPapar")]
    public class KNmPapar : IKNmPapar, Midas.IAppServer, IDisposable
    {
        //Declaramos el canal de Comunicación
        private KNmPaparBD.ServiceReference.IKNmPaparWCF com;
        /// <summary>
        /// Appended after the exception type name when a communication or timeout failure is
        /// reported without a retry; the Spanish text says the inactivity time was exceeded and
        /// asks the user to log in again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer; it stays null until
        /// ProgramLogin runs.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login in InicializaServer, the only place that
        /// writes it.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when the replay
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Channel values saved by Set_Appserver, together with g_valueB, so InicializaServer can
        /// build the same channel again after a failure.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        #region "AppServer"
        //Métodos Requeridos por el AppServer
        private void InicializaServer()
        {
            // Set_Appserver aborts the current channel, which may be faulted, and builds a fresh
            // one from the saved values before the login is replayed on it.
            Set_Appserver(g_valueA, g_valueB);
            int ret;
            ret = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // A return of 1 is treated as a failed login. The replayed ProgramLogin returns 0
            // instead of throwing when it meets a communication or timeout failure, so in that
            // case nothing is raised here and the caller's retry goes ahead on the new channel.
            if (ret == 1)
            {
                throw (new System.Runtime.InteropServices.COMException(g_Txterror));
            }
        }
        /// <summary>
        /// Must be called before any other member, because com stays null until then. Each call
        /// aborts the previous channel and creates a new one from the given values.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is built so a later InicializaServer can repeat this call.
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort drops the old channel at once, whatever its state, before it is replaced.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The Channel of a new ServiceWrapper built from the two values becomes the proxy that
            // every forwarding method calls.
            com = new ServiceWrapper<IKNmPaparWCF>(valueA, valueB).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is mapped to DBNull.Value; any other result is returned as
                // received.
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                    return DBNull.Value;
                else
                    return obj;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // before the next one; faults raised by the service are reported with their
                // message and never retried.
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Rebuilds the channel, logs in again, then repeats the call once with the same
                // arguments. An exception from this retry is not caught by the later clauses, so
                // it reaches the caller unwrapped.
                this.InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                    return DBNull.Value;
                else
                    return obj;
            }
            catch (System.TimeoutException ex)
            {
                this.InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                    return DBNull.Value;
                else
                    return obj;
            }
            catch (Exception ex)
            {
                // The type's full name is joined to the message with no separator; an
                // InvalidCastException, for example, yields "System.InvalidCastException" followed
                // directly by its text.
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            Object[] array;
            // A null command text is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // A DBNull parameter becomes an empty string, so below it is wrapped as the
            // one-element array {""}.
            if (Params is DBNull) Params = "";
            // An object array is sent as it is; any other value is wrapped in a one-element array,
            // so Params = 5 is sent as {5}.
            if (Params is object[] && (!(Params is DBNull)))
                array = (Object[])Params;
            else
            {
                array = new Object[1];
                array[0] = Params;
            }
            try
            {
                // array goes by reference, but whatever the service writes into it is not copied
                // back; Params is set to an empty string after each successful call.
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // Same single retry as AS_ApplyUpdates, reusing the array built above.
                this.InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
                Params = "";

                return obj;
            }
            catch (System.TimeoutException ex)
            {
                this.InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
                Params = "";

                return obj;
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] array = null;

            try
            {
                // DBNull becomes {""}. Any other value is cast to an object array, so a non-array
                // argument fails inside the try and surfaces as a COMException carrying the
                // InvalidCastException type name, while null passes through as a null array.
                if (!(Data is DBNull))
                    array = (Object[])Data;
                else
                {
                    array = new Object[1];
                    array[0] = "";
                }

                return com.AS_DataRequest(ProviderName, array);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Only communication failures are retried here; a timeout is reported with its
                // type name and Message.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, array);
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        /// <summary>
        /// Row is forwarded unchanged, without the DBNull or array handling of AS_GetRecords;
        /// OwnerData round-trips by reference.
        /// </summary>
        public object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        /// <summary>
        /// Never retries: communication failures are reported with their own message, and timeouts
        /// with the type name and Message.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }

        #endregion

        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so InicializaServer can replay exactly what the caller
                // sent.
                g_data_in = p_data_in;
                // A non-array argument throws InvalidCastException here, reported as a
                // COMException with only its message.
                Object[] arrayIN = (Object[])p_data_in;
                Object[] arrayOUT;
                int retorno = com.ProgramLogin(arrayIN, out arrayOUT, out p_txtError);
                p_data_out = arrayOUT;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication and timeout failures do not throw. The method returns 0 with a
                // boxed 0 as output and the exception message as error text, so the failure shows
                // only in p_txtError.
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
                throw (new COMException(ex.Message));
            }
        }
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] _objArrIN;
            // DBNull is sent as {""}. The cast in the else branch sits outside the try, so any
            // other non-array argument throws InvalidCastException to the caller without
            // COMException wrapping.
            if (pDataIN is DBNull)
            {
                _objArrIN = new Object[1];
                _objArrIN[0] = "";
            }
            else
                _objArrIN = (Object[])pDataIN;
            try
            {
                Object[] _objArrOUT;
                int retorno = com.Generic(_objArrIN, out _objArrOUT);
                pDataOUT = _objArrOUT;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No retry here: communication and timeout failures both report the type name
                // followed by Message.
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here on the type name and the text are separated by two spaces.
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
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
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, as in GenerarRMT, AsignaEmpresa and EjecutarSQL, so
                // a non-array argument surfaces as a COMException carrying the
                // InvalidCastException type name.
                Object[] _objArrPrograma = (Object[])pArrPrograma;
                Object[] _objArrOUT;
                com.BuscarPathProgramaArreglo(_objArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _objArrOUT);
                pDataOUT = _objArrOUT;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] _objArrIN = (Object[])pDataIN;
                return com.GenerarRMT(_objArrIN);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] _objArrIN = (Object[])pDataIN;
                com.AsignaEmpresa(_objArrIN);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
        /// <summary>
        /// Retries once after a communication or timeout failure, like AS_ApplyUpdates. The catch
        /// blocks cast the input again because locals declared in the try are not visible there.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                Object[] _objArrIN = (Object[])pDataIN;
                Object[] _objArrOUT;
                int _errValue = com.EjecutarSQL(_objArrIN, out _objArrOUT, out pStError);
                pDataOUT = _objArrOUT;
                return _errValue;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                this.InicializaServer();
                Object[] _objArrIN = (Object[])pDataIN;
                Object[] _objArrOUT;
                int _errValue = com.EjecutarSQL(_objArrIN, out _objArrOUT, out pStError);
                pDataOUT = _objArrOUT;
                return _errValue;
            }
            catch (System.TimeoutException ex)
            {
                this.InicializaServer();
                Object[] _objArrIN = (Object[])pDataIN;
                Object[] _objArrOUT;
                int _errValue = com.EjecutarSQL(_objArrIN, out _objArrOUT, out pStError);
                pDataOUT = _objArrOUT;
                return _errValue;
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Nothing is released when Set_Appserver was never called.
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws;
                // otherwise Close ends the session gracefully.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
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
