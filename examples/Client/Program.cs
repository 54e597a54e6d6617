// Does the COM client's part: creates KNmParfs by its ProgId, logs in, makes one call of each
// kind through its COM interfaces, prints what comes back and ends with Dispose.
// mono Client.exe host:port service user password sql
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using KNmParfsBD;
using Midas;

namespace Client
{
    class Program
    {
        static void Main(string[] args)
        {
            object parfs = Interaction.CreateObject("KNmParfsBD.KNmParfs");
            IKNmParfs cliente = (IKNmParfs)parfs;
            IAppServer proveedores = (IAppServer)parfs;
            try
            {
                cliente.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int login = cliente.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: {0} {1}", login, error);
                if (login != 0)
                    return;
                Console.WriteLine("BuscarFechaServidor: {0}", cliente.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: {0}", proveedores.AS_GetProviderNames());
                int recsOut;
                object param = DBNull.Value;
                object ownerData = "";
                object records = proveedores.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, null, ref param, ref ownerData);
                Console.WriteLine("AS_GetRecords: {0} ({1} registros)", records, recsOut);
                int sql = cliente.EjecutarSQL(new object[] { args[4] }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: {0} {1} {2}", sql, ((object[])dataOut)[0], error);
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: {0}", ex.Message);
            }
            finally
            {
                ((IDisposable)parfs).Dispose();
            }
        }
    }
}
