using System;
using AppBridge;

namespace Example
{
    /// <summary>
    /// Hace la parte del anfitrión COM (un cliente Delphi MIDAS): inicia sesión en el servidor,
    /// guarda filas en un proveedor y las lee de nuevo.
    /// Argumentos: servidor puerto usuario clave proveedor fila [fila ...]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Only a result of 1 is treated as a failed login. A communication failure during login
        /// returns 0, so execution carries on.
        /// </summary>
        public static void Main(string[] args)
        {
            using (AppServerClient mbbCliente = new AppServerClient())
            {
                mbbCliente.Set_Appserver(args[0], args[1]);
                object mbbSalida;
                string mbbError;
                int mbbRes = mbbCliente.ProgramLogin(new object[] { args[2], args[3] }, out mbbSalida, out mbbError);
                Console.WriteLine("ProgramLogin: " + mbbRes + ", error: \"" + mbbError + "\"");
                if (mbbRes == 1)
                    return;

                object mbbOwner = null;
                int mbbErrores;
                // Each argument from index 5 on is sent as its own update to the provider named in
                // args[4].
                for (int i = 5; i < args.Length; i++)
                    mbbCliente.AS_ApplyUpdates(args[4], args[i], 0, out mbbErrores, ref mbbOwner);

                int mbbLeidas;
                object mbbParams = DBNull.Value;
                // Count -1 asks for every row. DBNull params go to the server as a one-element
                // array holding an empty string.
                object mbbFilas = mbbCliente.AS_GetRecords(args[4], -1, out mbbLeidas, 0, "", ref mbbParams, ref mbbOwner);
                Console.WriteLine(mbbLeidas + " filas en " + args[4] + ":");
                Console.WriteLine(mbbFilas);
                Console.WriteLine("Fecha del servidor: " + mbbCliente.BuscarFechaServidor());
            }
        }
    }
}
