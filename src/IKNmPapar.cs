/*
 * Declares the COM-visible interface, with a fixed GUID, that KNmPapar implements. Set_Appserver
 * sets up the service channel. The remaining members take loosely typed Object arguments, which
 * the implementation forwards to service operations of the same names.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPaparBD
{
    [ComVisible(true)]
    [Guid("B1B26C89-4B51-4641-8023-18ECCF23C757")]
    public interface IKNmPapar
    {
        #region "Misid AppServer"
        void Set_Appserver(string valueA, string valueB);
        #endregion
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
