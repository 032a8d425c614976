/*
 * Acts as a COM-visible proxy: it forwards each IAppServer and IKBiTiptr call over a sessionful
 * WCF channel held in com and turns service and channel errors into COMExceptions for the COM
 * caller. Set_Appserver must run first, because it stores the two connection values and opens the
 * channel. ProgramLogin keeps its input so that InicializaServer can rebuild the channel and
 * replay the login after a CommunicationException. AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL then retry once. The other
 * members report the error without reconnecting. Dispose closes the channel, or aborts it if it
 * has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBiTiptrBD.ServiceReference;
using KactusDiscovery;

namespace KBiTiptrBD
{
    [ComVisible(true)]
    [ProgId("KBiTiptrBD.KBiTiptr")]
    [Guid("D2B6D965-7874-481D-8A3E-1C8640A1103D")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KBiTiptr : IKBiTiptr, Midas.IAppServer, IDisposable
    {
        #region IAppServer Members
        /// <summary>
        /// Set_Appserver replaces this channel; until that first call it is null. Calls made before
        /// then fail with a NullReferenceException, which the general catch wraps in a
        /// COMException.
        /// </summary>
        IKBiTiptrWCF com;
        /// <summary>
        /// Appended to the full exception type name when a call times out, and when the methods
        /// from Generic on lose their connection; a timeout thus reads "System.TimeoutException"
        /// followed by this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region vars
        /// <summary>
        /// Last input given to ProgramLogin; InicializaServer replays it so that a rebuilt channel
        /// gets a fresh login with the same data. It is null until ProgramLogin has run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and the error text of a replayed login; only g_Txterror is read, as
        /// the COMException text when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection values from the last Set_Appserver call, kept so that InicializaServer can
        /// open a new channel from the same values.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        #endregion
        #region Inicializa
        /// <summary>
        /// Rebuilds the channel and logs in again before a retry; the login has to come second so
        /// that it runs over the new channel. A result of 1 ends the retry with the server's error
        /// text. ProgramLogin turns a connection failure or a timeout into 0, and in that case the
        /// retry still goes ahead.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        #endregion

        /// <summary>
        /// The values are stored before the channel is built so that later reconnects reuse them.
        /// The contract requires a session, so each new channel starts a new session.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;           
            // Each call aborts the channel it replaces, builds a fresh one and assigns it to com.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKBiTiptrWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Close throws on a faulted channel, so a faulted channel is aborted instead. When there
        /// is no channel, there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }
                ((IClientChannel)com).Close();
            }
        }

        /// <summary>
        /// Connection loss triggers one reconnect and one retry. Exceptions from the retry
        /// propagate as they are. A timeout reconnects and is reported without a retry.
        /// FaultException derives from CommunicationException, so its catch must stay first or
        /// service faults would be retried.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object _objRetorno;
            try
            {
                _objRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, so COM receives a null variant rather
                // than an empty one.
                if (_objRetorno == null)
                { return System.DBNull.Value; }
                else
                { return _objRetorno; }
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // The retry runs on the channel that InicializaServer built, and ErrorCount and
                // OwnerData come from this second call.
                _objRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (_objRetorno == null)
                { return System.DBNull.Value; }
                else
                { return _objRetorno; }
            }
            catch (TimeoutException te)
            {
                // The server may have applied the delta already, so it is not sent again.
                this.InicializaServer();
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                // Any other error becomes a COMException whose text is the full type name followed
                // directly by the message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Puts the COM arguments into the array form the contract takes before calling it. Unlike
        /// the other members, this one also reconnects and retries after a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }

            // A DBNull Params becomes "" and is then wrapped, so the service receives {""}. An
            // array passes unchanged, and any other single value, such as 5, is sent as {5}.
            if (Params is System.DBNull) { Params = ""; }

            object[] arrPara;

            if (Params is object[])//Recorset
            { arrPara = (object[])Params; }
            else
            {
                arrPara = new object[1];
                arrPara[0] = Params;
            }


            try
            {
                object _objRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrPara, ref OwnerData);
                // Params is reset to "", so whatever the service returns in arrPara does not reach
                // the caller.
                Params = "";
                return _objRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // The retry reuses arrPara as already built. A COMException from InicializaServer,
                // or any error from this second call, leaves the method unwrapped.
                object _objRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrPara, ref OwnerData);
                Params = "";
                return _objRetorno;
            }
            catch (TimeoutException)
            {
                // Here a timeout reconnects and sends the read again rather than only reporting
                // the timeout.
                this.InicializaServer();
                object _objRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrPara, ref OwnerData);
                Params = "";
                return _objRetorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Data other than DBNull must be an object[]. The cast runs before the try, so any other
        /// type escapes as an InvalidCastException rather than a COMException. DBNull is sent as
        /// {""}. A timeout is reported without reconnecting.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pData;

            if (!(Data is System.DBNull))
            { pData = (object[])Data; }
            else
            {
                pData = new object[1];
                pData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, pData);

            }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + this.Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// A connection loss rebuilds the channel and asks a second time; a timeout is reported
        /// with Message and without a reconnect.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + this.Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// OwnerData passes through by reference in both directions, on the first call and on the
        /// retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + this.Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// Row is forwarded without conversion; only a connection loss triggers the reconnect and
        /// the single retry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + this.Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// Unlike the other IAppServer members, this one neither reconnects nor retries: a
        /// connection loss is reported with its own message only. Params and OwnerData come back as
        /// the service returns them.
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
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + this.Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        #endregion

        #region Metodos

        /// <summary>
        /// Returns the service's login result. The input is stored before the cast so that
        /// InicializaServer can replay it. A connection loss or a timeout does not throw: the
        /// method returns 0 with p_data_out set to 0 and p_txtError set to the exception message.
        /// InicializaServer throws only on 1, so it does not treat 0 as a failure.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] p_datain = (object[])p_data_in;
                object[] pDataOut;
                int returnValue = com.ProgramLogin(p_datain, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return returnValue;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ce)
            {
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }

        /// <summary>
        /// DBNull input is sent as {""}; any other input must be an object[], cast before the try.
        /// Every failure becomes a COMException, and there is no reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;

            if (pDataIN is System.DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else { pData = (object[])pDataIN; }
            try
            {
                object[] pDataOut;
                int returnValue = com.Generic(pData, out pDataOut);
                pDataOUT = pDataOut;
                return returnValue;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Returns the service's DateTime. Errors become COMExceptions whose text joins the type
        /// name and the message with two spaces, without reconnecting.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// A one-way wrapper: the same error mapping as above applies, and there is no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            { com.ActualizarSalidas(pStCodProg); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// pArrPrograma must be an object[]; the array the service returns is handed back as
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataout;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataout);
                pDataOUT = pDataout;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// The cast is inside the try, so a non-array pDataIN comes back as a COMException whose
        /// text names System.InvalidCastException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }

        }

        /// <summary>
        /// Asigna la empresa seleccionada
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            // pDataIN must be an object[]; a failure is reported once, and the channel is not
            // rebuilt.
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Ejecuta sentencias SQL en el servidor.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Of the IKBiTiptr members, only this one reconnects and retries after a connection
            // loss.
            try
            {
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;
                int returnValue = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return returnValue;

            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                // If the replayed login returns 1, the statements are not sent, and the
                // COMException from InicializaServer reaches the caller.
                this.InicializaServer();
                // The cast is repeated because the variable from the try block is out of scope
                // here. The second call uses the same input.
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;
                int returnValue = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return returnValue;
            }
            catch (TimeoutException te)
            {
                // The server may have run the statements already, so they are not sent again.
                this.InicializaServer();
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        #endregion
    }
}
