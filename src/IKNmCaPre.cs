/*
 * Declares the COM-visible interface, under a fixed GUID, listing the service operations KNmCaPre
 * offers to COM clients besides the Midas IAppServer methods.
 */
using System;
using System.Runtime.InteropServices;
using KNmCaPreBD.ServiceReference;

namespace KNmCaPreBD
{
    [GuidAttribute("902C2CA0-DFF8-4A10-B2F6-35948BEF3CCD")]
    [ComVisible(true)]
    public interface IKNmCaPre
    {
        /// <summary>
        /// Must be called before any other member, because it builds the channel the others forward
        /// to.
        /// </summary>
        void Set_Appserver(string address, string service);
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
