/*
 * Exposes a COM class that forwards each call to a WCF channel of IKRlPuremWCF and turns failures
 * into COMException. Set_Appserver must run first: it stores the two connection arguments and
 * builds the channel. ProgramLogin stores its input so that InicializaServer can later rebuild the
 * channel and log in again. AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams, AS_RowRequest and EjecutarSQL react to a communication failure by reconnecting and
 * calling once more; the other methods only report it. Catch order matters throughout, because
 * FaultException derives from CommunicationException and has to be caught first.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KRlPuremBD.ServiceReference;

namespace KRlPuremBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KRlPuremBD.KRlPurem"), Guid("2A1F70A7-32C3-4F24-A614-F9262FEA7732")]
    public class KRlPurem : IKRlPurem, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// User-facing text that follows the exception type name when a call times out or, in most
        /// methods that do not retry, loses the channel; it tells the user the inactivity time was
        /// exceeded and asks them to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs, and replaced on every reconnect. A method therefore reads
        /// com again after InicializaServer rather than keeping an earlier reference.
        /// </summary>
        private IKRlPuremWCF com;
        /// <summary>
        /// Variables para times out
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of the login that InicializaServer repeats; g_Txterror
        /// becomes the COMException message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused unchanged when reconnecting.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Leaves com null. Until Set_Appserver runs, a remote call hits a NullReferenceException
        /// inside its try, and the catch-all reports that as a COMException carrying the
        /// exception's type name.
        /// </summary>
        public KRlPurem()
        {

        }

        /// <summary>
        /// Reconecta con el servidor e ingresa nuevamente. Este metodo es llamado cuando ocurre el timeout
        /// </summary>
        void InicializaServer()
        {
            // Order matters: Set_Appserver aborts the old channel and builds a new one, and only
            // then is the login replayed, so the login travels over the new channel.
            Set_Appserver(g_valueA, g_valueB);
            var result = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // Only a result of 1 stops the reconnect, using the server's error text. ProgramLogin
            // returns 0 when it cannot reach the service, so the calling method still goes on to
            // its retry. A fault during the login leaves as a COMException from inside the
            // caller's catch block.
            if (result == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Sends the delta to the service. A communication failure or timeout leads to
        /// InicializaServer and one repeat of the call. The repeat runs outside the try, so any
        /// exception it raises reaches the caller as it is.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
        try  
            {
                object loDataCRemoto;
                loDataCRemoto = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop gives the caller as a Null
                // variant instead of an empty one.
                if (loDataCRemoto == null)
                { return System.DBNull.Value; }
                else
                { return loDataCRemoto; }
            } 
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException is a CommunicationException, so this clause must stay ahead of
                // the next one. A fault raised by the service is reported with its own message and
                // is never retried.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The channel has been replaced at this point, so the retry goes through the new
                // com; ErrorCount and OwnerData end up with the second call's values.
                InicializaServer();
                object loDataCRemoto;
                loDataCRemoto = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (loDataCRemoto == null)
                { return System.DBNull.Value; }
                else
                { return loDataCRemoto; }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object loDataCRemoto;
                loDataCRemoto = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (loDataCRemoto == null)
                { return System.DBNull.Value; }
                else
                { return loDataCRemoto; }
            }
            catch (Exception ex)
            {
                // Any other failure keeps its type name in front of the message with no separator,
                // for example "System.InvalidCastException" directly followed by the text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the inputs before the try, because the service takes Params as object[] and a
        /// retry reuses the same BufferEnvio.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes "", which the next step wraps, so DBNull reaches the service as the
            // array [""].
            if (Params is System.DBNull)
                Params = "";

            object[] BufferEnvio;
            // An array is passed as it is; any other value, such as 5, is sent as the one-element
            // array [5].
            if (Params is System.Object[])
                BufferEnvio = (object[])Params;
            else
            {
                BufferEnvio = new object[1];
                BufferEnvio[0] = Params;
            }
        try
            {
                object loDataCRemoto;
            
                loDataCRemoto = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref BufferEnvio, ref OwnerData);
                // Params is reset to "" instead of receiving what the service left in BufferEnvio,
                // so after a successful call the caller reads an empty string back.
                Params = "";
                return loDataCRemoto;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect and single retry as AS_ApplyUpdates, sending the BufferEnvio
                // already built above.
                InicializaServer();
                object loDataCRemoto;

                loDataCRemoto = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref BufferEnvio, ref OwnerData);
                Params = "";
                return loDataCRemoto;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object loDataCRemoto;

                loDataCRemoto = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref BufferEnvio, ref OwnerData);
                Params = "";
                return loDataCRemoto;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
             object[] BufferEnvio;
            // Any value other than DBNull must already be an object[]. The cast sits outside the
            // try, so another type leaves as InvalidCastException, not COMException. DBNull is
            // sent as [""].
            if (!(Data is System.DBNull))
                BufferEnvio = (object[])Data;
            else
            {
                BufferEnvio = new object[1];
                BufferEnvio[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, BufferEnvio);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries only on a communication failure; a timeout is reported
                // with Message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, BufferEnvio);
            }
            catch (TimeoutException ex)
            {
                // The type name and Message are joined with no space between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Takes no arguments, so a retry after reconnecting needs nothing rebuilt.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference; after a retry it holds whatever the second
                // call set.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and RequestType are forwarded unchanged, and a retry sends the same values
                // again.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one never reconnects. A communication failure is
        /// rethrown with the exception's own message, and the channel is left as it is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The cast on the next call throws for anything that is not an object[], and the
                // last catch reports it using only the message.
                g_data_in = p_data_in;
                object[] loDataCRemoto;
                Int32 liResult;

                // The service's result code is returned unchanged; InicializaServer treats 1 as a
                // failed login.
                liResult = com.ProgramLogin((object[])p_data_in, out loDataCRemoto, out p_txtError);
                p_data_out = loDataCRemoto;

                return liResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures and timeouts are not thrown. The caller gets 0 as the
                // result, p_data_out set to the boxed integer 0, and the exception message as
                // error text; this is also how InicializaServer sees an unreachable server.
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] BufferEnvio;
            // DBNull is sent as [""]. Any other input must be an object[] and is cast before the
            // try, so another type escapes as InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                BufferEnvio = new object[1];
                BufferEnvio[0] = "";
            }
            else
            {
                BufferEnvio = (object[])pDataIN;
            }
            try
            {
                object[] loDataCRemoto;
                Int32 liResult;
                liResult = com.Generic(BufferEnvio, out loDataCRemoto);
                pDataOUT = loDataCRemoto;
                return liResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No reconnect here: communication failures and timeouts both surface as a
                // COMException whose text is the exception type name followed directly by Message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From this method on, the type name and the message are separated by two spaces.
                // The channel is not rebuilt here or in the methods up to EjecutarSQL.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // pStCodProg is passed through as it is; nothing is returned, so success is known
                // only by the absence of an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] loDataCRemoto;
                // The cast is inside the try, so a pArrPrograma that is not an object[] comes back
                // as a COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out loDataCRemoto);
                pDataOUT = loDataCRemoto;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's integer result is returned unchanged; as above, a non-array
                // pDataIN is reported through the catch-all.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Returns nothing; the call either completes or throws a COMException built like
                // those of the neighbouring methods.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] loDataCRemoto;
                Int32 liResult;

                // pDataIN is cast again on each attempt. A non-array input fails inside the try on
                // the first attempt and is reported by the catch-all, not retried.
                liResult = com.EjecutarSQL((object[])pDataIN, out loDataCRemoto, out pStError);
                pDataOUT = loDataCRemoto;

                return liResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once on a communication failure or timeout, as
                // AS_ApplyUpdates does; the output arguments come from the second call, and its
                // exceptions are not wrapped.
                InicializaServer();
                object[] loDataCRemoto;
                Int32 liResult;

                liResult = com.EjecutarSQL((object[])pDataIN, out loDataCRemoto, out pStError);
                pDataOUT = loDataCRemoto;

                return liResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] loDataCRemoto;
                Int32 liResult;

                liResult = com.EjecutarSQL((object[])pDataIN, out loDataCRemoto, out pStError);
                pDataOUT = loDataCRemoto;

                return liResult;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is built, so a later InicializaServer reuses these values
            // even if building the channel throws.
            g_valueA = valueA ;
            g_valueB = valueB;
            // Each call aborts the previous channel, often already faulted, builds a new one and
            // keeps the arguments so a later reconnect can reuse them.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Abort above and the calls in Dispose cast com to IClientChannel, so the wrapper's
            // Channel must implement that interface as well.
            com = new KactusDiscovery.ServiceWrapper<IKRlPuremWCF>(valueA, valueB).Channel;
        }


        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted; otherwise
                // Close ends it in the normal way.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                    ((IClientChannel)com).Close();
            }
        }

    }
}
