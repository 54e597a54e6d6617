/*
 * Runs the KNmParfs library against KNmParfsService hosted in the same process, checking both what
 * comes back and what the service prints of each call. Servidor opens the host once for the whole
 * class and sends the console into Log, so asserts on Log see the service's Registrar lines.
 * Reiniciar drops every session and empties Log, which is how these tests lose a session on
 * purpose. Each test builds its own KNmParfs, points it at ValueA and ValueB with Set_Appserver,
 * usually logs in through Conectar, and ends with Dispose.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmParfsBD;
using Xunit;

namespace KNmParfsBD.Tests
{
    /// <summary>
    /// The stand-in server's service hosted in-process on a port of the tests' own, with what it
    /// prints of each call kept in Log.
    /// </summary>
    public class Servidor : IDisposable
    {
        public const string ValueA = "localhost:8744";
        public const string ValueB = "KNmParfsWCF";
        private readonly StringWriter log = new StringWriter();
        private ServiceHost host;

        public Servidor()
        {
            // The service prints from WCF's threads, so the writer is wrapped in a synchronized
            // one; this replaces the process's console output while the tests run.
            Console.SetOut(TextWriter.Synchronized(log));
            host = KNmParfsService.Abrir(ValueA, ValueB);
        }

        public string Log
        {
            get { return log.ToString(); }
        }

        /// <summary>
        /// Drops every session: the host goes away and comes back on the same address. It is closed,
        /// not aborted: Mono's ServiceHost.Abort races its own listener and can crash the process.
        /// </summary>
        public void Reiniciar()
        {
            host.Close();
            host = KNmParfsService.Abrir(ValueA, ValueB);
            // Emptied once the new host is open, so later Contains or DoesNotContain checks see
            // only calls made after the restart, such as the client's own re-login.
            log.GetStringBuilder().Clear();
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    /// <summary>
    /// xUnit makes one Servidor for all tests of this class, so every test talks to the same host
    /// and shares its Log.
    /// </summary>
    public class KNmParfsTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;

        public KNmParfsTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Returns the client even when the login fails, leaving its code in login; the password is
        /// always "clave".
        /// </summary>
        private KNmParfs Conectar(string usuario, out int login)
        {
            KNmParfs parfs = new KNmParfs();
            parfs.Set_Appserver(Servidor.ValueA, Servidor.ValueB);
            object dataOut;
            string error;
            login = parfs.ProgramLogin(new object[] { usuario, "clave" }, out dataOut, out error);
            return parfs;
        }

        [Fact]
        public void ConectaLogueaBuscaFechaYCierra()
        {
            KNmParfs parfs = new KNmParfs();
            parfs.Set_Appserver(Servidor.ValueA, Servidor.ValueB);
            object dataOut;
            string error;
            // The service refuses an empty user with code 1 and this text, and a second login on
            // the same object then succeeds.
            Assert.Equal(1, parfs.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario o clave invalidos", error);
            Assert.Equal(0, parfs.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.InRange(parfs.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            parfs.Dispose();
            Assert.Throws<COMException>(() => parfs.BuscarFechaServidor());
        }

        [Fact]
        public void LlamadasLleganAlServidorConLoQuePasaElCliente()
        {
            int login;
            KNmParfs parfs = Conectar("ana", out login);
            object dataOut;
            string error;
            // Generic on the service echoes pDataIN, so {""} shows the client turns DBNull.Value
            // into a one-element array holding an empty string.
            Assert.Equal(0, parfs.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            parfs.ActualizarSalidas("P01");
            Assert.Contains("ActualizarSalidas: \"P01\"", servidor.Log);
            parfs.BuscarPathProgramaArreglo(new object[] { "P01" }, "par", "U", "001", out dataOut);
            Assert.Equal(new object[] { "P01", "par", "U", "001" }, dataOut);
            Assert.Equal(3, parfs.GenerarRMT(new object[] { 1, 2, 3 }));
            parfs.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal(0, parfs.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            // The bracket holds the session's user and company, set by Conectar's login and by
            // AsignaEmpresa, so every call of this object ran in one session.
            Assert.Contains("[ana/E01] EjecutarSQL", servidor.Log);
            parfs.Dispose();
        }

        [Fact]
        public void ProveedoresNormalizanLoQueEnvian()
        {
            int login;
            KNmParfs parfs = Conectar("ana", out login);
            Assert.Equal("dspEmpleados,dspEmpresas", parfs.AS_GetProviderNames());
            int recsOut;
            object param = DBNull.Value;
            object ownerData = "od";
            // Texto quotes strings, so "" shows the null CommandText arrives as an empty string,
            // and {""} shows DBNull params arrive as {""}; the ref param comes back as "".
            Assert.Equal("dspEmpleados: \"\" {\"\"}", parfs.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, null, ref param, ref ownerData));
            Assert.Equal("", param);
            param = 5;
            // The single value 5 reaches the service as a one-element array: Texto gives {5} and
            // RecsOut, that array's length, is 1.
            Assert.Equal("dspEmpleados: \"SELECT\" {5}", parfs.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, "SELECT", ref param, ref ownerData));
            Assert.Equal(1, recsOut);
            param = new object[] { 1, 2 };
            parfs.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, "", ref param, ref ownerData);
            Assert.Equal(2, recsOut);
            int errorCount;
            // The service returns null here, which the client is expected to hand back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, parfs.AS_ApplyUpdates("dspEmpleados", "delta", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("{\"\"}", parfs.AS_DataRequest("dspEmpleados", DBNull.Value));
            Assert.Equal("od", parfs.AS_GetParams("dspEmpleados", ref ownerData));
            Assert.Equal("fila", parfs.AS_RowRequest("dspEmpleados", "fila", 1, ref ownerData));
            param = "p";
            parfs.AS_Execute("dspEmpleados", "UPDATE", ref param, ref ownerData);
            Assert.Contains("AS_Execute: \"dspEmpleados\", \"UPDATE\", \"p\", \"od\"", servidor.Log);
            parfs.Dispose();
        }

        [Fact]
        public void SesionCaidaSeReconstruyeDondeElCodigoLoDice()
        {
            int login;
            KNmParfs parfs = Conectar("ana", out login);
            object dataOut;
            string error;
            // Drops the session this object holds, so its next call fails.
            servidor.Reiniciar();
            // Mono's channel reports the dropped session as a timeout: the statement may have run,
            // so the session is rebuilt but the statement is not sent again.
            COMException ex = Assert.Throws<COMException>(() => parfs.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            // The client logged in again with the user and password given in Conectar.
            Assert.Contains("ProgramLogin: {\"ana\", \"clave\"}", servidor.Log);
            Assert.DoesNotContain("EjecutarSQL", servidor.Log);
            Assert.Equal(0, parfs.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            servidor.Reiniciar();
            int recsOut;
            object param = "x";
            object ownerData = "";
            // This time the call gives its result after the restart, so the client rebuilt the
            // session and sent AS_GetRecords again.
            Assert.Equal("dsp: \"\" {\"x\"}", parfs.AS_GetRecords("dsp", -1, out recsOut, 0, "", ref param, ref ownerData));
            servidor.Reiniciar();
            int errorCount;
            // AS_ApplyUpdates is not sent again after the rebuild: the service never sees it, and
            // only the next call goes through.
            Assert.Throws<COMException>(() => parfs.AS_ApplyUpdates("dsp", "delta", 0, out errorCount, ref ownerData));
            Assert.DoesNotContain("AS_ApplyUpdates", servidor.Log);
            Assert.Equal(DBNull.Value, parfs.AS_ApplyUpdates("dsp", "delta", 0, out errorCount, ref ownerData));
            servidor.Reiniciar();
            ex = Assert.Throws<COMException>(() => parfs.AS_DataRequest("dsp", DBNull.Value));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            parfs.Dispose();
            parfs = Conectar("ana", out login);
            servidor.Reiniciar();
            // After a fresh login and another restart, AS_Execute fails with no ProgramLogin
            // reaching the service, so this call does not rebuild the session.
            Assert.Throws<COMException>(() => parfs.AS_Execute("dsp", "UPDATE", ref param, ref ownerData));
            Assert.DoesNotContain("ProgramLogin", servidor.Log);
            parfs.Dispose();
        }

        [Fact]
        public void LoginRepetidoQueDevuelveUnoLevantaSuError()
        {
            int login;
            KNmParfs parfs = Conectar("", out login);
            Assert.Equal(1, login);
            servidor.Reiniciar();
            object dataOut;
            string error;
            // The re-login after the restart also gets 1, and the client raises the service's
            // error text as the COMException message.
            COMException ex = Assert.Throws<COMException>(() => parfs.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal("Usuario o clave invalidos", ex.Message);
            parfs.Dispose();
        }

        [Fact]
        public void FallaDelServidorLlegaConSuRazon()
        {
            KNmParfs parfs = new KNmParfs();
            parfs.Set_Appserver(Servidor.ValueA, Servidor.ValueB);
            object dataOut;
            // Without a login the service throws a FaultException, whose text must arrive
            // unchanged as the message.
            COMException ex = Assert.Throws<COMException>(() => parfs.Generic(new object[] { "a" }, out dataOut));
            Assert.Equal("Sesion sin login: Generic rechazado", ex.Message);
            parfs.Dispose();
        }
    }
}
