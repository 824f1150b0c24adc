/*
 * Checks login and SQL through EjecutarSQL against the shared server of Servidor. Every session in
 * the test process writes to one in-memory database, so each test uses a table name of its own;
 * creating the same name twice would fail.
 */
using KBiCarpeBD;
using Xunit;

namespace KBiCarpeBD.Tests
{
    public class SesionTests
    {
        [Fact]
        public void ProgramLogin_conecta_y_devuelve_el_usuario()
        {
            // SinSesion, because the login itself is under test; the server echoes the user back
            // in datos.
            using (var kbi = Servidor.SinSesion())
            {
                object datos;
                string error;
                Assert.Equal(0, kbi.ProgramLogin(new object[] { "ana" }, out datos, out error));
                Assert.Equal(new object[] { "ana" }, datos);
            }
        }

        [Fact]
        public void ProgramLogin_rechaza_un_usuario_vacio()
        {
            using (var kbi = Servidor.SinSesion())
            {
                object datos;
                string error;
                // An empty first item is refused with return 1, and the session stays without a
                // user.
                Assert.Equal(1, kbi.ProgramLogin(new object[] { "" }, out datos, out error));
                Assert.Contains("Usuario vacío", error);
            }
        }

        [Fact]
        public void EjecutarSQL_crea_inserta_con_parametros_y_lee()
        {
            using (var kbi = Servidor.Conectar())
            {
                Servidor.Filas(kbi, "CREATE TABLE sesion_sql (id INTEGER, nombre TEXT)");
                // The items after the SQL text bind to the ? marks in order.
                Servidor.Filas(kbi, "INSERT INTO sesion_sql VALUES (?, ?)", 1, "Ana");
                Servidor.Filas(kbi, "INSERT INTO sesion_sql VALUES (?, ?)", 2, "Luis");
                var filas = Servidor.Filas(kbi, "SELECT id, nombre FROM sesion_sql ORDER BY id");
                // INTEGER values come back as long, hence 1L and 2L.
                Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, filas);
            }
        }

        [Fact]
        public void EjecutarSQL_con_error_devuelve_1_y_el_mensaje_de_la_base()
        {
            using (var kbi = Servidor.Conectar())
            {
                object datos;
                string error;
                Assert.Equal(1, kbi.EjecutarSQL(new object[] { "SELECT * FROM no_existe" }, out datos, out error));
                // The message is SQLite's own, passed through pStError.
                Assert.Contains("no such table: no_existe", error);
            }
        }
    }
}
