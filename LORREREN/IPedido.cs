/*
 * Declares the WCF order contract: create, cancel and track an order. Every operation takes a Key
 * string as its first argument.
 */
using System.ServiceModel;

namespace LORREREN
{
    [ServiceContract()]
    public interface IPedido
    {
        [OperationContract]
        RetornoPedido GerarPedido(string Key, PedidoFuncional Pedido);

        [OperationContract]
        RetornoCancelamento CancelaPedido(string Key, string IdPedido, string MotivoCancelamento);


        [OperationContract]
        RetornoAcompanhamento AcompanharPedido(string Key, string IdPedido);
    }
}
