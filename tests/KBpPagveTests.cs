using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KBpPagveBD;
using Xunit;

// Each test hosts the stand-in application server on the same port, so they run one after another.
public class KBpPagveTests : IDisposable
{
    /// <summary>
    /// Cortar also uses Puerto + 1, so both ports must be free.
    /// </summary>
    const int Puerto = 28086;
    ServiceHost host = Servidor.Host(Puerto);
    KBpPagve kb = new KBpPagve();
    /// <summary>
    /// These are shared out and ref targets for the helpers and AS_ calls; the values left by one
    /// call are overwritten by the next.
    /// </summary>
    object salida;
    object owner;
    string error;

    public KBpPagveTests()
    {
        kb.Set_Appserver("localhost", Puerto.ToString());
        Login("ana");
    }

    public void Dispose()
    {
        kb.Dispose();
        host.Close();
    }

    int Login(string usuario)
    {
        return kb.ProgramLogin(new object[] { usuario, "clave" }, out salida, out error);
    }

    void Reiniciar()
    {
        // Closing the host ends the per-session state, so the new host has no user for kb's
        // session. The static database and the Servidas log survive.
        host.Close();
        host = Servidor.Host(Puerto);
    }

    // Moves the server behind a Corte on the same address and logs kb in again through it, with
    // the server's next reply to be cut.
    Corte Cortar()
    {
        host.Close();
        host = Servidor.Host(Puerto, Puerto + 1);
        var corte = new Corte(Puerto);
        kb.Set_Appserver("localhost", Puerto.ToString());
        // The login runs before Cortar is set, so its reply still passes through the proxy.
        Login("ana");
        corte.Cortar = true;
        return corte;
    }

    static string Ultima()
    {
        return Servidor.Servidas.Last();
    }

    object[] Sql(params object[] entrada)
    {
        Assert.Equal(0, kb.EjecutarSQL(entrada, out salida, out error));
        return (object[])salida;
    }

    void Tabla(string nombre)
    {
        // The columns have no declared type and the values are sent as strings, so queries give
        // back "1", "x" and so on as strings.
        Sql("create table " + nombre + " (a, b)");
        Sql("insert into " + nombre + " values (?, ?), (?, ?)", "1", "x", "2", "y");
    }

    [Fact]
    public void ProgramLogin_entra_y_rechaza_usuario_vacio()
    {
        Assert.Equal(0, Login("ana"));
        Assert.Equal(new object[] { "ana" }, salida);
        // A rejected login leaves the session's user at "ana", because the server returns before
        // it assigns usuario.
        Assert.Equal(1, Login(""));
        Assert.Equal("Debe indicar un usuario para ingresar", error);
    }

    [Fact]
    public void Generic_envia_DBNull_como_cadena_vacia()
    {
        // The server echoes pDataIN and returns its length, so the test expects DBNull.Value to
        // arrive as a one-element array holding "".
        Assert.Equal(1, kb.Generic(DBNull.Value, out salida));
        Assert.Equal(new object[] { "" }, salida);
    }

