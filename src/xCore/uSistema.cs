/*
 * Keeps the program's shared static state: the loaded configuration, the system DataSet, the
 * current user and the connection strings. InicializarConexiones turns a uDatosConexion, copied
 * field by field from a uCoreConfig, into uConexion.cadena_conexion. Every data class reads that
 * string to open its own connection, so this call has to come first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using xCore.SecurityManage;

namespace xCore
{
    public class uSistema
    {
        public static string masterPath;
        public static uCoreConfig coreConfig;
        public static DataSet ds_Sistema;
        public static uUserDataAndPrivileges userDataAndPrivileges = new uUserDataAndPrivileges();

        /// <summary>
        /// Sets uConexion.cadena_conexion and checks it by opening and closing a connection.
        /// </summary>
        public static uRetorno InicializarConexiones(uDatosConexion datosConexion)
        {
            uRetorno ret = new uRetorno(true);
            // The string is stored before the check, so it stays set even when opening fails.
            uConexion.cadena_conexion = uConexion.definir_cadena_conexion_SQL(datosConexion.Servidor, datosConexion.BaseDATOS, datosConexion.Login, datosConexion.Pass);
            SqlConnection conn = new SqlConnection(uConexion.cadena_conexion);
            try
            {
                // Opening is the whole check. Nothing is queried, and finally closes the
                // connection again.
                conn.Open();
            }
            catch (Exception ex)
            {
                ret.Correcto = false;
                ret.Mensaje = ex.Message;
            }
            finally
            {
                conn.Close();
            }
            return ret;
        }
    }

    public class uConexion
    {
        public static string cadena_conexion;

        public static string definir_cadena_conexion_SQL(string servidor, string baseDatos, string login, string pass)
        {
            // SqlConnectionStringBuilder quotes any value that needs it, so a password containing
            // ; or = stays one value. Servidor "integra,1500" becomes "Data Source=integra,1500".
            return new SqlConnectionStringBuilder { DataSource = servidor, InitialCatalog = baseDatos, UserID = login, Password = pass }.ConnectionString;
        }
    }

    public class cConexion
    {
        public static string cadena_conexion_ScIntegracion;
    }

    public class uDatosConexion
    {
        public string Servidor;
        public string BaseDATOS;
        public string Login;
        public string Pass;

        public uDatosConexion(uCoreConfig coreConfig)
        {
            Servidor = coreConfig.Servidor;
            BaseDATOS = coreConfig.BaseDATOS;
            Login = coreConfig.Login;
            Pass = coreConfig.Pass;
        }
    }
}
