/*
 * Declares the COM-visible contract, with a fixed GUID, that KRlPurem implements. COM clients
 * reach the login, generic request, server date, SQL and related operations through it, passing
 * object parameters, which COM sees as variants, and getting results back through out arguments.
 */
using System;
using System.Runtime.InteropServices;
namespace KRlPuremBD
{
    [ComVisible(true)]
    [Guid("E37066A3-424D-41AE-A193-E33639BBBF9B")]
    public interface IKRlPurem
    {
        void Set_Appserver(string valueA, string valueB);
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
