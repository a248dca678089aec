using System;
using System.Data.SqlClient;
using System.IO;
using SqlServer;
using xCore;
using Xunit;

// The program's connection string is static (uConexion.cadena_conexion): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ERP.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a new database and connects the program to it as App_Startup does.
    /// </summary>
    static class Servidor
    {
        public static int Arrancar(string esquema)
        {
            return new TdsServer(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"), esquema).Start(0);
        }

        public static uCoreConfig Config(int puerto)
        {
            return new uCoreConfig { Servidor = "127.0.0.1," + puerto, BaseDATOS = "MiniERP", Login = "sa", Pass = "MiniERP" };
        }

        public static void Conectar()
        {
            Assert.True(uSistema.InicializarConexiones(new uDatosConexion(Config(Arrancar(Path.Combine(AppContext.BaseDirectory, "MiniERP.sql"))))).Correcto);
        }

        /// <summary>
        /// Runs SQL on the program's connection, with the values as @p0, @p1...
        /// </summary>
        public static void Ejecutar(string sql, params object[] valores)
        {
            using var conn = new SqlConnection(uConexion.cadena_conexion);
            conn.Open();
            var cmd = new SqlCommand(sql, conn);
            for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
            cmd.ExecuteNonQuery();
        }

        public static object Leer(string sql)
        {
            using var conn = new SqlConnection(uConexion.cadena_conexion);
            conn.Open();
            return new SqlCommand(sql, conn).ExecuteScalar();
        }
    }
}
