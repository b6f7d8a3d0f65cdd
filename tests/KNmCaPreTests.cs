using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmCaPreBD;
using Xunit;

namespace KNmCaPreBD.Tests
{
    /// <summary>
    /// Drives KNmCaPre as the COM host does, against the stand-in server hosted in this process.
    /// </summary>
    public class KNmCaPreTests : IDisposable
    {
        private readonly string address;
        /// <summary>
        /// Not readonly, because Reiniciar replaces the host with a new one on the same address.
        /// </summary>
        private ServiceHost host;
        private readonly KNmCaPre cliente = new KNmCaPre();
        /// <summary>
        /// Shared by the helper methods so that ref and out values persist between calls. Tests can
        /// then assert what a call wrote back, for example parametros after Registros.
        /// </summary>
        private object owner, parametros = DBNull.Value, salida;
        private string error;
        private int leidas;

        public KNmCaPreTests()
        {
            // Binding port 0 makes the OS choose a free port. That port is read back and released,
            // and the host then opens on it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            address = "localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // The host is opened before the client is pointed at the same address and service
            // name.
            host = KNmCaPreService.Abrir(address, "KNmCaPre");
            cliente.Set_Appserver(address, "KNmCaPre");
        }

        public void Dispose()
        {
            // Abort ends the host without waiting for open sessions to close.
            host.Abort();
        }

        private int Login(string clave)
        {
            return cliente.ProgramLogin(new object[] { "ana", clave }, out salida, out error);
        }

        private void Reiniciar()
        {
            host.Close();
            host = KNmCaPreService.Abrir(address, "KNmCaPre");
        }

        /// <summary>
        /// A count of -1 and a null command text read every row of the provider. The row count is
        /// left in leidas.
        /// </summary>
        private object[] Registros(string proveedor)
        {
            return (object[])cliente.AS_GetRecords(proveedor, -1, out leidas, 0, null, ref parametros, ref owner);
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrServerError()
        {
            // The user is present but the password is empty, so the server answers with return
            // code 1 and the text Falta la clave.
            Assert.Equal(1, Login(""));
            Assert.Equal("Falta la clave", error);
            Assert.Equal(0, Login("clave"));
            Assert.Equal("ana", ((object[])salida)[0]);
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecords_GivesRowsBack()
        {
            Login("clave");
            object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Aplicar", filas, 0, out int errores, ref owner));
            parametros = new object[] { "filtro" };
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, Registros("Aplicar"));
            Assert.Equal(2, leidas);
            // The assertion shows that the Params array sent by ref comes back replaced by an
            // empty string.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void ProviderCalls_ReachTheServer()
        {
            Login("clave");
            cliente.AS_ApplyUpdates("Proveedor", new object[] { new object[] { 7, "Eva" } }, 0, out int errores, ref owner);
            Assert.Contains("Proveedor", (object[])cliente.AS_GetProviderNames());
            Assert.Equal(new object[] { "Proveedor", 1 }, cliente.AS_GetParams("Proveedor", ref owner));
            Assert.Equal(new object[] { 7, "Eva" }, cliente.AS_RowRequest("Proveedor", new object[] { 7 }, 0, ref owner));
            object valores = new object[] { "T" };
            cliente.AS_Execute("Proveedor", "DELETE FROM T", ref valores, ref owner);
            // The command stored by AS_Execute is appended after the row {7, Eva}, so it sits at
            // index 1.
            Assert.Equal(new object[] { "DELETE FROM T" }, Registros("Proveedor")[1]);
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("Proveedor", DBNull.Value));
        }

        [Fact]
        public void OtherCalls_ReachTheServer()
        {
            Login("clave");
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            cliente.ActualizarSalidas("PRG01");
            Assert.Contains(new object[] { "PRG01" }, Registros("ActualizarSalidas"));
            cliente.BuscarPathProgramaArreglo(new object[] { "Nomina" }, "/p", "A", "ana", out salida);
            Assert.Equal(new object[] { "Nomina.exe /p" }, salida);
            int rmt = cliente.GenerarRMT(new object[] { "RMT" });
            // The server returns the provider's row count after each insert, so a second call
            // gives exactly one more than the first.
            Assert.Equal(rmt + 1, cliente.GenerarRMT(new object[] { "RMT" }));
            cliente.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Contains(new object[] { "EMP01" }, Registros("AsignaEmpresa"));
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "UPDATE T SET A = 1" }, out salida, out error));
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("La sentencia SQL está vacía", error);
        }

        [Fact]
        public void DroppedChannel_IsRebuiltAndLoginRepeated()
        {
            Login("clave");
            Reiniciar();
            // A read after the restart succeeds, because the client rebuilds the channel and
            // repeats the login.
            Assert.Empty(Registros("SinFilas"));
            // An update is not sent again after the rebuild: the server may already have applied it.
            Reiniciar();
            // The first attempt fails, and the assertion on the next line shows that a fresh call
            // then succeeds on the rebuilt channel.
            Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "UPDATE T SET A = 2" }, out salida, out error));
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "UPDATE T SET A = 2" }, out salida, out error));
            Reiniciar();
            Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("Reenvio", new object[] { new object[] { 3 } }, 0, out int errores, ref owner));
            // Nothing was stored, which shows the failed update was not replayed.
            Assert.Empty(Registros("Reenvio"));
            Reiniciar();
            Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out salida));
            object valores = "T";
            // Both Generic and AS_Execute are asserted to raise rather than be retried.
            Assert.Throws<COMException>(() => cliente.AS_Execute("Proveedor", "DELETE FROM T", ref valores, ref owner));
        }

        [Fact]
        public void RepeatedLoginThatFails_RaisesServerText()
        {
            Login("");
            Reiniciar();
            // The login that failed earlier is repeated after the restart. The exception carries
            // the server's text from that failed login.
            Assert.Equal("Falta la clave", Assert.Throws<COMException>(() => Registros("SinFilas")).Message);
        }

        [Fact]
        public void CallWithoutLogin_RaisesServerTextAlone()
        {
            COMException ex = Assert.Throws<COMException>(() => cliente.AS_GetProviderNames());
            // The message is exactly the fault text, with nothing added by the client.
            Assert.Equal("No hay una sesión iniciada, ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login("clave");
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
