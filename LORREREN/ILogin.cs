/*
 * Declares the WCF contract that takes a user name and password and returns a Login result.
 */
using System.ServiceModel;

namespace LORREREN
{
    [ServiceContract()]
    public interface ILogin
    {
        [OperationContract]
        Login Login(string Usuario, string Senha);
    }
}
