using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using Midas;
using ComBridge.ServiceReference;

namespace ComBridge
{
    /// <summary>
    /// COM-visible bridge that forwards each call to the service channel and turns service errors
    /// into COMException. AutoDual exposes the class's own dispatch interface as well, so any
    /// change to its public member order or signatures changes that interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("87E206EF-D1B0-46FE-82C8-B4122DA233DE")]
    [ProgId("KSlArxccBD.KSlArxcc"),
    ClassInterface(ClassInterfaceType.AutoDual)]
    public class AppServerBridge : IAppServerBridge, IAppServer, IDisposable
    {
        /// <summary>
        /// User-facing text appended to the exception type name when a call times out or, in the
        /// later methods and AS_ApplyUpdates, when the connection fails.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// Session channel created by Set_Appserver; it stays null until that method runs, so every
        /// call before it fails with a null reference and is reported as a COMException.
        /// </summary>
        private IAppServerContract com;

        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can log in again with the same
        /// data after a reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint arguments kept by Set_Appserver so that InicializaServer can rebuild the
        /// channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        public AppServerBridge()
        {
           
         } 
         /// <summary>
         /// Rebuilds the channel and logs in again with the stored arguments. It relies on
         /// Set_Appserver and ProgramLogin having run once before; otherwise the stored values are
         /// null. A login result of 1 is raised as a COMException carrying the server's error text.
         /// </summary>
         private void InicializaServer()
         {
            Set_Appserver(g_valueA, g_valueB);
            // The contract requires a session, so a new channel has no login state until this call
            // runs.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
         }

        public void Set_Appserver(string valueA,string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The earlier channel is aborted, not closed, because Close on a faulted channel throws.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            var serviceWrapper = new ServiceWrapper<IAppServerContract>(valueA, valueB);
            com = serviceWrapper.Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; any other
        /// state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com!= null)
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

        /// <summary>
        /// Data-provider update call. A communication failure or timeout triggers one reconnect. The
        /// delta is sent again only when the channel had already faulted, so it never reached the
        /// server; otherwise it may have been applied, and a COMException is raised. A failure
        /// during the retry is not caught here.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {            
            object Result;
            try
            {            
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                
                // A null result is returned to COM as DBNull.
                if (Result == null)
                {
                     return System.DBNull.Value;
                }
                else
                {
                    return Result;
                }
                
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationObjectFaultedException)
            {
                InicializaServer();
                // ErrorCount and OwnerData are assigned again by the retried call.
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Result == null)
                {
                     return System.DBNull.Value;
                }
                else
                {
                    return Result;
                }                
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// CommandText and Params are normalised before the call because the contract needs a
        /// string and an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if(CommandText == null)
            {
                CommandText = "";
            }

            // A COM null becomes an empty string, which the next step wraps as a one-element
            // array.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] LsParams;

            if (Params is object[] && !(Params is DBNull))
            {
                LsParams = (object[])Params;
            }
            else
            {
                // A single non-array value is sent as a one-element array. For example, 5 becomes
                // { 5 }.
                LsParams = new object[1];
                LsParams[0] = Params;
            }

            object Result;

            try
            {
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LsParams, ref OwnerData);

                // Params is reset to an empty string after the call. The array the server returns
                // through LsParams is never copied back to the caller.
                Params = "";
                
                return Result;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LsParams, ref OwnerData);

                Params = "";
                
                return Result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LsParams, ref OwnerData);
               
                Params = "";
                
                return Result;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A DBNull argument is sent as { "" }. Any other value must be an object array, or the
        /// cast throws and the error is reported as a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] LsParams;
            if (!(Data is DBNull))
            {
                LsParams = (object[])Data;
            }
            else
            {
                LsParams = new object[1];
                LsParams[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, LsParams);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, LsParams);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No reconnect is attempted here; a communication failure is passed straight to COM.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }

            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Stores the login input for later re-logins before casting it, so a value that fails the
        /// cast is still stored. Transport failures and timeouts are not thrown. They return 0 with
        /// the message in p_txtError and p_data_out set to 0.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] p_data_out_local;

            try
            {
                g_data_in = p_data_in;
                object[] ldatain = (object[])p_data_in;
                    int iReturn = com.ProgramLogin(ldatain, out p_data_out_local, out p_txtError);
                    p_data_out = p_data_out_local;
                    return iReturn;

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] LsDataIN;
            // DBNull input is sent as { "" }, the same as in AS_DataRequest.
            if (pDataIN is DBNull)
            {
                LsDataIN = new object[1];
                LsDataIN[0] = "";
            }
            else
            {
                LsDataIN = (object[])pDataIN;
            }
           
            object[] LsDataOUT;
            
            try
            {
                int iReturn = com.Generic(LsDataIN, out LsDataOUT);
                pDataOUT = LsDataOUT;
                return iReturn;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
            try
            {
                object[] LsDataOUT;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out LsDataOUT);
                pDataOUT = LsDataOUT;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN) 
        {
            try 
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A communication failure or timeout triggers one reconnect. The statement is sent again
        /// only when the channel had already faulted, so it never reached the server; otherwise it
        /// may have run before its reply was lost, and a COMException is raised.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)  
        {
            try
            {

                object[] LsDataOUT;
                
                int iReturn = com.EjecutarSQL((object[])pDataIN, out LsDataOUT, out pStError);
                pDataOUT = LsDataOUT;
                return iReturn;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationObjectFaultedException)
            {
                InicializaServer();
                object[] LsDataOUT;
                
                int iReturn = com.EjecutarSQL((object[])pDataIN, out LsDataOUT, out pStError);
                pDataOUT = LsDataOUT;
                return iReturn;
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
