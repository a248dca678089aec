/*
 * Checks the start sequence. The configuration is written to a temporary XML file and read back
 * with LoadCoreConfig into uSistema.coreConfig. Its connection fields feed InicializarConexiones,
 * and SistemaACCESS.cargar_ds then fills uSistema.ds_Sistema from the basic tables. Each step
 * reports through a uRetorno, and the second test makes each step fail in turn.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using xCore;
using Xunit;

namespace ERP.Tests
{
    /// <summary>
    /// The start, as App_Startup joins it: LoadCoreConfig, InicializarConexiones, cargar_ds.
    /// </summary>
    public class ArranqueTests
    {
        static uRetorno Cargar(uCoreConfig config)
        {
            // A new file name per call, so no test reads another test's file.
            string ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".XML");
            using (var fichero = File.Create(ruta)) new XmlSerializer(typeof(uCoreConfig)).Serialize(fichero, config);
            // coreConfig must be non-null for LoadCoreConfig to be called on it. The call then
            // replaces it through ref with the deserialized object.
            uSistema.coreConfig = new uCoreConfig();
            return uSistema.coreConfig.LoadCoreConfig(ruta, ref uSistema.coreConfig);
        }

        [Fact]
        public void Arranque_LeeConfigConectaYCargaTablasBasicas()
        {
            Assert.True(Cargar(Servidor.Config(Servidor.Arrancar(Path.Combine(AppContext.BaseDirectory, "MiniERP.sql")))).Correcto);
            Assert.True(uSistema.InicializarConexiones(new uDatosConexion(uSistema.coreConfig)).Correcto);
            Servidor.Ejecutar("insert into Pais values (@p0, @p1)", 34, "España");
            Servidor.Ejecutar("insert into Pais values (@p0, @p1)", 33, "Francia");
            Servidor.Ejecutar("insert into TipoContacto values (@p0, @p1)", 1, "Email");
            Servidor.Ejecutar("insert into EntidadBancaria values (@p0, @p1)", 2100, "Caixa");

            // Runs after the inserts, so the DataSet holds these rows.
            Assert.True(SistemaACCESS.cargar_ds().Correcto);

            Assert.Equal(2, uSistema.ds_Sistema.Tables["Pais"].Rows.Count);
            Assert.Equal("España", uSistema.ds_Sistema.Tables["Pais"].Select("idPais = 34")[0]["nombre"]);
            Assert.Equal("Email", uSistema.ds_Sistema.Tables["TipoContacto"].Rows[0]["nombre"]);
            Assert.Equal(2100, uSistema.ds_Sistema.Tables["EntidadBancaria"].Rows[0]["idEntidadBancaria"]);
        }

        [Fact]
        public void Arranque_CadaPasoFallaConCorrectoFalse()
        {
            uCoreConfig config = new uCoreConfig();
            // A random name that was never created, so opening the file fails.
            Assert.False(config.LoadCoreConfig(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".XML"), ref config).Correcto);

            // Binding port 0 and stopping at once gives a port with no listener, so the connection
            // is refused.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            uRetorno ret = uSistema.InicializarConexiones(new uDatosConexion(Servidor.Config(puerto)));
            Assert.False(ret.Correcto);
            Assert.NotEqual("", ret.Mensaje);

            string esquema = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sql");
            // This schema lacks EntidadBancaria and the nombre columns read by the first test. The
            // connection opens, but cargar_ds fails.
            File.WriteAllText(esquema, "create table Pais (idPais int); create table TipoContacto (idTipoContacto int);");
            Assert.True(uSistema.InicializarConexiones(new uDatosConexion(Servidor.Config(Servidor.Arrancar(esquema)))).Correcto);
            Assert.False(SistemaACCESS.cargar_ds().Correcto);
        }

        [Fact]
        public void DefinirConexionIntegracion_GuardaServidorBaseYLogin()
        {
            // Only the stored string is checked. No connection to this server is asserted.
            var datos = new uDatosConexion(new uCoreConfig { Servidor = "integra,1500", BaseDATOS = "ScIntegracion", Login = "integrador", Pass = "x" });

            Assert.True(SistemaACCESS.definirConexionIntegracion(datos).Correcto);

            Assert.Contains("Data Source=integra,1500", cConexion.cadena_conexion_ScIntegracion);
            Assert.Contains("Initial Catalog=ScIntegracion", cConexion.cadena_conexion_ScIntegracion);
            Assert.Contains("User ID=integrador", cConexion.cadena_conexion_ScIntegracion);
        }
    }
}
