// Does the Delphi client's part: creates KBiCarpe as CreateOleObject('KBiCarpeBD.KBiCarpe') would (there
// is no COM here, so directly) and calls it. Run: mono Example.exe HOST PORT USER SQL
using System;
using KBiCarpeBD;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            using (var kbi = new KBiCarpe())
            {
                kbi.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                int ret = kbi.ProgramLogin(new object[] { args[2] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + ret + " " + error);
                if (ret != 0) return;
                Console.WriteLine("BuscarFechaServidor: " + kbi.BuscarFechaServidor());
                if (kbi.EjecutarSQL(new object[] { args[3] }, out datos, out error) == 0)
                    foreach (object[] fila in (object[])datos)
                        Console.WriteLine(string.Join("\t", fila));
                else
                    Console.WriteLine("EjecutarSQL: " + error);
                Console.WriteLine("AS_GetProviderNames: " + kbi.AS_GetProviderNames());
            }
        }
    }
}
