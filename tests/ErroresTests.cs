/*
 * Tests how KBiCarpe behaves when the server refuses, drops or is slow to answer a call. Each test
 * runs against a private host on its own port, which it can close and reopen without touching the
 * shared server of Servidor. A restart drops every open session, but the rows stay, because the
 * server keeps one static in-memory database in the test process. The tests then check which calls
 * still succeed after a restart, which fail with a COMException, and what a late reply or a
 * payload that is not an object array gives.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KBiCarpeBD.ServiceReference;
using Xunit;

namespace KBiCarpeBD.Tests
{
    /// <summary>
    /// Hosts its own server, on a port of its own, so that it can drop the connections open on it.
    /// </summary>
    public class ErroresTests : IDisposable
    {
        /// <summary>
        /// Differs from Servidor.Puerto, so Reiniciar closes only this host and never the sessions
        /// of the other test classes.
        /// </summary>
        const string Puerto = "18731";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts on a fresh host and
        /// Dispose closes it; tests of one class run one after another, so the port is free again
        /// each time.
        /// </summary>
        ServiceHost servidor = KBiCarpeServer.Program.Abrir(Servidor.Host, Puerto);

        public void Dispose()
        {
            servidor.Close();
        }

        /// <summary>
        /// The server closed and opened again on the same address.
        /// </summary>
        void Reiniciar()
        {
            // Closing drops every session open on the host; the new host gives new sessions with
            // no user, while the rows stay in the shared database.
            servidor.Close();
            servidor = KBiCarpeServer.Program.Abrir(Servidor.Host, Puerto);
        }

        [Fact]
        public void Una_llamada_antes_de_ProgramLogin_trae_el_texto_del_servidor()
        {
            // SinSesion skips ProgramLogin, so the server's Recibir faults and its text reaches
            // the client inside the COMException message.
            using (var kbi = Servidor.SinSesion(Puerto))
                Assert.Contains("No hay sesión", Assert.Throws<COMException>(() => kbi.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void AS_GetRecords_y_EjecutarSQL_reconectan_e_inician_sesion_de_nuevo()
        {
            using (var kbi = Servidor.Conectar(Puerto))
            {
                Servidor.Filas(kbi, "CREATE TABLE reconexion (id INTEGER)");
                Servidor.Filas(kbi, "INSERT INTO reconexion VALUES (7)");
                // After this the client's session is gone; the call below only returns the row if
                // KBiCarpe opens a new session and logs in again.
                Reiniciar();
                int recs;
                object parametros = DBNull.Value, owner = null;
                // Count -1 sets no limit and the empty CommandText makes the server read the whole
                // table, so the one row with the one value 7 comes back as the text 7.
                Assert.Equal("7", kbi.AS_GetRecords("reconexion", -1, out recs, 0, "", ref parametros, ref owner));
                Reiniciar();
                // SQLite gives INTEGER columns back as long, hence 7L.
                Assert.Equal(new object[] { new object[] { 7L } }, Servidor.Filas(kbi, "SELECT * FROM reconexion"));
            }
        }

        [Fact]
        public void AS_Execute_y_Generic_no_reconectan()
        {
            // Both sessions log in before the restart, so both are dropped by the time they make
            // their call.
            var ejecuta = Servidor.Conectar(Puerto);
            var generico = Servidor.Conectar(Puerto);
            Reiniciar();
            object parametros = null, owner = null, datos;
            Assert.Throws<COMException>(() => ejecuta.AS_Execute("p", "SELECT 1", ref parametros, ref owner));
            // Generic's message must hold the same text that the timeout test below expects.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => generico.Generic(new object[] { "a" }, out datos)).Message);
            ejecuta.Dispose();
            generico.Dispose();
        }

        /// <summary>
        /// The stand-in server, slow to answer once AS_ApplyUpdates has applied the delta.
        /// </summary>
        class ServicioLento : KBiCarpeServer.KBiCarpeServicio, IKBiCarpeWCF
        {
            /// <summary>
            /// Reimplements the interface member explicitly, so WCF dispatches AS_ApplyUpdates
            /// here; the unqualified call below binds to the inherited public method, not to this
            /// one, so it does not recurse. The rows are inserted before the two-second sleep, so
            /// they are already stored when the one-second timeout fires on the client.
            /// </summary>
            object IKBiCarpeWCF.AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                var rta = AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                Thread.Sleep(2000);
                return rta;
            }
        }

        [Fact]
        public void AS_ApplyUpdates_que_vence_no_envia_el_delta_otra_vez()
        {
            // Abort drops the default host at once; its replacement runs ServicioLento on the same
            // address, and Dispose closes it after the test.
            servidor.Abort();
            servidor = new ServiceHost(typeof(ServicioLento));
            servidor.AddServiceEndpoint(typeof(IKBiCarpeWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + Servidor.Host + ":" + Puerto + "/" + nameof(IKBiCarpeWCF));
            servidor.Open();
            using (var kbi = Servidor.Conectar(Puerto))
            {
                Servidor.Filas(kbi, "CREATE TABLE vencida (id INTEGER)");
                // One second instead of the binding's minute, so the reply comes too late.
                ((IContextChannel)typeof(KBiCarpe).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kbi)).OperationTimeout = TimeSpan.FromSeconds(1);
                object owner = null;
                int errores;
                // The delta 1 is one line with one value, so the server inserts one row before its
                // late reply.
                Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => kbi.AS_ApplyUpdates("vencida", "1", 0, out errores, ref owner)).Message);
                // Exactly one row shows the insert happened once: the timed-out call was not sent
                // a second time.
                Assert.Single(Servidor.Filas(kbi, "SELECT * FROM vencida"));
            }
        }

        [Fact]
        public void ProgramLogin_sobre_una_conexion_caida_devuelve_0_y_el_error()
        {
            using (var kbi = Servidor.Conectar(Puerto))
            {
                // Drops the session that Conectar logged in, so ProgramLogin runs on a dead
                // channel.
                Reiniciar();
                object datos;
                string error;
                Assert.Equal(0, kbi.ProgramLogin(new object[] { "prueba" }, out datos, out error));
                // On this path datos comes back as a boxed int 0, and the failure shows only in
                // error, not in the return value.
                Assert.Equal(0, datos);
                Assert.NotEmpty(error);
            }
        }

        [Fact]
        public void Un_payload_que_no_es_object_array()
        {
            using (var kbi = Servidor.Conectar(Puerto))
            {
                object datos;
                string error;
                // A string instead of an object array: ProgramLogin and EjecutarSQL report it as a
                // COMException, while Generic and AS_DataRequest let an InvalidCastException
                // through.
                Assert.Throws<COMException>(() => kbi.ProgramLogin("prueba", out datos, out error));
                Assert.Throws<COMException>(() => kbi.EjecutarSQL("SELECT 1", out datos, out error));
                Assert.Throws<InvalidCastException>(() => kbi.Generic("x", out datos));
                Assert.Throws<InvalidCastException>(() => kbi.AS_DataRequest("p", "x"));
            }
        }
    }
}
