/*
 * Declares the COM-visible contract for the client proxy: the caller sets the endpoint, logs in,
 * and then makes calls that pass loosely typed COM values to the remote service.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;

namespace KNmRedanBD
{
    [ComVisible(true)]
    [Guid("010A36A5-2429-470A-B36E-B3682C7CB2E5")]
    public interface IKNmRedan
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that all the
        /// others use.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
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
