/*
 * Starts the application by loading the core configuration, opening the database connections and
 * loading base system data. Each stage runs only when the previous one returned Correcto. After
 * all three succeed it sets a base user and opens the full-screen keypad window; any failure or
 * exception ends in a message box and no window opens.
 */
using System;
using System.Windows;
using xCore;
using ERP.ACCESS.Windows;


namespace ERP.ACCESS
{
    /// <summary>
    /// Lógica de interacción para App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                uSistema.masterPath = @"c:\MiniERP";
                uSistema.coreConfig = new uCoreConfig();
                // Reads c:\MiniERP\coreConfig.XML. The config is passed by ref, so the loader may
                // replace the instance just created.
                uRetorno retorno = uSistema.coreConfig.LoadCoreConfig(uSistema.masterPath + @"\coreConfig.XML", ref uSistema.coreConfig);
                // This is set after loading, so the working directory replaces whatever the load
                // left here. The keypad window builds its sound file paths from this value.
                uSistema.coreConfig.RutaSistema = System.IO.Directory.GetCurrentDirectory();

                if (retorno.Correcto)
                {
                    retorno = uSistema.InicializarConexiones(new uDatosConexion(uSistema.coreConfig));
                    if (retorno.Correcto)
                    {
                        retorno = SistemaACCESS.cargar_ds();
                        if (retorno.Correcto)
                        {                            
                            uSistema.userDataAndPrivileges.Usuario = new uUsuario("usuario", "Usuario Base", true, "");

                            wBotoneraModern wBotonera = new wBotoneraModern();
                            wBotonera.Show();
                        }
                        else MessageBox.Show("Error al Cargar DS (datos básicos) del Sistema: " + retorno.Mensaje);
                    }
                    else MessageBox.Show("Error al Inicializar Conexiones: " + retorno.Mensaje);
                }
                else
                {
                    MessageBox.Show("Error en inicio de aplicacion");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error en inicio de aplicacion: " + ex.Message);
            }
        }
    }
}
