/*
 * Declares the COM-visible contract, pinned to a fixed GUID, for the login, generic-call,
 * server-date, output and SQL operations that KNmDbcon forwards to its service channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmDbconBD
{
    [ComVisible(true)]
    [Guid("DE33D70E-184D-4318-BF6F-5D63A41EC904")]
    public interface IKNmDbcon
    {
        /// <summary>
        /// Must be called before any other member, because the implementation creates its service
        /// channel here.
        /// </summary>
        void Set_Appserver(String valueA, String valueB);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }
}
