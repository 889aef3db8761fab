/*
 * Drives KNmPapar as a COM client would from the command line. It points KNmPapar at the host and
 * port and logs in. Only after a 0 result with array data does it print the server time, and it
 * runs a fifth argument as SQL.
 */
using System;
using System.Linq;
using KNmPaparBD;

// What a COM client does: dotnet run --project example -- <host> <port> <user> <password> [<sql>]
KNmPapar papar = new KNmPapar();
papar.Set_Appserver(args[0], args[1]);
Object datos;
string error;
int ret = papar.ProgramLogin(new Object[] { args[2], args[3] }, out datos, out error);
Console.WriteLine("ProgramLogin: " + ret + ", p_data_out: " + Texto(datos) + ", p_txtError: " + error);
if (ret == 0 && datos is Object[])
{
    Console.WriteLine("BuscarFechaServidor: " + papar.BuscarFechaServidor());
    if (args.Length > 4)
    {
        Object filas;
        ret = papar.EjecutarSQL(new Object[] { args[4] }, out filas, out error);
        Console.WriteLine("EjecutarSQL: " + ret + (ret == 0 ? ", filas: " + Texto(filas) : ", error: " + error));
    }
}
papar.Dispose();

static string Texto(Object valor)
{
    // Nested arrays print in braces, so one row holding 1 and "x" shows as {{1, x}}.
    if (valor is Object[])
        return "{" + string.Join(", ", ((Object[])valor).Select(Texto)) + "}";
    return valor == null ? "null" : valor.ToString();
}
