using System;
using ERP.CEED.Clase;
using ERP.CEED.Clase.Maestros;
using Xunit;

namespace ERP.Tests
{
    /// <summary>
    /// The enter key of the keypad, in the order btn_PRESS joins the calls.
    /// </summary>
    public class AccesoTests
    {
        /// <summary>
        /// With 30 days, calcularTotalPendienteDeCobro counts only charges dated before today minus
        /// 29 days at midnight.
        /// </summary>
        const int DiasMes = 30;

        public AccesoTests()
        {
            Servidor.Conectar();
        }

        static decimal Pendiente(long numAlumno)
        {
            var cargo = new cAlumnoCobroCargo();
            Assert.True(cargo.calcularTotalPendienteDeCobro(numAlumno, DiasMes).Correcto);
            return cargo.importeHaber;
        }

        [Fact]
        public void AlumnoAlDia_EntraConFotoYNoDebeNada()
        {
            Servidor.Ejecutar("insert into Alumno values (@p0, @p1, @p2)", 1001L, "Ana", new byte[] { 1, 2, 3 });
            // The fourth value is the collection date. This charge was collected 35 days ago, so
            // although it is 40 days old it adds nothing.
            Servidor.Ejecutar("insert into AlumnoCobroCargo values (@p0, @p1, @p2, @p3)", 1001L, DateTime.Today.AddDays(-40), 30.00m, DateTime.Today.AddDays(-35));

            cuAlumno alumno = cuAlumno.Buscar(1001);
            Assert.Equal(new byte[] { 1, 2, 3 }, alumno.Persona.fotografia);
            Assert.True(alumno.registrarAcceso().Correcto);
            Assert.Equal(1, Convert.ToInt32(Servidor.Leer("select count(*) from Acceso where numAlumno = 1001")));
            Assert.Equal(0m, Pendiente(1001));
        }

        [Fact]
        public void AlumnoConCargoVencido_DebeSuImporte()
        {
            Servidor.Ejecutar("insert into Alumno (numAlumno, nombre) values (@p0, @p1)", 1002L, "Luis");
            // Dated 18:00 on the day 30 days ago, which is still before the limit of today minus
            // 29 days at 00:00, so the 45.50 counts.
            Servidor.Ejecutar("insert into AlumnoCobroCargo values (@p0, @p1, @p2, @p3)", 1002L, DateTime.Today.AddDays(-DiasMes).AddHours(18), 45.50m, DBNull.Value);

            cuAlumno alumno = cuAlumno.Buscar(1002);
            Assert.Null(alumno.Persona.fotografia);
            Assert.True(alumno.registrarAcceso().Correcto);
            Assert.Equal(45.50m, Pendiente(1002));
        }

        [Fact]
        public void Pendiente_NoCuentaElMesDeGraciaNiLoCobrado()
        {
            Servidor.Ejecutar("insert into Alumno (numAlumno, nombre) values (@p0, @p1)", 1003L, "Eva");
            // Dated exactly at the limit, today minus 29 days at midnight. The strict < in the
            // query leaves it out.
            Servidor.Ejecutar("insert into AlumnoCobroCargo values (@p0, @p1, @p2, @p3)", 1003L, DateTime.Today.AddDays(1 - DiasMes), 20.00m, DBNull.Value);
            Assert.Equal(0m, Pendiente(1003));

            // Old enough to count, but collected, so the sum stays 0.
            Servidor.Ejecutar("insert into AlumnoCobroCargo values (@p0, @p1, @p2, @p3)", 1003L, DateTime.Today.AddDays(-60), 25.00m, DateTime.Today.AddDays(-50));
            Assert.Equal(0m, Pendiente(1003));
        }

        [Fact]
        public void NumeroSinAlumno_BuscarDaNull()
        {
            Assert.Null(cuAlumno.Buscar(12345));
        }

        [Fact]
        public void RegistrarAcceso_SinTablaFallaConMensaje()
        {
            // Without the table the insert fails on the server, and the error text comes back
            // through ret.Mensaje.
            Servidor.Ejecutar("drop table Acceso");

            // No Buscar is needed, because registrarAcceso uses only numAlumno.
            var ret = new cuAlumno { numAlumno = 1001 }.registrarAcceso();

            Assert.False(ret.Correcto);
            Assert.Contains("Acceso", ret.Mensaje);
        }
    }
}
