// The library's example: plays the COM client against an application server.
// Example.exe HOST PORT USER PASSWORD PROVIDER SQL
using System;
using System.Runtime.InteropServices;
using KNmRedanBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Nested object[] results are printed element by element, byte[] as dash-separated hex
        /// pairs, and DBNull apart from null.
        /// </summary>
        private static string Texto(object valor)
        {
            if (valor is object[])
                return "[" + string.Join(", ", Array.ConvertAll((object[])valor, Texto)) + "]";
            if (valor is byte[])
                return BitConverter.ToString((byte[])valor);
            return valor == null ? "null" : valor is DBNull ? "DBNull" : Convert.ToString(valor);
        }

        /// <summary>
        /// Only COMException is caught, so one failing call is printed and the next one still runs;
        /// any other exception ends the program.
        /// </summary>
        private static void Llamar(string nombre, Func<object> llamada)
        {
            try
            {
                Console.WriteLine(nombre + ": " + Texto(llamada()));
            }
            catch (COMException ex)
            {
                Console.WriteLine(nombre + ": COMException: " + ex.Message);
            }
        }

        /// <summary>
        /// Needs six arguments; fewer throws IndexOutOfRangeException before anything is sent.
        /// </summary>
        public static void Main(string[] args)
        {
            string proveedor = args[4], sql = args[5];
            using (KNmRedan redan = new KNmRedan())
            {
                redan.Set_Appserver(args[0], args[1]);
                // The lambdas share datos, error and n, so each call overwrites what the previous
                // one left there.
                object datos; string error; int n;
                // Operands are evaluated left to right, so ProgramLogin fills datos and error
                // before Texto reads them.
                Llamar("ProgramLogin", () => redan.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) + " " + Texto(datos) + " " + error);
                Llamar("BuscarFechaServidor", () => redan.BuscarFechaServidor());
                Llamar("AsignaEmpresa", () => { redan.AsignaEmpresa(new object[] { "01" }); return "hecho"; });
                Llamar("EjecutarSQL", () => redan.EjecutarSQL(new object[] { sql }, out datos, out error) + " " + Texto(datos) + " " + error);
                Llamar("Generic", () => redan.Generic(new object[] { args[2], sql }, out datos) + " " + Texto(datos));
                Llamar("GenerarRMT", () => redan.GenerarRMT(new object[] { sql, proveedor }));
                Llamar("ActualizarSalidas", () => { redan.ActualizarSalidas(proveedor); return "hecho"; });
                Llamar("BuscarPathProgramaArreglo", () => { redan.BuscarPathProgramaArreglo(new object[] { proveedor }, sql, "ADM", args[2], out datos); return datos; });
                Llamar("AS_GetProviderNames", () => redan.AS_GetProviderNames());
                // Both go by ref to several calls, so a value one call writes back is what the
                // next call sends.
                object parametros = sql, propietario = args[2];
                Llamar("AS_GetRecords", () => redan.AS_GetRecords(proveedor, 10, out n, 0, sql, ref parametros, ref propietario) + " (" + n + " registros)");
                Llamar("AS_GetParams", () => redan.AS_GetParams(proveedor, ref propietario));
                Llamar("AS_RowRequest", () => redan.AS_RowRequest(proveedor, new byte[] { 1, 2, 3 }, 1, ref propietario));
                Llamar("AS_DataRequest", () => redan.AS_DataRequest(proveedor, new object[] { sql, 1 }));
                Llamar("AS_Execute", () => { redan.AS_Execute(proveedor, sql, ref parametros, ref propietario); return parametros; });
                // The result goes through Texto because concatenating DBNull with a string would
                // print nothing.
                Llamar("AS_ApplyUpdates", () => Texto(redan.AS_ApplyUpdates(proveedor, sql, 0, out n, ref propietario)) + " (" + n + " errores)");
            }
        }
    }
}
