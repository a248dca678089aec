using System;
using System.Data.SqlClient;
using xCore;

namespace ERP.CEED.Clase.Maestros
{
    /// <summary>
    /// The charges made to a member.
    /// </summary>
    public class cAlumnoCobroCargo
    {
        /// <summary>
        /// What the member owes, set by calcularTotalPendienteDeCobro.
        /// </summary>
        public decimal importeHaber { get; set; }

        /// <summary>
        /// Sets importeHaber to the sum of the member's charges not yet collected and dated
        /// diasMes days or more before today (a month's grace), 0 when there are none.
        /// </summary>
        public uRetorno calcularTotalPendienteDeCobro(long numAlumno, int diasMes)
        {
            uRetorno ret = new uRetorno(true);
            importeHaber = 0;
            SqlConnection conn = new SqlConnection(uConexion.cadena_conexion);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("select sum(importe) from AlumnoCobroCargo where numAlumno = @numAlumno and fechaCobro is null and fecha < @fechaLimite", conn);
                cmd.Parameters.AddWithValue("@numAlumno", numAlumno);
                // Before the day after the one diasMes days ago: any time of that day counts.
                cmd.Parameters.AddWithValue("@fechaLimite", DateTime.Today.AddDays(1 - diasMes));
                object total = cmd.ExecuteScalar();
                if (total != DBNull.Value) importeHaber = Convert.ToDecimal(total);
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
}
