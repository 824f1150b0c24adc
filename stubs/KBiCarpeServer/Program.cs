// Stand-in for the application server behind IKBiCarpeWCF, which can't be had here: not its database
// nor its business rules, only a plain server that lets KBiCarpe run. It hosts the contract from
// src/ServiceReference over net.tcp, keeps its data in one SQLite database in memory shared by all
// sessions, and prints one line for each call it gets. Start: mono KBiCarpeServer.exe HOST PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KBiCarpeBD.ServiceReference;

namespace KBiCarpeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Abrir(args[0], args[1]);
            Console.WriteLine("KBiCarpeServer escuchando en " + args[0] + ":" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Hosts the service at the address that ServiceWrapper builds from the same two values.
        /// </summary>
        public static ServiceHost Abrir(string host, string puerto)
        {
            var servidor = new ServiceHost(typeof(KBiCarpeServicio));
            servidor.AddServiceEndpoint(typeof(IKBiCarpeWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + puerto + "/" + nameof(IKBiCarpeWCF));
            servidor.Open();
            return servidor;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBiCarpeServicio : IKBiCarpeWCF
    {
        static readonly SqliteConnection baseDatos = AbrirBaseDatos();
        string usuario;

        #region DataSnap
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            ErrorCount = 0;
            string primerError = null;
            foreach (var linea in Convert.ToString(Delta).Split('\n').Where(l => l.Length > 0))
            {
                var valores = linea.Split('\t');
                try
                {
                    Consultar("INSERT INTO " + Nombre(ProviderName) + " VALUES (" + string.Join(", ", valores.Select(v => "?")) + ")", valores);
                }
                catch (SqliteException e)
                {
                    ErrorCount++;
                    primerError = primerError ?? e.Message;
                }
            }
            return primerError;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            var filas = CommandText == "" ? Consultar("SELECT * FROM " + Nombre(ProviderName)) : Consultar(CommandText, Params);
            if (Count >= 0) filas = filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return Texto(filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest", ProviderName, Data);
            return string.Join("\t", Data);
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            return Texto(Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams", ProviderName);
            return Texto(Consultar("SELECT name FROM pragma_table_info(?) ORDER BY cid", ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest", ProviderName, Row, RequestType);
            var primera = Consultar("SELECT name FROM pragma_table_info(?) ORDER BY cid", ProviderName)[0][0];
            return Texto(Consultar("SELECT * FROM " + Nombre(ProviderName) + " WHERE " + Nombre((string)primera) + " = ?", Row).Take(1));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute", ProviderName, CommandText, Params);
            Consultar(CommandText, Params == null ? new object[0] : new[] { Params });
        }
        #endregion

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("ProgramLogin", (object)pDataIN);
            var usuarioIN = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (usuarioIN == "")
            {
                pDataOUT = null;
                pStError = "Usuario vacío: no se inició la sesión";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(Environment.CurrentDirectory, Convert.ToString(p))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL", (object)pDataIN);
            pStError = "";
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ToArray<object>();
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        #region Auxiliares

        /// <summary>
        /// Prints the call; every operation but ProgramLogin faults while the session has no user.
        /// </summary>
        void Recibir(string operacion, params object[] valores)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", valores.Select(Mostrar)) + ")");
            if (usuario == null && operacion != "ProgramLogin")
                throw new FaultException("No hay sesión: ejecute ProgramLogin primero");
        }

        static string Mostrar(object valor)
        {
            if (valor == null) return "null";
            var arreglo = valor as object[];
            return arreglo == null ? valor.ToString() : "{" + string.Join(", ", arreglo.Select(Mostrar)) + "}";
        }

        static SqliteConnection AbrirBaseDatos()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        /// <summary>
        /// Runs sql on the shared database with valores bound in order (items beyond those it uses
        /// are left out) and returns the rows of all its statements.
        /// </summary>
        static List<object[]> Consultar(string sql, params object[] valores)
        {
            var filas = new List<object[]>();
            lock (baseDatos)
            {
                using (var comando = new SqliteCommand(sql, baseDatos))
                {
                    foreach (var valor in valores)
                        comando.Parameters.Add(new SqliteParameter { Value = valor });
                    using (var lector = comando.ExecuteReader())
                    {
                        do
                        {
                            while (lector.Read())
                            {
                                var fila = new object[lector.FieldCount];
                                lector.GetValues(fila);
                                filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                            }
                        } while (lector.NextResult());
                    }
                }
            }
            return filas;
        }

        /// <summary>
        /// Rows as text, one line a row with its values separated by a tab: the form in which an
        /// answer declared object can travel.
        /// </summary>
        static string Texto(IEnumerable<object[]> filas)
        {
            return string.Join("\n", filas.Select(f => string.Join("\t", f)));
        }

        static string Nombre(string identificador)
        {
            return "\"" + identificador.Replace("\"", "\"\"") + "\"";
        }
        #endregion
    }
}
