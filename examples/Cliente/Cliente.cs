// Does the COM client's part, since there is no COM here:
// Cliente.exe <host> <puerto> <usuario> <clave> <proveedor> [registro ...]
namespace Cliente
{
    using System;
    using System.Linq;
    using KBiPcediBD;

    /// <summary>
    /// Logs in, applies the given records to the provider, reads the provider back and prints the
    /// server's date.
    /// </summary>
    public static class Cliente
    {
        public static int Main(string[] args)
        {
            using (var lc_servidor = new KBiPcedi())
            {
                lc_servidor.Set_Appserver(args[0], args[1]);
                object lc_salida;
                string lc_error;
                if (lc_servidor.ProgramLogin(new object[] { args[2], args[3] }, out lc_salida, out lc_error) == 1)
                {
                    Console.WriteLine(lc_error);
                    return 1;
                }

                int lc_cuenta;
                object lc_owner = null;
                if (args.Length > 5)
                    lc_servidor.AS_ApplyUpdates(args[4], string.Join("\n", args.Skip(5)), 0, out lc_cuenta, ref lc_owner);

                object lc_params = DBNull.Value;
                object lc_registros = lc_servidor.AS_GetRecords(args[4], -1, out lc_cuenta, 0, null, ref lc_params, ref lc_owner);
                Console.WriteLine("RecsOut: " + lc_cuenta);
                Console.WriteLine(lc_registros);
                Console.WriteLine("Fecha del servidor: " + lc_servidor.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
