/*
 * Declares the WCF stock query, which takes a key, an EAN and a quantity and returns a
 * RetornoEstoque.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace LORREREN
{
    [ServiceContract()]
    public interface IConsulta
    {
        [OperationContract]
        RetornoEstoque ConsultarEstoque(string Key, string EAN, decimal Quantidade);
    }
}
