using System;

namespace xCore
{
    /// <summary>
    /// The result of an operation: Correcto, and Mensaje with the error's text when it failed.
    /// </summary>
    public class uRetorno
    {
        public bool Correcto;
        public string Mensaje = "";

        public uRetorno(bool correcto)
        {
            Correcto = correcto;
        }
    }

    public class uComun
    {
        /// <summary>
        /// Reports an error. The library has no window, so it goes to the error output.
        /// </summary>
        public static void mensaje_error(string titulo, cComun.enumClase clase, xComun.enum_errores error, string mensaje)
        {
            Console.Error.WriteLine(titulo + " (" + clase + ", " + error + "): " + mensaje);
        }
    }

    public class cComun
    {
        public enum enumClase { uSistema }
    }

    public class xComun
    {
        public enum enum_errores { error_general }
    }
}
