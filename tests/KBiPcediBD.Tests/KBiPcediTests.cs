namespace KBiPcediBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KBiPcediWCF;
    using Xunit;

    /// <summary>
    /// Each job of KBiPcedi called as its COM client calls it, against the server stand-in hosted
    /// on a free loopback port.
    /// </summary>
    public class KBiPcediTests : IDisposable
    {
        int g_puerto;
        ServiceHost g_host;
        KBiPcedi g_servidor = new KBiPcedi();
        /// <summary>
        /// Passed by ref to every AS_* call, so one box is shared across the calls of a test.
        /// </summary>
        object g_owner;

        public KBiPcediTests()
        {
            // Port 0 makes the OS choose a free port; the listener is stopped right away only so
            // that ServicioPuente.Abrir can bind the same number.
            var lc_escucha = new TcpListener(IPAddress.Loopback, 0);
            lc_escucha.Start();
            g_puerto = ((IPEndPoint)lc_escucha.LocalEndpoint).Port;
            lc_escucha.Stop();
            g_host = ServicioPuente.Abrir(g_puerto);
            // Set_Appserver runs after the host is open, and g_servidor already exists from its
            // field initializer.
            g_servidor.Set_Appserver("localhost", g_puerto.ToString());
        }

        public void Dispose()
        {
            // Demora is static, so without this reset a test that called Demorar would slow every
            // later test by 2 seconds a write.
            ServicioPuente.Demora = 0;
            // The client channel is closed before the host, while the host is still listening.
            g_servidor.Dispose();
            g_host.Close();
        }

        void Ingresar()
        {
            object lc_salida;
            string lc_error;
            Assert.Equal(0, g_servidor.ProgramLogin(new object[] { "ana", "clave" }, out lc_salida, out lc_error));
        }

        /// <summary>
        /// The stand-in stores each write at once but answers after the channel's timeout.
        /// </summary>
        void Demorar()
        {
            ServicioPuente.Demora = 2000;
            // Reads the private field named com by its name; if that field is renamed, GetField
            // returns null and this line throws NullReferenceException.
            var lc_canal = (IContextChannel)typeof(KBiPcedi).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g_servidor);
            lc_canal.OperationTimeout = TimeSpan.FromMilliseconds(500);
        }

        object Aplicar(string p_proveedor, string p_delta)
        {
            int lc_errores;
            return g_servidor.AS_ApplyUpdates(p_proveedor, p_delta, 0, out lc_errores, ref g_owner);
        }

        string Leer(string p_proveedor, string p_texto)
        {
            int lc_cuenta;
            object lc_params = DBNull.Value;
            return (string)g_servidor.AS_GetRecords(p_proveedor, -1, out lc_cuenta, 0, p_texto, ref lc_params, ref g_owner);
        }

        [Fact]
        public void Conectar_LlegaAlServidorYSinIngresoDevuelveSuFalla()
        {
            var lc_error = Assert.Throws<COMException>(() => g_servidor.BuscarFechaServidor());
            Assert.Contains("Sesión no iniciada", lc_error.Message);
        }

        [Fact]
        public void ProgramLogin_DevuelveLaRespuestaDelServidor()
        {
            object lc_salida;
            string lc_error;
            Assert.Equal(1, g_servidor.ProgramLogin(new object[] { "ana", "" }, out lc_salida, out lc_error));
            Assert.Equal("Usuario o clave vacíos", lc_error);
            Assert.Equal(0, g_servidor.ProgramLogin(new object[] { "ana", "clave" }, out lc_salida, out lc_error));
            Assert.Equal(new object[] { "ana" }, (object[])lc_salida);
        }

        [Fact]
        public void AS_GetRecords_EnviaDBNullYNullComoVaciosYDevuelveParamsVacio()
        {
            Ingresar();
            Aplicar("LECTURA", "1;Ana\n2;Luis");
            int lc_cuenta;
            object lc_params = DBNull.Value;
            Assert.Equal("1;Ana\n2;Luis", g_servidor.AS_GetRecords("LECTURA", -1, out lc_cuenta, 0, null, ref lc_params, ref g_owner));
            Assert.Equal(2, lc_cuenta);
            Assert.Equal("", lc_params);
            lc_params = "uno";
            // Count 1 with filter "Luis" keeps only the second record, and the non-empty Params
            // "uno" is accepted.
            Assert.Equal("2;Luis", g_servidor.AS_GetRecords("LECTURA", 1, out lc_cuenta, 0, "Luis", ref lc_params, ref g_owner));
        }

        [Fact]
        public void AS_ApplyUpdates_RespuestaNulaLlegaComoDBNull()
        {
            Ingresar();
            int lc_errores;
            Assert.Equal(DBNull.Value, g_servidor.AS_ApplyUpdates("CAMBIOS", "1;Ana", 0, out lc_errores, ref g_owner));
            Assert.Equal(0, lc_errores);
            Assert.Equal("1;Ana", Leer("CAMBIOS", ""));
            Demorar();
            // The write times out on the client side, but the next read shows it was stored
            // anyway.
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => Aplicar("CAMBIOS", "2;Luis")).Message);
            Assert.Equal("1;Ana\n2;Luis", Leer("CAMBIOS", ""));
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams()
        {
            Ingresar();
            Aplicar("NOMBRES", "a\nb");
            Assert.Contains("NOMBRES", ((string)g_servidor.AS_GetProviderNames()).Split('\n'));
            Assert.Equal(2, g_servidor.AS_GetParams("NOMBRES", ref g_owner));
        }

        [Fact]
        public void AS_DataRequest_EnviaDBNullComoVacio()
        {
            Ingresar();
            // DBNull data must arrive as an empty list, which joins to "".
            Assert.Equal("", g_servidor.AS_DataRequest("X", DBNull.Value));
            Assert.Equal("a,b", g_servidor.AS_DataRequest("X", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            Ingresar();
            Aplicar("FILAS", "1;Ana\n2;Luis");
            // The row argument is matched as a prefix, so "2;" finds "2;Luis".
            Assert.Equal("2;Luis", g_servidor.AS_RowRequest("FILAS", "2;", 0, ref g_owner));
        }

        [Fact]
        public void AS_Execute_EjecutaElComandoDelProveedor()
        {
            Ingresar();
            Aplicar("BORRAR", "1;Ana\n2;Luis\n3;Ana");
            object lc_params = null;
            g_servidor.AS_Execute("BORRAR", "Ana", ref lc_params, ref g_owner);
            Assert.Equal(2, lc_params);
            Assert.Equal("2;Luis", Leer("BORRAR", ""));
        }

        [Fact]
        public void Generic_EnviaDBNullComoVacioYAsignaEmpresa()
        {
            Ingresar();
            g_servidor.AsignaEmpresa(new object[] { "ACME" });
            object lc_salida;
            Assert.Equal(1, g_servidor.Generic(DBNull.Value, out lc_salida));
            Assert.Equal(new object[] { "ana", "ACME", "" }, (object[])lc_salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFecha()
        {
            Ingresar();
            Assert.InRange(g_servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalida()
        {
            Ingresar();
            // SALIDAS is a fixed provider name shared by all tests, so g_puerto in the value keeps
            // this test's record distinct.
            g_servidor.ActualizarSalidas("PRG" + g_puerto);
            Assert.Equal("PRG" + g_puerto, Leer("SALIDAS", "PRG" + g_puerto));
        }

        [Fact]
        public void GenerarRMT_DevuelveLaCuentaDelServidor()
        {
            Ingresar();
            int lc_cuenta = g_servidor.GenerarRMT(new object[] { "r", g_puerto.ToString() });
            Assert.Equal("r," + g_puerto, Leer("RMT", "r," + g_puerto));
            Assert.Equal(Leer("RMT", "").Split('\n').Length, lc_cuenta);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLasRutas()
        {
            Ingresar();
            object lc_salida;
            g_servidor.BuscarPathProgramaArreglo(new object[] { "nomina", "rmt" }, "-a", "U", "ana", out lc_salida);
            // Each program name becomes "programas/<name>.exe " followed by the parameters.
            Assert.Equal(new object[] { "programas/nomina.exe -a", "programas/rmt.exe -a" }, (object[])lc_salida);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLaRespuestaDelServidor()
        {
            Ingresar();
            object lc_salida;
            string lc_error;
            Assert.Equal(0, g_servidor.EjecutarSQL(new object[] { "UPDATE t SET a = 1" }, out lc_salida, out lc_error));
            Assert.Equal(new object[] { "UPDATE t SET a = 1" }, (object[])lc_salida);
            Assert.Equal(1, g_servidor.EjecutarSQL(new object[] { "" }, out lc_salida, out lc_error));
            Assert.Equal("Sentencia vacía", lc_error);
            Demorar();
            // The statement times out as in AS_ApplyUpdates, and g_puerto makes the stored SQL
            // record unique among tests.
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => g_servidor.EjecutarSQL(new object[] { "INSERT " + g_puerto }, out lc_salida, out lc_error)).Message);
            Assert.Equal("INSERT " + g_puerto, Leer("SQL", "INSERT " + g_puerto));
        }

        [Fact]
        public void Reconectar_TrasPerderLaConexionIngresaDeNuevoYLee()
        {
            Ingresar();
            Aplicar("RECONEXION", "1;Ana");
            // Reopening on the same port starts new sessions with no user, while the static
            // providers keep "1;Ana".
            g_host.Close();
            g_host = ServicioPuente.Abrir(g_puerto);
            // No Ingresar runs after the restart, so this read succeeds only if KBiPcedi
            // reconnects and logs in again by itself.
            Assert.Equal("1;Ana", Leer("RECONEXION", ""));
        }

        [Fact]
        public void Errores_LleganComoCOMExceptionConElTextoQueArmaElCodigo()
        {
            Ingresar();
            Assert.Equal("Proveedor desconocido: NINGUNO", Assert.Throws<COMException>(() => g_servidor.AS_GetParams("NINGUNO", ref g_owner)).Message);
            object lc_salida;
            string lc_error;
            // A plain string where an object array is expected must surface as an
            // InvalidCastException whose text begins with the type name and two spaces.
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => g_servidor.EjecutarSQL("SELECT 1", out lc_salida, out lc_error)).Message);
            // An instance never given Set_Appserver has no channel, and the call must fail as a
            // COMException rather than a raw exception.
            Assert.StartsWith("System.NullReferenceException", Assert.Throws<COMException>(() => new KBiPcedi().AS_GetProviderNames()).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            g_servidor.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => g_servidor.BuscarFechaServidor()).Message);
            // Disposing an instance that never connected must not throw.
            new KBiPcedi().Dispose();
        }
    }
}
