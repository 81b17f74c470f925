/*
 * Exposes a COM-visible object that forwards each call to a remote service channel and turns every
 * failure into a COMException that COM callers can catch. Set_Appserver must run first, because it
 * builds the channel held in com, and then ProgramLogin, whose input is kept in g_data_in. Some
 * methods react to a CommunicationException by calling InicializaServer and then retrying the call
 * once. InicializaServer rebuilds the channel from the saved values and replays the saved login.
 * Other methods report the failure with the inactivity text instead. The catch order matters:
 * FaultException derives from CommunicationException, so it has to be caught first to keep the
 * server's own message.
 */
namespace KBiPcediBD
{
    using System;
    using System.Runtime.InteropServices;
    using Midas;
    using KactusDiscovery;
    using System.ServiceModel;

    [ComVisible(true)]
    [Guid("FA49BD04-92C1-41dc-A1D3-9E8F0EC64428")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBiPcediBD.KBiPcedi")]
    public class KBiPcedi : IKBiPcedi, IAppServer, IDisposable
    {
        /// <summary>
        /// The channel stays null until Set_Appserver runs. Any call made before then throws
        /// NullReferenceException, which the final catch turns into a COMException.
        /// </summary>
        private ServiceReference.IBridgeService com;
        /// <summary>
        /// Text added after the exception type name for timeouts, and in some methods for
        /// communication failures. The AS_ methods join the two with no separator, which gives
        /// "System.TimeoutException" directly followed by the text. The later methods put two
        /// spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Holds the input of the last ProgramLogin call, so that InicializaServer can send the
        /// same login again after the channel is rebuilt.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These two fields only receive the outputs of the replayed login. g_Txterror becomes the
        /// COMException text when the replay returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Holds the two values passed to Set_Appserver, so that InicializaServer can rebuild the
        /// channel without the caller supplying them again.
        /// </summary>
        string g_servidor;
        string g_puerto;
        

        public KBiPcedi()
        {
            
        }

        /// <summary>
        /// A null result is replaced with DBNull.Value, which COM interop marshals as a null
        /// variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            
            try
            {

                object lc_resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lc_resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lc_resultado;
                }
                
            }
            catch (FaultException e)
            {
                // A FaultException comes from the server itself, so its message is passed on
                // unchanged, with no type name in front.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again, and sends the same delta once more. An
                // exception thrown inside this catch block is not caught by the sibling catches
                // below, so a second failure reaches the caller unwrapped.
                InicializaServer();
                object lc_resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lc_resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lc_resultado;
                }

            }
            catch (TimeoutException e)
            {
                // The server may have applied the delta before the timeout, so it is not sent
                // again.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
            
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params becomes "" and is then wrapped below, so the service receives { ""
            // }.
            if (Params is DBNull)
                Params = "";

            object[] lc_params;

            // An array is passed through as it is. Any other value is wrapped in a one-element
            // array; for example, 5 becomes { 5 }.
            if (Params is object[])
            {
                lc_params = (object[])Params;
            }
            else
            {
                lc_params = new object[1] { Params };
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lc_params, ref OwnerData);
                // Params is reset to "" after the call, so the caller never gets back the array
                // the service may have changed through lc_params.
                Params = "";
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lc_params, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                // Here a timeout also leads to a reconnect and a single retry, the same as a
                // communication failure.
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lc_params, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lc_params;

            // The cast sits outside the try, so a value that is neither DBNull nor object[] throws
            // InvalidCastException to the caller without being wrapped.
            if ((Data is DBNull) == false)
            {
                lc_params = (object[])Data;
                
            }
            else
            {
                // A DBNull Data is sent as the one-element array { "" }, as in AS_GetRecords.
                lc_params = new object[1] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, lc_params);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lc_params);
            }
            catch (TimeoutException e)
            {
                // Unlike AS_GetRecords, a timeout here is not retried. It is reported with the
                // inactivity message, which asks the user to log in again.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_GetProviderNames()
        {
            
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The call takes no arguments, so the retry after the reconnect simply repeats it.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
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
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // OwnerData is passed by ref again, so the retry receives whatever value the
                // failed attempt left in it.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again, then sends the same row request once
                // more.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No retry happens here. A communication failure is reported with its own message, without
        /// a type name in front.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the saved values and replays the last login. A result of 1
        /// stops the retry with the server's error text. Any other result, including the 0 that
        /// ProgramLogin returns when its own call fails to communicate, lets the caller go on to
        /// its retry.
        /// </summary>
        private void InicializaServer()
        {
            
            // Set_Appserver aborts the old channel before it creates the new one.
            Set_Appserver(g_servidor, g_puerto);

            switch (ProgramLogin(g_data_in, out g_data_out, out g_Txterror))
            {

                case 1:

                    throw new COMException(g_Txterror);
            }

        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_servidor = valueA;
            g_puerto = valueB;
            // The saved values are reused by InicializaServer. Any earlier channel, often faulted
            // when this is a reconnect, is aborted before the new one replaces it.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<KBiPcediBD.ServiceReference.IBridgeService>(valueA,valueB).Channel;
        }

        /// <summary>
        /// g_data_in is saved before the remote call, so even a failed login can be replayed later.
        /// A communication failure or a timeout does not throw: the method returns 0, with
        /// p_data_out set to a boxed 0 and the exception message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] salida;
                // A p_data_in that is not an object[] throws InvalidCastException here. The final
                // catch turns it into a COMException that carries only the message.
                int resp = com.ProgramLogin((object[])p_data_in, out salida, out p_txtError);
                p_data_out = salida;
                
                return resp;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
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
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lc_params;

            // A DBNull input is sent as { "" }. Any other value is cast outside the try, so a
            // wrong type is not wrapped into a COMException.
            if (pDataIN is DBNull )
            {
                lc_params = new object[1] { "" };
            }
            else
            {
                lc_params = (object[])pDataIN;
            }

           try
            {
                object[] salida;
                int respuesta = com.Generic(lc_params, out salida);
                pDataOUT = salida;
                return respuesta;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect happens here. A communication failure is reported with the
                // inactivity text, exactly like a timeout.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From this method on, the type name and the text are separated by two spaces.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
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
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT1;

               
                // The cast sits inside the try, so a non-array pArrPrograma comes back as a
                // COMException whose text starts with System.InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out  pDataOUT1);
                pDataOUT = pDataOUT1;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The result is passed back as it is, and no reconnect is tried on any failure.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // A communication failure and a timeout give the same text, so a caller cannot
                // tell them apart.
                com.AsignaEmpresa((object[])pDataIN);
                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT1;
                int respuesta = com.EjecutarSQL((object[])pDataIN, out pDataOUT1,out pStError);
                pDataOUT = pDataOUT1;

                return respuesta;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again, then sends the same statement once more.
                // A failure during this retry is not caught by the catches below.
                InicializaServer();

                object[] pDataOUT1;
                int respuesta = com.EjecutarSQL((object[])pDataIN, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;

                return respuesta;
            }
            catch (TimeoutException e)
            {
                // The server may have run the statement before the timeout, so it is not sent
                // again.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region IDisposable Members

        void OnChannelFaulted(object sender,EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, and calling Close on it throws, so it
        /// is aborted instead. A channel in any other state gets an orderly Close.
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

    }

    /// <summary>
    /// Declares the non-AS_ members as a COM interface. Because the class uses AutoDual, every
    /// public method of the class, the AS_ ones included, is also exposed through its class
    /// interface.
    /// </summary>
    [Guid("0CB28E4B-0A6F-4f3a-A095-258AA34E297B")]
    [ComVisible(true)]
    public interface IKBiPcedi
    {

        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
    
}
