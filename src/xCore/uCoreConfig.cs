using System;
using System.IO;
using System.Xml.Serialization;

namespace xCore
{
    /// <summary>
    /// The settings of coreConfig.XML: the program's folder, the SQL Server connection and
    /// the code that closes the keypad (none when CodigoSalida is missing).
    /// </summary>
    public class uCoreConfig
    {
        public string RutaSistema { get; set; }
        public string Servidor { get; set; }
        public string BaseDATOS { get; set; }
        public string Login { get; set; }
        public string Pass { get; set; }
        public string CodigoSalida { get; set; }

        /// <summary>
        /// Reads the XML file into coreConfig. Correcto is false when the file is missing or unreadable.
        /// </summary>
        public uRetorno LoadCoreConfig(string ruta, ref uCoreConfig coreConfig)
        {
            uRetorno ret = new uRetorno(true);
            try
            {
                using (FileStream fichero = File.OpenRead(ruta))
                    coreConfig = (uCoreConfig)new XmlSerializer(typeof(uCoreConfig)).Deserialize(fichero);
            }
            catch (Exception ex)
            {
                ret.Correcto = false;
                ret.Mensaje = ex.Message;
            }
            return ret;
        }
    }
}
