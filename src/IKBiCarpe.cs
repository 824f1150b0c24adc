/*
 * Declares the COM-visible contract that native clients bind to by GUID; its members mirror
 * service operations but take loosely typed object arguments.
 */
using System;

using System.Windows;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KBiCarpeBD.ServiceReference;

namespace KBiCarpeBD
{
    [ComVisible(true)]
    [Guid("09C8AF39-260F-410F-815A-ABF085B14ACC")]
    public interface IKBiCarpe
    {
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// The implementation returns 0 and fills p_txtError instead of throwing when the
        /// connection fails or times out.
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
}
