using System;
using System.Runtime.InteropServices;

namespace ComBridge
{
    /// <summary>
    /// COM interface for the login and program calls. The data-provider calls are exposed through
    /// IAppServer. Changing member order or signatures breaks existing COM clients.
    /// </summary>
    [ComVisible(true),
    Guid("F52619D0-CFB9-4FC9-8ECD-668C1433BA7C")]
    public interface IAppServerBridge
    {
        /// <summary>
        /// Must be called before any other member; it creates the service channel.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);           
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);       
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
