/*
 * Holds a user's login, name, active flag and password as public fields, all set by the
 * constructor. uUserDataAndPrivileges keeps the current user in Usuario.
 */
namespace xCore
{
    public class uUsuario
    {
        public string Login;
        public string Nombre;
        public bool Activo;
        public string Pass;

        public uUsuario(string login, string nombre, bool activo, string pass)
        {
            Login = login;
            Nombre = nombre;
            Activo = activo;
            Pass = pass;
        }
    }
}

namespace xCore.SecurityManage
{
    /// <summary>
    /// The user the program runs as.
    /// </summary>
    public class uUserDataAndPrivileges
    {
        public uUsuario Usuario;
    }
}
