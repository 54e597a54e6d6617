/*
 * Declares the COM-visible contract, fixed by its Guid, that KNmParfs implements. Parameters are
 * typed object so COM callers can pass variant arrays, which the implementation casts to object[].
 */
using System;
using System.Runtime.InteropServices;

namespace KNmParfsBD
{
    [ComVisible(true)]
    [Guid("4CB5AA1F-92A5-4679-A80E-549C6FC32003")]
    public interface IKNmParfs
    {
        /// <summary>
        /// Must be called before any other member, because each of them goes through the channel
        /// this call creates.
        /// </summary>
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
