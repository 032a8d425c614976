/*
 * Declares the COM-visible interface with a fixed GUID through which KBiTiptr exposes its members
 * beyond IAppServer. Each member except Set_Appserver mirrors an IKBiTiptrWCF operation, taking
 * object where the service takes object[].
 */
using System;
using System.Runtime.InteropServices;

namespace KBiTiptrBD
{
    [Guid("E9395078-F241-4059-A2D6-D6560B99B88C")]
    [ComVisible(true)]
    public interface IKBiTiptr
    {
        /// <summary>
        /// In KBiTiptr this opens the channel that every other member calls through, so it has to
        /// run first.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        #region miembros
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion
    }
}
