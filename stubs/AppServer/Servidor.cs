// Stand-in for the application server that KBpPagveBD.KBpPagve calls. It serves the contract
// KBpPagveBD.ServiceReference.IAppServerWcfContract over net.tcp and answers each call from the
// call's own input, with its data in one in-memory SQLite database that is empty at start.
// Data packets are text: one line per row, values separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBpPagveBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IAppServerWcfContract
    {
        /// <summary>One line for each call served: user, operation and arguments.</summary>
        public static readonly List<string> Servidas = new List<string>();

        static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");

        string usuario;
        string empresa;

        static Servidor()
        {
            db.Open();
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8086;
            Host(port);
            Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Serves on net.tcp://localhost:port/, listening on listenPort (port when none is given).</summary>
        public static ServiceHost Host(int port, int? listenPort = null)
        {
            var host = new ServiceHost(typeof(Servidor));
            // Mono's listener for "localhost" takes every address; the listen URI keeps it on loopback.
            host.AddServiceEndpoint(typeof(IAppServerWcfContract), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/", new Uri("net.tcp://127.0.0.1:" + (listenPort ?? port) + "/"));
            host.Open();
            return host;
        }

        void Servir(string operacion, params object[] argumentos)
        {
            if (usuario == null && operacion != "ProgramLogin")
                throw new FaultException("No hay una sesión abierta: ingrese primero con ProgramLogin");
            string linea = usuario + "@" + empresa + " " + operacion + " " + Texto(argumentos);
            Console.WriteLine(linea);
            lock (Servidas) Servidas.Add(linea);
        }

        static string Texto(object valor)
        {
            if (valor is string) return "\"" + valor + "\"";
            var arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        static SqliteCommand Comando(string sql, IEnumerable<object> valores)
        {
            var comando = new SqliteCommand(sql, db);
            foreach (var valor in valores)
                comando.Parameters.Add(new SqliteParameter { Value = valor });
            return comando;
        }

        static List<object[]> Filas(string sql, IEnumerable<object> valores, int maximo = -1)
        {
            var filas = new List<object[]>();
            lock (db)
                using (var lector = Comando(sql, valores).ExecuteReader())
                    while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                    {
                        var fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
            return filas;
        }

        static int Ejecutar(string sql, IEnumerable<object> valores)
        {
            lock (db) return Comando(sql, valores).ExecuteNonQuery();
        }

        static string Paquete(IEnumerable<object[]> filas)
        {
            return string.Join("\n", filas.Select(fila => string.Join("\t", fila)));
        }

        static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Servir("ProgramLogin", pDataIN[0]);
            string usuarioIN = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[0];
            pStError = "";
            if (usuarioIN == "")
            {
                pStError = "Debe indicar un usuario para ingresar";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Servir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Servir("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Servir("ActualizarSalidas", pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Servir("AsignaEmpresa", pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Servir("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Servir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)Path.Combine(AppDomain.CurrentDomain.BaseDirectory, programa + ".exe")).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Servir("EjecutarSQL", pDataIN);
            pStError = "";
            try
            {
                pDataOUT = Filas((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>();
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Servir("AS_GetRecords", ProviderName, Count, CommandText, Params);
            var filas = Filas(CommandText == "" ? "select * from " + Tabla(ProviderName) : CommandText, Params, Count);
            RecsOut = filas.Count;
            return Paquete(filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Servir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            var fallidas = new List<string>();
            foreach (var linea in Convert.ToString(Delta).Split('\n'))
            {
                var valores = linea.Split('\t');
                try { Ejecutar("insert into " + Tabla(ProviderName) + " values (" + string.Join(", ", valores.Select(v => "?")) + ")", valores); }
                catch (SqliteException) { fallidas.Add(linea); }
            }
            ErrorCount = fallidas.Count;
            return ErrorCount == 0 ? null : string.Join("\n", fallidas);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Servir("AS_Execute", ProviderName, CommandText, Params);
            OwnerData = Ejecutar(CommandText, Params == null ? new object[0] : new[] { Params });
        }

        public object AS_GetProviderNames()
        {
            Servir("AS_GetProviderNames");
            return Paquete(Filas("select name from sqlite_master where type = 'table' order by name", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Servir("AS_GetParams", ProviderName);
            return string.Join("\t", Filas("select name from pragma_table_info(?)", new object[] { ProviderName }).Select(fila => fila[0]));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Servir("AS_DataRequest", ProviderName, Data);
            return Paquete(new[] { Data });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Servir("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }
    }
}
