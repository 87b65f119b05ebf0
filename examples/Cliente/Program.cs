// Ejemplo: hace la parte del cliente de escritorio. Uso: Cliente servidor puerto usuario clave
using KNmAgterBD;
using System;


KNmAgter agente = new KNmAgter();
// args[0] is the server and args[1] the port.
agente.Set_Appserver(args[0], args[1]);

object datos;
string error;
int retorno = agente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
Console.WriteLine("ProgramLogin: " + retorno + " [" + string.Join(", ", (object[])datos) + "] " + error);

if (retorno == 0)
{
    // Element 0 is the SQL and the rest bind to @p0, @p1, … in order: 1, Bogotá, 2, Lima.
    retorno = agente.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CIUDADES (CODIGO, NOMBRE); INSERT INTO CIUDADES VALUES (@p0, @p1), (@p2, @p3)", 1, "Bogotá", 2, "Lima" }, out datos, out error);
    Console.WriteLine("EjecutarSQL: " + retorno + " " + error);

    int registros;
    object parametros = DBNull.Value;
    object propietario = null;
    // Count -1 asks for every row, and an empty CommandText reads the whole table named as
    // provider.
    object[] filas = (object[])agente.AS_GetRecords("CIUDADES", -1, out registros, 0, "", ref parametros, ref propietario);
    Console.WriteLine("AS_GetRecords: " + registros + " filas");
    foreach (object[] fila in filas)
    {
        Console.WriteLine("  " + string.Join(" | ", fila));
    }
    Console.WriteLine("AS_GetProviderNames: " + agente.AS_GetProviderNames());
}
agente.Dispose();
