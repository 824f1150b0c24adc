using KBiCarpeBD;
using Xunit;

namespace KBiCarpeBD.Tests
{
    /// <summary>
    /// The stand-in server hosted in the test process on 127.0.0.1, and KBiCarpe joined to it as the
    /// Delphi client joins it: Set_Appserver, then ProgramLogin.
    /// </summary>
    static class Servidor
    {
        public const string Host = "127.0.0.1";
        public const string Puerto = "18730";

        static Servidor()
        {
            KBiCarpeServer.Program.Abrir(Host, Puerto);
        }

        public static KBiCarpe SinSesion(string puerto = Puerto)
        {
            var kbi = new KBiCarpe();
            kbi.Set_Appserver(Host, puerto);
            return kbi;
        }

        public static KBiCarpe Conectar(string puerto = Puerto)
        {
            var kbi = SinSesion(puerto);
            object datos;
            string error;
            Assert.Equal(0, kbi.ProgramLogin(new object[] { "prueba" }, out datos, out error));
            return kbi;
        }

        public static object[] Filas(KBiCarpe kbi, params object[] sqlYValores)
        {
            object datos;
            string error;
            Assert.Equal(0, kbi.EjecutarSQL(sqlYValores, out datos, out error));
            return (object[])datos;
        }
    }
}
