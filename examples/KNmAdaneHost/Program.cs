// Example host: does the COM host's part against KNmAdane.
// Usage: dotnet run --project examples/KNmAdaneHost -- HOST PORT USER PASSWORD
using System;
using KNmAdaneBD;

class Program
{
    static Int32 Main(String[] args)
    {
        KNmAdane adane = new KNmAdane();
        // Host and port come from the first two arguments, and user and password from the next
        // two; with fewer than four arguments the indexing throws.
        adane.Set_Appserver(args[0], args[1]);
        Object salida;
        String error;
        // Only 1 means rejected; ConexionTests expects 0 with an error naming host:port when no
        // server answers, so the error is printed on success too.
        if (adane.ProgramLogin(new Object[] { args[2], args[3] }, out salida, out error) == 1)
        {
            Console.WriteLine("Login rechazado: " + error);
            adane.Dispose();
            return 1;
        }
        Console.WriteLine("ProgramLogin: " + Texto(salida) + " " + error);
        Console.WriteLine("BuscarFechaServidor: " + adane.BuscarFechaServidor());

        Int32 errores;
        Object ownerData = "ejemplo";
        Object resultado = adane.AS_ApplyUpdates("empleados", new Object[] { "Ana", "Luis" }, 0, out errores, ref ownerData);
        Console.WriteLine("AS_ApplyUpdates: " + Texto(resultado) + ", errores " + errores);

        Int32 registros;
        Object parametros = "";
        // Count -1 asks for every row stored under the provider name that the update above used.
        resultado = adane.AS_GetRecords("empleados", -1, out registros, 0, null, ref parametros, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + Texto(resultado) + ", registros " + registros);

        Int32 estado = adane.EjecutarSQL(new Object[] { "SELECT * FROM EMPLEADOS WHERE COD = ?", 7 }, out salida, out error);
        Console.WriteLine("EjecutarSQL: " + estado + " " + Texto(salida) + " " + error);

        adane.Dispose();
        return 0;
    }

    static String Texto(Object valor)
    {
        Object[] arreglo = valor as Object[];
        // Nested arrays print recursively in braces, so {"Ana", {1, 2}} prints as {Ana, {1, 2}};
        // DBNull prints by name and null as an empty string.
        return arreglo != null ? "{" + String.Join(", ", Array.ConvertAll(arreglo, Texto)) + "}" : valor == DBNull.Value ? "DBNull" : Convert.ToString(valor);
    }
}
