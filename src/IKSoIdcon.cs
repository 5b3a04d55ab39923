/*
 * Exposes a remote service to COM clients: each COM-visible method forwards its arguments over one
 * shared WCF channel field and turns failures into a COMException. A caller is expected to call
 * Set_Appserver first, which builds the channel, and then ProgramLogin. Both methods store their
 * inputs in fields, so InicializaServer can later rebuild the channel and replay the login without
 * the caller's help. After a CommunicationException, six of the AS_ methods and EjecutarSQL
 * reconnect this way and send the same request once more, while the other methods only report the
 * failure. Some methods reshape DBNull or single values into object arrays, because the service
 * contract takes object[].
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

using KactusDiscovery;
using KSoIdconBD.ServiceReference;

namespace KSoIdconBD
{
    /// <summary>
    /// COM clients bind to this interface by its fixed GUID, so changing the GUID or reordering
    /// members breaks clients that were already compiled against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("F1818078-9FDC-407C-83B6-04462236492A")]
    public interface IKSoIdcon
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service's login code; when InicializaServer replays a login, a result of 1
        /// is treated as failure.
        /// </summary>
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
    /// AutoDual makes COM generate a class interface from every public member, including the
    /// Midas.IAppServer methods, and the class is registered under the ProgId shown.
    /// </summary>
    [ComVisible(true)]
    [Guid("1AFE7002-DEAD-470E-B945-44B1A3B8B255")]
    [ProgId("KSoIdconBD.KSoIdcon")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KSoIdcon : IKSoIdcon, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs, so a service call made before that fails with a
        /// NullReferenceException, which the catch-all handlers turn into a COMException.
        /// </summary>
        private IKSoIdconWCF com = null;
        /// <summary>
        /// Appended to the exception type name when a call times out or the channel fails. In the
        /// AS_ methods it follows "System.TimeoutException" directly; in the methods further down,
        /// two spaces come between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last login payload given to ProgramLogin, kept so InicializaServer can log in again with
        /// the same data after rebuilding the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This field and the next receive the outputs of a replayed login; only g_Txterror is
        /// read, as the message thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint last passed to Set_Appserver; InicializaServer reuses it together with g_port.
        /// </summary>
        private string g_host;
        private string g_port;

        #region Private Method
        /// <summary>
        /// Rebuilds the channel and repeats the last login. Only a return of 1 counts as failure;
        /// ProgramLogin returns 0 after a communication or timeout error, so such an error here
        /// does not throw.
        /// </summary>
        private void InicializaServer()
        {
            //Se inicializa el WCF
            Set_Appserver(g_host, g_port);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion

        /// <summary>
        /// COM creates the class through its ProgId with this parameterless constructor; the
        /// channel is made later by Set_Appserver.
        /// </summary>
        public KSoIdcon()
        {
        }

        #region Interface Appserver de Delphi

        /// <summary>
        /// Sends the delta to the provider; a null result is returned as DBNull.Value, which COM
        /// marshals as a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException is caught before CommunicationException because it derives from it;
            // in the other order, a fault reported by the service would trigger a reconnect and
            // resend instead of reaching the caller.
            try
            {
                object v_lstr = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (v_lstr == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return v_lstr;
                }
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                // The channel is rebuilt and logged in again, then the same delta is sent once
                // more. An exception from this second attempt is raised inside the catch block, so
                // the sibling handlers do not wrap it.
                InicializaServer();
                object v_lstr = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (v_lstr == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return v_lstr;
                }
            }
            catch (TimeoutException TOE)
            {
                // The delta may have reached the server before the timeout, so it is not sent
                // again; the channel is rebuilt and the login replayed for the next call.
                InicializaServer();
                throw new COMException(TOE.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before forwarding: a null CommandText becomes an empty
        /// string, and Params always reaches the service as an array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull is replaced first so the branch below wraps it in a one-element array: DBNull
            // becomes [""], a single value such as 5 becomes [5], and an object[] passes through
            // unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] Arr;
            if ((Params is object[]) && !(Params is System.DBNull))
            {
                Arr = (object[])Params;
            }
            else
            {
                Arr = new object[1];
                Arr[0] = Params;
            }

            try
            {
                object v_lstr = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Arr, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so whatever the
                // service writes back into Arr is not returned through it.
                Params = "";
                return v_lstr;

            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                InicializaServer();
                object v_lstr = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Arr, ref OwnerData);
                Params = "";
                return v_lstr;
            }
            catch (TimeoutException TOE)
            {
                // Unlike AS_ApplyUpdates, a timed-out read is sent once more after reconnecting,
                // in the same way as after a communication error.
                InicializaServer();
                object v_lstr = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Arr, ref OwnerData);
                Params = "";
                return v_lstr;
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try block, so any other
        /// type leaves as an InvalidCastException rather than a COMException; DBNull is sent as
        /// [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Arr;
            if (!(Data is System.DBNull))
            {
                Arr = (object[])Data;
            }
            else
            {
                Arr = new object[1];
                Arr[0] = "";            
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Arr);
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Arr);
            }
            catch (TimeoutException TOE)
            {
                // A timeout is reported to the caller without reconnecting or retrying.
                throw new COMException(TOE.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                // Unlike the other AS_ methods, a communication failure here is not retried, and
                // its own message is passed to the caller.
                throw new COMException(COE.Message);
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }
        #endregion









        #region Metodos
        /// <summary>
        /// Funcion que regenera el channel del WCF
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // Host and port are stored before the channel is built, so InicializaServer can
            // rebuild the same endpoint later.
            g_host = host;
            g_port = port;
            // The previous channel is aborted rather than closed, because it may already be
            // faulted, and Close on a faulted channel throws.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKSoIdconWCF>(host, port).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                // The payload is cached before the call, even if the login then fails, so a later
                // InicializaServer replays the most recent attempt.
                g_data_in = p_data_in;
                // A payload that is not an object[] fails this cast inside the try block and comes
                // back as a COMException carrying the cast error's message.
                object[] SourceArray = (object[])p_data_in;
                object[] pDataOUT;
                int v_ret = com.ProgramLogin(SourceArray, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return v_ret;

            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                // Communication and timeout errors do not throw: the caller gets 0, the error text
                // in p_txtError and a boxed 0 in p_data_out. The out parameters must be assigned
                // before the method returns.
                p_data_out = 0;
                p_txtError = COE.Message;
                return 0;
            }
            catch (TimeoutException TOE)
            {
                p_data_out = 0;
                p_txtError = TOE.Message;
                return 0;
            }
            catch (Exception EX)
            {
                throw new COMException(EX.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull is sent as a one-element array holding an empty string. Any other value must
            // be an object[], because the cast below runs outside the try block.
            object[] SourceArray;
            if ((pDataIN is System.DBNull))
            {
                SourceArray = new object[1];
                SourceArray[0] = "";
            }
            else
            {
                SourceArray = (object[])pDataIN;
            }

            try
            {
                object[] pDataOUT2;
                int v_ret = com.Generic(SourceArray, out pDataOUT2);
                pDataOUT = pDataOUT2;
                return v_ret;

            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                // No reconnect is attempted; the caller receives the exception type name followed
                // directly by the re-login message.
                throw new COMException(COE.GetType().FullName + Message);
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        /// <summary>
        /// Returns the service's date. Every failure other than a fault is rethrown with the type
        /// name, two spaces, then the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }

            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                throw new COMException(COE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                throw new COMException(COE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast runs inside the try block, so a non-array argument ends as a
                // COMException reading "System.InvalidCastException", two spaces, then the cast
                // message.
                object[] SourceArray = (object[])pArrPrograma;
                object[] pDataOUT2;
                com.BuscarPathProgramaArreglo(SourceArray, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                pDataOUT = pDataOUT2;
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                throw new COMException(COE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] SourceArray = (object[])pDataIN;
                return com.GenerarRMT(SourceArray);
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                throw new COMException(COE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] SourceArray = (object[])pDataIN;
                com.AsignaEmpresa(SourceArray);
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                throw new COMException(COE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TOE)
            {
                throw new COMException(TOE.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        /// <summary>
        /// Runs the statement on the service; after a communication failure it reconnects and sends
        /// the same statement once more.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] SourceArray = (object[])pDataIN;
                object[] pDataOUT2;
                int v_IntRet = com.EjecutarSQL(SourceArray, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return v_IntRet;
            }
            catch (FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (CommunicationException COE)
            {
                InicializaServer();
                // The array and out variables are declared again because those of the try block
                // are out of scope in the catch block.
                object[] SourceArray = (object[])pDataIN;
                object[] pDataOUT2;
                int v_IntRet = com.EjecutarSQL(SourceArray, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return v_IntRet;
            }
            catch (TimeoutException TOE)
            {
                // The statement may have reached the server before the timeout, so it is not sent
                // again; the channel is rebuilt and the login replayed for the next call.
                InicializaServer();
                throw new COMException(TOE.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }
        #endregion
        #region manejo de exepciones kactin

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            

        }

        public void Dispose()
        {
            // A faulted channel is aborted because Close on it would throw; otherwise Close ends
            // the session normally.
            if (com != null)
            {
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

    #endregion

    }
}
