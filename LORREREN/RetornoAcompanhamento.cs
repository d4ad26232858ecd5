/*
 * Tracking result for IPedido.AcompanharPedido. It follows an order through generated, printed,
 * separated, carrier, delivered and cancelled stages. Each stage pairs a bool flag with a nullable
 * date, alongside the generated order id and a free-text status.
 */
using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    [Serializable]
    [DataContract]
    public class RetornoAcompanhamento : MessageEntity
    {
        public RetornoAcompanhamento() { }

        #region :: Itens de Retorno ::
        
        [DataMember]
        public int PedidoIdGerado { get; set; }

        [DataMember]
        public bool PedidoGerado { get; set; }

        [DataMember]
        public string PedidoStatus { get; set; }

        /// <summary>
        /// Unlike the order's own dates, these are nullable, so a stage that has not been reached
        /// can be sent as null rather than DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? DataPedidoGerado { get; set; }

        [DataMember]
        public bool PedidoImpresso { get; set; }
        
        [DataMember]
        public DateTime? DataPedidoImpresso { get; set; }

        [DataMember]
        public bool PedidoSeparado { get; set; }

        [DataMember]
        public DateTime? DataPedidoSeparado { get; set; }
        
        [DataMember]
        public bool PedidoTransportadora { get; set; }
        
        /// <summary>
        /// DataPartida and CodRastreamento belong to the carrier stage flagged by
        /// PedidoTransportadora.
        /// </summary>
        [DataMember]
        public DateTime? DataPartida { get; set; }

        [DataMember]
        public string CodRastreamento { get; set; }

        [DataMember]
        public bool PedidoEntregue { get; set; }

        [DataMember]
        public DateTime? DataPedidoEntregue { get; set; }

        [DataMember]
        public bool PedidoCancelado { get; set; }

        /// <summary>
        /// This date pairs with MotivoCancelamento below for the cancellation stage.
        /// </summary>
        [DataMember]
        public DateTime? DataCancelamento { get; set; }

        [DataMember]
        public string MotivoCancelamento { get; set; }

        [DataMember]
        public string Observacao { get; set; }



        #endregion
    }
}
