/*
 * COM-visible contract, under a fixed GUID, for the program-level calls a COM client makes on this
 * proxy. Set_Appserver has to come first, because the implementation has no channel until it runs
 * and every other call uses that channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KGnProgrBD
{
    [ComVisible(true), Guid("DA30C4AA-106A-488C-BCBE-1C628017F75F")]
    public interface IKGnProgr
    {
        void Set_Appserver(String valueA, String valueB);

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
