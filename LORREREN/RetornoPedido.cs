/*
 * Result of IPedido.GerarPedido. PedidoGerado tells whether the order was created, CodigoPedido
 * carries its code as a string and Observacao adds free text.
 */
using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    [Serializable]
    [DataContract]
    public class RetornoPedido: MessageEntity
    {
        public RetornoPedido() { }

        #region :: Itens Retorno Pedido ::

        [DataMember]
        public bool PedidoGerado { get; set; }

        [DataMember]
        public string Observacao { get; set; }

        [DataMember]
        public string CodigoPedido { get; set; }




        #endregion
    }
}
