/*
 * Exercises the DataSnap members and the application operations of KBiCarpe against the shared
 * server, each on a session from Servidor.Conectar. The server answers DataSnap reads as text,
 * with rows joined by a newline and values by a tab, so the tests compare strings. A null answer
 * from the server arrives as DBNull.Value, and a DBNull.Value payload comes back as an empty
 * string.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace KBiCarpeBD.Tests
{
    public class TrabajosTests
    {
        [Fact]
        public void Lecturas_DataSnap()
        {
            using (var kbi = Servidor.Conectar())
            {
                Servidor.Filas(kbi, "CREATE TABLE lecturas (id INTEGER, nombre TEXT)");
                Servidor.Filas(kbi, "INSERT INTO lecturas VALUES (1, 'Ana'), (2, 'Luis')");
                // Contains, not Equal: the database is shared, so the list also holds other tests'
                // tables.
                Assert.Contains("lecturas", ((string)kbi.AS_GetProviderNames()).Split('\n'));
                object owner = null;
                // Column names in declaration order, one per line.
                Assert.Equal("id\nnombre", kbi.AS_GetParams("lecturas", ref owner));
                int recs;
                object parametros = 2;
                // Count -1 sets no limit; the 2 in parametros binds to the ? and selects one row.
                Assert.Equal("2\tLuis", kbi.AS_GetRecords("lecturas", -1, out recs, 0, "SELECT * FROM lecturas WHERE id = ?", ref parametros, ref owner));
                Assert.Equal(1, recs);
                Assert.Equal("", parametros);
                parametros = DBNull.Value;
                // With no command text, the server reads the whole table named by the provider.
                Assert.Equal("1\tAna\n2\tLuis", kbi.AS_GetRecords("lecturas", -1, out recs, 0, null, ref parametros, ref owner));
                Assert.Equal(2, recs);
                // The server matches Row against the table's first column, here id, and returns at
                // most one row.
                Assert.Equal("2\tLuis", kbi.AS_RowRequest("lecturas", 2, 0, ref owner));
            }
        }

        [Fact]
        public void Escrituras_DataSnap()
        {
            using (var kbi = Servidor.Conectar())
            {
                Servidor.Filas(kbi, "CREATE TABLE escrituras (id INTEGER, nombre TEXT)");
                object owner = null;
                int errores;
                // Each line of the delta becomes one INSERT with its tab-separated values; with no
                // error, the server's null answer is seen here as DBNull.Value.
                Assert.Equal(DBNull.Value, kbi.AS_ApplyUpdates("escrituras", "1\tAna\n2\tLuis", 0, out errores, ref owner));
                Assert.Equal(0, errores);
                object parametros = 1;
                // The server binds the single Params value to the one ? mark.
                kbi.AS_Execute("escrituras", "DELETE FROM escrituras WHERE id = ?", ref parametros, ref owner);
                Assert.Equal(new object[] { new object[] { 2L, "Luis" } }, Servidor.Filas(kbi, "SELECT * FROM escrituras"));
            }
        }

        [Fact]
        public void AS_DataRequest_envia_los_datos_y_DBNull_como_vacio()
        {
            using (var kbi = Servidor.Conectar())
            {
                // Data comes back joined by tabs.
                Assert.Equal("a\tb", kbi.AS_DataRequest("p", new object[] { "a", "b" }));
                Assert.Equal("", kbi.AS_DataRequest("p", DBNull.Value));
            }
        }

        [Fact]
        public void Generic_devuelve_lo_enviado_y_DBNull_como_vacio()
        {
            using (var kbi = Servidor.Conectar())
            {
                object datos;
                // Generic returns the item count and echoes the array.
                Assert.Equal(2, kbi.Generic(new object[] { "a", 5 }, out datos));
                Assert.Equal(new object[] { "a", 5 }, datos);
                Assert.Equal(1, kbi.Generic(DBNull.Value, out datos));
                Assert.Equal(new object[] { "" }, datos);
            }
        }

        [Fact]
        public void Operaciones_de_la_aplicacion()
        {
            using (var kbi = Servidor.Conectar())
            {
                // Server and test share the machine, so the server's clock is within a minute of
                // this one.
                Assert.InRange(kbi.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                object rutas;
                kbi.BuscarPathProgramaArreglo(new object[] { "ventas.exe" }, "", "A", "prueba", out rutas);
                // The server combines each name with its own current directory, which is the
                // test's, since it runs in this process.
                Assert.Equal(new object[] { Path.Combine(Environment.CurrentDirectory, "ventas.exe") }, rutas);
                // The server answers with the number of items.
                Assert.Equal(2, kbi.GenerarRMT(new object[] { 1, 2 }));
                // These two calls only must not fault; the server just logs them.
                kbi.ActualizarSalidas("VENTAS");
                kbi.AsignaEmpresa(new object[] { "01" });
            }
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            var kbi = Servidor.Conectar();
            kbi.Dispose();
            object datos;
            // After Dispose the channel is closed, so any call fails with a COMException.
            Assert.Throws<COMException>(() => kbi.Generic(new object[] { "a" }, out datos));
        }
    }
}
