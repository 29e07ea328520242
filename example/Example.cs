// Plays the COM client's part: creates KBpPagveBD.KBpPagve by its ProgId, as a client program does
// through COM, logs in on the application server, shows its date and runs one SQL statement.
// Uso: mono Example.exe servidor puerto usuario clave "sql"
using System;
using KBpPagveBD;
using Microsoft.VisualBasic;

class Example
{
    static void Main(string[] args)
    {
        var kb = (IKBpPagve)Interaction.CreateObject("KBpPagveBD.KBpPagve");
        kb.Set_Appserver(args[0], args[1]);
        object salida;
        string error;
        int resp = kb.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
        Console.WriteLine("ProgramLogin: " + resp);
        if (resp == 1)
            Console.WriteLine(error);
        else
        {
            Console.WriteLine("Fecha del servidor: " + kb.BuscarFechaServidor());
            if (kb.EjecutarSQL(new object[] { args[4] }, out salida, out error) == 0)
                foreach (object[] fila in (object[])salida)
                    Console.WriteLine(string.Join("\t", fila));
            else
                Console.WriteLine(error);
        }
        ((IDisposable)kb).Dispose();
    }
}
