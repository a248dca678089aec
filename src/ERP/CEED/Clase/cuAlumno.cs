/*
 * Looks up a gym member's photo by member number and records each access as a row in Acceso. Both
 * methods connect through uConexion.cadena_conexion, so InicializarConexiones must have set it
 * first. Buscar builds a cuAlumno that holds only the number and a cPersona with the photo.
 * registrarAcceso then inserts the access for that number.
 */
using System;
using System.Data.SqlClient;
using xCore;

namespace ERP.CEED.Clase
{
    /// <summary>
    /// A gym member. The keypad binds the photo as Persona.fotografia.
    /// </summary>
    public class cuAlumno
    {
        public long numAlumno { get; set; }
        public cPersona Persona { get; set; }

        /// <summary>
        /// The member with that number, or null when there is none.
        /// </summary>
        public static cuAlumno Buscar(long numAlumno)
        {
            cuAlumno alumno = null;
            SqlConnection conn = new SqlConnection(uConexion.cadena_conexion);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("select fotografia from Alumno where numAlumno = @numAlumno", conn);
                cmd.Parameters.AddWithValue("@numAlumno", numAlumno);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // Only the first row is read. A member whose photo is null still gives a
                    // member, because `as byte[]` turns DBNull into null.
                    if (dr.Read())
                        alumno = new cuAlumno { numAlumno = numAlumno, Persona = new cPersona { fotografia = dr["fotografia"] as byte[] } };
                }
            }
            catch (Exception ex)
            {
                // On any error the exception goes to the console and null is returned, the same
                // result as a number with no member.
                Console.WriteLine("Error: " + ex);
            }
            finally
            {
                conn.Close();
            }
            return alumno;
        }

        /// <summary>
        /// Records the member's access at this moment.
        /// </summary>
        public uRetorno registrarAcceso()
        {
            uRetorno ret = new uRetorno(true);
            SqlConnection conn = new SqlConnection(uConexion.cadena_conexion);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("insert into Acceso (numAlumno, momento) values (@numAlumno, @momento)", conn);
                cmd.Parameters.AddWithValue("@numAlumno", numAlumno);
                // The moment comes from this machine's clock, not from the database server's.
                cmd.Parameters.AddWithValue("@momento", DateTime.Now);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // A failure is not thrown: it comes back as Correcto false, with the exception's
                // text in Mensaje.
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

    public class cPersona
    {
        /// <summary>
        /// The photo, null when there is none.
        /// </summary>
        public byte[] fotografia { get; set; }
    }
}
