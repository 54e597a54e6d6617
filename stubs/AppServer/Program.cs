// Stand-in: the application server on the other side of IKNmParfsWCF, which can't be had here.
// A plain console host of the contract over net.tcp on this machine, whose answers are computed
// from what each session receives, so that the library's code runs.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmParfsBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmParfsService : IKNmParfsWCF
    {
        static readonly string[] Proveedores = { "dspEmpleados", "dspEmpresas" };
        private string usuario;
        private string empresa;

        /// <summary>
        /// Hosts the service on net.tcp://{valueA}/{valueB}, the address the library's
        /// Set_Appserver(valueA, valueB) reaches.
        /// </summary>
        public static ServiceHost Abrir(string valueA, string valueB)
        {
            ServiceHost host = new ServiceHost(typeof(KNmParfsService));
            host.AddServiceEndpoint(typeof(IKNmParfsWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + "/" + valueB);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            string valueA = args.Length > 0 ? args[0] : "localhost:8733";
            string valueB = args.Length > 1 ? args[1] : "KNmParfsWCF";
            Abrir(valueA, valueB);
            Console.WriteLine("Escuchando en net.tcp://{0}/{1}", valueA, valueB);
            Thread.Sleep(Timeout.Infinite);
        }

        static string Texto(object valor)
        {
            object[] arr = valor as object[];
            if (arr != null)
                return "{" + string.Join(", ", arr.Select(Texto)) + "}";
            return valor is string ? "\"" + valor + "\"" : Convert.ToString(valor);
        }

        /// <summary>
        /// Prints the call with the session's user and company; calls other than the login and the
        /// date are refused on a session that has not logged in.
        /// </summary>
        private void Registrar(string operacion, bool requiereLogin, params object[] valores)
        {
            Console.WriteLine("[{0}/{1}] {2}: {3}", usuario, empresa, operacion, string.Join(", ", valores.Select(Texto)));
            if (requiereLogin && usuario == null)
                throw new FaultException("Sesion sin login: " + operacion + " rechazado");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", false, (object)pDataIN);
            string user = (pDataIN != null && pDataIN.Length > 0) ? Convert.ToString(pDataIN[0]) : "";
            if (user == "")
            {
                pDataOUT = null;
                pStError = "Usuario o clave invalidos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor", false);
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", true, (object)pDataIN);
            pDataOUT = pDataIN;
            return 0;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", true, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", true, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", true, (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", true, (object)pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", true, (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", true, ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", true, ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return ProviderName + ": " + Texto(CommandText) + " " + Texto(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", true, ProviderName, Data);
            return Texto(Data);
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames", true);
            return string.Join(",", Proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", true, ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", true, ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", true, ProviderName, CommandText, Params, OwnerData);
        }
    }
}
