/*
 * Describes an order as received by IPedido.GerarPedido: the customer, item lines, totals,
 * prescriber and authorization details. Members marked DataMember form the message contract. The
 * lower-case identifiers and the status, approval, invoicing and cancellation fields carry no
 * DataMember, so they keep default values when a request is deserialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORREREN
{
    [Serializable]
    [DataContract]
    public class PedidoFuncional
    {
        public PedidoFuncional() { }

        #region :: Propriedades ::
        /// <summary>
        /// These identifiers are outside the contract, so they are always zero in a freshly
        /// deserialized order.
        /// </summary>
        public int pedidoId { get; set; }
        public int pedidoIdGerado { get; set; }

        public int clienteId { get; set; }

        [DataMember]
        public int AutorizacaoFuncional { get; set; }

        [DataMember]
        public int NumeroSequencial { get; set; }

        /// <summary>
        /// DateTime is not nullable, so if a caller omits this date it arrives as
        /// DateTime.MinValue, not null. DataLimiteDispensacao behaves the same way.
        /// </summary>
        [DataMember]
        public DateTime DataAutorizacao { get; set; }

        [DataMember]
        public UsuarioFuncional Usuario { get; set; }

        /// <summary>
        /// If the caller omits the list, it stays null, so code that loops over the items must
        /// check for null first.
        /// </summary>
        [DataMember]
        public List<ItemPedido> ItensPedido { get; set; }

        [DataMember]
        public decimal ValorTotal { get; set; }

        [DataMember]
        public decimal ValorAVista { get; set; }

        [DataMember]
        public string CRM { get; set; } 

        [DataMember]
        public string UF_CRM { get; set; } 

        [DataMember]
        public string Observacao { get; set; }

        [DataMember]
        public string Operadora { get; set; }

        [DataMember]
        public decimal ValorFrete { get; set; }

        [DataMember]
        public DateTime DataLimiteDispensacao { get; set; }

        /// <summary>
        /// These lifecycle flags and dates sit outside the contract, so callers cannot set them
        /// through the service.
        /// </summary>
        public string pedidoStatus { get; set; }
        public bool pedidoAprovado { get; set; }
        public string usuarioAprovacao { get; set; }
        public DateTime DataAprovacao { get; set; }
        public bool pedidoFuncionalFinalizado { get; set; }
        public DateTime pedidoFuncionalFinalizaData { get; set; }
        public bool pedidoFaturado { get; set; }
        public DateTime pedidoFaturadoData { get; set; }
        public bool pedidoCancelado { get; set; }
        public DateTime pedidoCanceladoData { get; set; }
        public string pedidoCanceladoMotivo { get; set; }
        public bool IntegracaoFuncionalErroVenda { get; set; }
        #endregion
    }
}
