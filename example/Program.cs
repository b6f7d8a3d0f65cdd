// Plays the COM host: creates KNmCaPre, connects, logs in and calls each member once.
// Usage: Ejemplo.exe host:port service user password
using System;
using System.Linq;
using KNmCaPreBD;

namespace Ejemplo
{
    public static class Program
    {
        /// <summary>
        /// Renders any value the client returns as one line of text and recurses into nested
        /// arrays, so a row set of two rows prints as {{1, Ana}, {2, Luis}}. DBNull is checked
        /// before the array test and prints as the word DBNull, so an empty result stays visible
        /// instead of printing as nothing.
        /// </summary>
        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (valor is DBNull)
                return "DBNull";
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        private static void Mostrar(string llamada, object valor)
        {
            Console.WriteLine(llamada + ": " + Texto(valor));
        }

        public static int Main(string[] args)
        {
            KNmCaPre cliente = new KNmCaPre();
            cliente.Set_Appserver(args[0], args[1]);
            // owner and parametros are passed by ref to every provider call below, so any value a
            // call writes back is what the next call receives. parametros starts as DBNull.Value
            // rather than null.
            object salida, owner = null, parametros = DBNull.Value;
            string error;
            // The user is args[2] and the password is args[3], sent as a two-element array. A
            // return of 1 means the login failed, and the program then stops with exit code 1
            // before making any other call.
            int resultado = cliente.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
            Mostrar("ProgramLogin", resultado + " " + Texto(salida) + " " + error);
            if (resultado == 1)
                return 1;

            // Two rows, each a key followed by a name. The AS_RowRequest call further down looks
            // up the row whose key is 2.
            object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            Mostrar("AS_ApplyUpdates", Texto(cliente.AS_ApplyUpdates("Empleados", filas, 0, out int errores, ref owner)) + " errores " + errores);
            Mostrar("AS_GetRecords", Texto(cliente.AS_GetRecords("Empleados", -1, out int leidas, 0, "", ref parametros, ref owner)) + " filas " + leidas);
            Mostrar("AS_GetProviderNames", cliente.AS_GetProviderNames());
            Mostrar("AS_GetParams", cliente.AS_GetParams("Empleados", ref owner));
            Mostrar("AS_RowRequest", cliente.AS_RowRequest("Empleados", new object[] { 2 }, 0, ref owner));
            Mostrar("AS_DataRequest", cliente.AS_DataRequest("Empleados", new object[] { "dato", 3 }));
            // AS_Execute returns nothing. Its effect is read back by the AS_GetRecords call on the
            // same provider that follows it.
            cliente.AS_Execute("Empleados", "DELETE FROM EMPLEADOS", ref parametros, ref owner);
            Mostrar("AS_Execute, luego AS_GetRecords", cliente.AS_GetRecords("Empleados", -1, out leidas, 0, "", ref parametros, ref owner));

            Mostrar("Generic", cliente.Generic(new object[] { "a", 1 }, out salida) + " " + Texto(salida));
            Mostrar("BuscarFechaServidor", cliente.BuscarFechaServidor());
            // ActualizarSalidas and AsignaEmpresa return nothing either. Their effect is read back
            // through AS_GetRecords on a provider named after the call.
            cliente.ActualizarSalidas("PRG01");
            Mostrar("ActualizarSalidas, luego AS_GetRecords", cliente.AS_GetRecords("ActualizarSalidas", -1, out leidas, 0, "", ref parametros, ref owner));
            // args[2] is reused here as the user code. The paths come back only through the out
            // argument.
            cliente.BuscarPathProgramaArreglo(new object[] { "Nomina", "Personal" }, "/p", "A", args[2], out salida);
            Mostrar("BuscarPathProgramaArreglo", salida);
            Mostrar("GenerarRMT", cliente.GenerarRMT(new object[] { "RMT", 2026 }));
            cliente.AsignaEmpresa(new object[] { "EMP01" });
            Mostrar("AsignaEmpresa, luego AS_GetRecords", cliente.AS_GetRecords("AsignaEmpresa", -1, out leidas, 0, "", ref parametros, ref owner));
            resultado = cliente.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = 1" }, out salida, out error);
            Mostrar("EjecutarSQL", resultado + " " + Texto(salida) + " " + error);
            // After Dispose the client's channel is closed, and any further call raises a
            // COMException.
            cliente.Dispose();
            return 0;
        }
    }
}
