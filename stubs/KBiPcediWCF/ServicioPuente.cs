// Stand-in for the application server: it is not that server. It serves the IBridgeService
// contract over net.tcp so that KBiPcedi's calls run, and answers from what arrived.
namespace KBiPcediWCF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using KBiPcediBD.ServiceReference;

    /// <summary>
    /// One instance a session, holding its user and its company. The providers, each a named list
    /// of text records, are shared by all sessions, so data outlives a reconnect.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioPuente : IBridgeService
    {
        static readonly Dictionary<string, List<string>> g_proveedores = new Dictionary<string, List<string>>();
        string g_usuario;
        string g_empresa;

        /// <summary>
        /// Milliseconds that each write of AS_ApplyUpdates and EjecutarSQL waits, once stored,
        /// before it answers; 0 unless a test sets it.
        /// </summary>
        public static int Demora;

        /// <summary>
        /// Opens the host on net.tcp://localhost:{p_puerto}/KBiPcediWCF, the address that
        /// ServiceWrapper builds.
        /// </summary>
        public static ServiceHost Abrir(int p_puerto)
        {
            var lc_host = new ServiceHost(typeof(ServicioPuente));
            lc_host.AddServiceEndpoint(typeof(IBridgeService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + p_puerto + "/KBiPcediWCF");
            lc_host.Open();
            return lc_host;
        }

        public static void Main(string[] args)
        {
            var lc_host = Abrir(int.Parse(args[0]));
            Console.WriteLine(lc_host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Every call but the login needs a session with a user.
        /// </summary>
        void ValidarSesion()
        {
            if (g_usuario == null)
                throw new FaultException("Sesión no iniciada: ingrese primero");
        }

        /// <summary>
        /// The records of a provider, which must exist.
        /// </summary>
        List<string> Proveedor(string p_nombre)
        {
            ValidarSesion();
            lock (g_proveedores)
            {
                List<string> lc_registros;
                if (!g_proveedores.TryGetValue(p_nombre, out lc_registros))
                    throw new FaultException("Proveedor desconocido: " + p_nombre);
                return lc_registros;
            }
        }

        /// <summary>
        /// Adds a record to a provider, made when new, and returns the provider's record count.
        /// </summary>
        int Agregar(string p_nombre, string p_registro)
        {
            ValidarSesion();
            lock (g_proveedores)
            {
                List<string> lc_registros;
                if (!g_proveedores.TryGetValue(p_nombre, out lc_registros))
                    g_proveedores[p_nombre] = lc_registros = new List<string>();
                lc_registros.Add(p_registro);
                return lc_registros.Count;
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            foreach (var lc_linea in ((string)Delta).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                Agregar(ProviderName, lc_linea);
            Thread.Sleep(Demora);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var lc_registros = Proveedor(ProviderName);
            lock (g_proveedores)
            {
                var lc_resultado = lc_registros.Where(r => r.Contains(CommandText)).Take(Count < 0 ? int.MaxValue : Count).ToList();
                RecsOut = lc_resultado.Count;
                return string.Join("\n", lc_resultado);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (g_proveedores)
                return string.Join("\n", g_proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            var lc_registros = Proveedor(ProviderName);
            lock (g_proveedores)
                return lc_registros.Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            var lc_registros = Proveedor(ProviderName);
            lock (g_proveedores)
                return lc_registros.FirstOrDefault(r => r.StartsWith((string)Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            var lc_registros = Proveedor(ProviderName);
            lock (g_proveedores)
                Params = lc_registros.RemoveAll(r => r.Contains(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            g_usuario = (string)pDataIN[0];
            pDataOUT = new object[] { g_usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[] { g_usuario, g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Agregar("SALIDAS", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)("programas/" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Agregar("RMT", string.Join(",", pDataIN));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            g_empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            Agregar("SQL", (string)pDataIN[0]);
            Thread.Sleep(Demora);
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 0;
        }
    }
}