    [Fact]
    public void BuscarFechaServidor_da_la_fecha_del_servidor()
    {
        Assert.InRange(kb.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_llega_al_servidor()
    {
        kb.ActualizarSalidas("P01");
        // Empresa is still null, so nothing follows "@". Texto quotes strings and puts braces
        // around the params array.
        Assert.Equal("ana@ ActualizarSalidas {\"P01\"}", Ultima());
    }

    [Fact]
    public void BuscarPathProgramaArreglo_da_las_rutas()
    {
        kb.BuscarPathProgramaArreglo(new object[] { "nomina" }, "", "U", "ana", out salida);
        Assert.Equal(new object[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nomina.exe") }, salida);
    }

    [Fact]
    public void GenerarRMT_da_el_resultado_del_servidor()
    {
        Assert.Equal(2, kb.GenerarRMT(new object[] { "a", "b" }));
    }

    [Fact]
    public void AsignaEmpresa_fija_la_empresa_de_la_sesion()
    {
        kb.AsignaEmpresa(new object[] { "E1" });
        kb.ActualizarSalidas("P01");
        Assert.StartsWith("ana@E1 ", Ultima());
    }

    [Fact]
    public void EjecutarSQL_da_filas_y_errores()
    {
        Tabla("t_sql");
        var filas = Sql("select a, b from t_sql where a = ?", "2");
        Assert.Equal(new object[] { "2", "y" }, (object[])filas.Single());
        // A misspelled keyword makes SQLite raise a SqliteException. The server turns it into
        // return code 1 with the message in error.
        Assert.Equal(1, kb.EjecutarSQL(new object[] { "selec 1" }, out salida, out error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void AS_GetRecords_envia_DBNull_como_cadena_vacia_y_limpia_Params()
    {
        Tabla("t_rec");
        object param = DBNull.Value;
        int recs;
        // With Count 1 the server stops reading after one row, and an empty CommandText becomes
        // select * from "t_rec". The log line shows that Params arrived as {""}.
        Assert.Equal("1\tx", kb.AS_GetRecords("t_rec", 1, out recs, 0, "", ref param, ref owner));
        Assert.Equal(1, recs);
        Assert.Equal("", param);
        Assert.Equal("ana@ AS_GetRecords {\"t_rec\", 1, \"\", {\"\"}}", Ultima());
    }

    [Fact]
    public void AS_ApplyUpdates_da_DBNull_si_todo_se_aplica_y_no_repite_tras_un_corte()
    {
        Sql("create table t_apl (a, b)");
        int errores;
        // The server returns null when both tab-separated lines insert without error. The client
        // is expected to map that to DBNull.Value.
        Assert.Equal(DBNull.Value, kb.AS_ApplyUpdates("t_apl", "1\tx\n2\ty", 0, out errores, ref owner));
        Assert.Equal(0, errores);
        using (Cortar())
            Assert.Throws<COMException>(() => kb.AS_ApplyUpdates("t_apl", "3\tz", 0, out errores, ref owner));
        // The proxy cuts the reply after the server has inserted "3 z". A count of 3, not 4, shows
        // that the client did not send the insert again.
        Assert.Equal(3, Sql("select * from t_apl").Length);
    }

    [Fact]
    public void AS_Execute_ejecuta_con_Params()
    {
        Tabla("t_exe");
        object param = "1";
        kb.AS_Execute("t_exe", "delete from t_exe where a = ?", ref param, ref owner);
        // AS_Execute stores ExecuteNonQuery's result in OwnerData: one row deleted gives 1.
        Assert.Equal(1, owner);
        Assert.Single(Sql("select * from t_exe"));
    }

    [Fact]
    public void AS_GetProviderNames_da_las_tablas()
    {
        Tabla("t_nom");
        Assert.Contains("t_nom", ((string)kb.AS_GetProviderNames()).Split('\n'));
    }

    [Fact]
    public void AS_GetParams_da_las_columnas()
    {
        Tabla("t_par");
        Assert.Equal("a\tb", kb.AS_GetParams("t_par", ref owner));
    }

    [Fact]
    public void AS_DataRequest_envia_Data()
    {
        Assert.Equal("1\tx", kb.AS_DataRequest("p", new object[] { 1, "x" }));
    }

    [Fact]
    public void AS_RowRequest_da_la_fila()
    {
        Assert.Equal("fila", kb.AS_RowRequest("p", "fila", 0, ref owner));
    }

    [Fact]
    public void Dispose_cierra_el_canal()
    {
        // After Dispose, calls are expected to fail with COMException. Disposing an instance that
        // never connected must not throw.
        kb.Dispose();
        Assert.Throws<COMException>(() => kb.BuscarFechaServidor());
        new KBpPagve().Dispose();
    }

    [Fact]
    public void Error_del_servidor_llega_como_COMException()
    {
        var otro = new KBpPagve();
        otro.Set_Appserver("localhost", Puerto.ToString());
        // With no login on this new session, the server's FaultException text is expected to
        // arrive as the COMException message.
        var e = Assert.Throws<COMException>(() => otro.BuscarFechaServidor());
        Assert.Equal("No hay una sesión abierta: ingrese primero con ProgramLogin", e.Message);
        otro.Dispose();
    }

    [Fact]
    public void Reconexion_ingresa_de_nuevo_y_repite_la_llamada()
    {
        Tabla("t_con");
        Reiniciar();
        object param = DBNull.Value;
        int recs;
        // Count -1 means no row limit, so both rows return after the client logs in again on the
        // new host.
        Assert.Equal("1\tx\n2\ty", kb.AS_GetRecords("t_con", -1, out recs, 0, "", ref param, ref owner));
        // The second-to-last entry is the automatic re-login. Servir logs it before usuario is
        // set, so user and company are both empty.
        Assert.Equal("@ ProgramLogin {\"ana\"}", Servidor.Servidas[Servidor.Servidas.Count - 2]);
        Reiniciar();
        Assert.Equal(2, Sql("select * from t_con").Length);
    }

    [Fact]
    public void Reconexion_con_ingreso_rechazado_da_COMException()
    {
        // The restart makes the client log in again, and the test expects it to reuse the rejected
        // empty user. The server's refusal text then surfaces as the COMException message.
        Login("");
        Reiniciar();
        var e = Assert.Throws<COMException>(() => kb.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
        Assert.Equal("Debe indicar un usuario para ingresar", e.Message);
    }

    [Fact]
    public void Tipos_equivocados()
    {
        // A string where an array is expected is expected to fail locally with
        // InvalidCastException in one call. In the other, the failure comes back from the server
        // inside a COMException.
        Assert.Throws<InvalidCastException>(() => kb.AS_DataRequest("p", "x"));
        var e = Assert.Throws<COMException>(() => kb.EjecutarSQL("select 1", out salida, out error));
        Assert.Contains("System.InvalidCastException", e.Message);
    }
}

// Passes the connections on a port to the server on the next one, as the network does. With
// Cortar set, it drops the connection in place of the server's next reply, once the server has
// served the call.
class Corte : IDisposable
{
    /// <summary>
    /// It is volatile because the test thread sets it and the relay threads read and reset it.
    /// </summary>
    public volatile bool Cortar;
    TcpListener escucha;

    public Corte(int puerto)
    {
        escucha = new TcpListener(IPAddress.Loopback, puerto);
        escucha.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    // Each client connection gets its own connection to the server and two relay
                    // threads. Only the server-to-client thread honours Cortar.
                    var cliente = escucha.AcceptTcpClient();
                    var servidor = new TcpClient("127.0.0.1", puerto + 1);
                    Pasar(cliente, servidor, false);
                    Pasar(servidor, cliente, true);
                }
            }
            catch (SocketException) { }
        }) { IsBackground = true }.Start();
    }

    void Pasar(TcpClient de, TcpClient a, bool respuestas)
    {
        new Thread(() =>
        {
            var datos = new byte[65536];
            int n;
            try
            {
                while ((n = de.GetStream().Read(datos, 0, datos.Length)) > 0)
                {
                    // Resetting the flag makes the cut happen once. Breaking out closes both
                    // sockets below, so the client sees a dropped connection instead of the reply.
                    if (respuestas && Cortar) { Cortar = false; break; }
                    a.GetStream().Write(datos, 0, n);
                }
            }
            catch (Exception) { }
            // Closing both sockets also makes the opposite relay thread's Read fail, and its catch
            // ends it.
            de.Close();
            a.Close();
        }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        // Stopping the listener makes AcceptTcpClient throw a SocketException, which ends the
        // accept loop. Connections already relayed stay open.
        escucha.Stop();
    }
}
