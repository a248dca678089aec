/*
 * Holds application identity strings and static setup for the shared system state inherited from
 * uSistema. It builds the integration connection string and loads base lookup tables into
 * ds_Sistema; startup needs that load to succeed before it opens the keypad.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

using xCore;
using xCore.SecurityManage;

namespace ERP
{
    public class SistemaACCESS : uSistema
    {
        public static bool Avisos = true;
        public static string NombreAplication = "Gym Calrevo";
        public static string VersionPrograma = "1.0b";
        public static string Release = "2014.06.24";
        public static string Build = "100";

        /// <summary>
        /// The uRetorno from cargar_ds is discarded here, so a caller cannot tell whether loading
        /// succeeded.
        /// </summary>
        public static void inicializarSistema()
        {
            cargar_ds();
        }
        #region Inicializar Conexiones
        public static uRetorno definirConexionIntegracion(uDatosConexion datosconexionIntegracion)
        {
            uRetorno ret = new uRetorno(true);
            // Stores in cConexion the connection string built from the server, database, login and
            // password; the returned result always reports success.
            cConexion.cadena_conexion_ScIntegracion = uConexion.definir_cadena_conexion_SQL(datosconexionIntegracion.Servidor, datosconexionIntegracion.BaseDATOS, datosconexionIntegracion.Login, datosconexionIntegracion.Pass);
            return ret;
        }
        #endregion

        #region Cargar ds
        /// <summary>
        /// Fills ds_Sistema with the Pais, TipoContacto and EntidadBancaria tables, each named
        /// after its source table. On any exception it reports the error and returns Correcto false
        /// with the exception message.
        /// </summary>
        public static uRetorno cargar_ds()
        {
            uRetorno ret = new uRetorno(true);

            SqlConnection conn = new SqlConnection(uConexion.cadena_conexion);
            // ds_Sistema is replaced before the connection opens, so after a failure it holds only
            // the tables filled before the error, possibly none.
            ds_Sistema = new DataSet();
            try
            {
                // With the connection already open, each Fill leaves it open, so the three queries
                // share it until the finally block closes it on every path.
                conn.Open();
                String consulta;
                SqlDataAdapter DaDs;

                #region ds_Sistema

                // PAISES
                consulta = "select * from Pais";
                DaDs = new SqlDataAdapter(consulta, conn);
                DaDs.Fill(ds_Sistema, "Pais");

                // TipoContacto
                consulta = "select * from TipoContacto";
                DaDs = new SqlDataAdapter(consulta, conn);
                DaDs.Fill(ds_Sistema, "TipoContacto");

                // EntidadBancaria
                consulta = "select * from EntidadBancaria";
                DaDs = new SqlDataAdapter(consulta, conn);
                DaDs.Fill(ds_Sistema, "EntidadBancaria");


                #endregion ds_Sistema

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex);
                ret.Correcto = false;
                ret.Mensaje = ex.Message;
                uComun.mensaje_error("Error Inicializando DS", cComun.enumClase.uSistema, xComun.enum_errores.error_general, ret.Mensaje);
                uComun.mensaje_error("Error Inicializando DS", cComun.enumClase.uSistema, xComun.enum_errores.error_general, ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return ret;
        }
        #endregion

        public static string versionProgramaTexto()
        {
            // The text joins the application name, version and build; Release is not part of it.
            return NombreAplication + " version " + VersionPrograma + " construccion " + Build + " desarrollado por Calrevo Informatica - info@soporte.example";
        }

    }

}
