/*
 * Describes one order line sent in PedidoFuncional.ItensPedido, extending PedidoItem from the data
 * entities library with EAN, prescriber and price fields.
 */
using System;
using KRAFTSALES.DATAENTITIES.Entidades;
using System.Runtime.Serialization;

namespace LORREREN
{
    [Serializable]
    [DataContract]
    public class ItemPedido: PedidoItem
    {
        public ItemPedido() { }

        #region ::

        /// <summary>
        /// This has no DataMember, so callers cannot send it and it is zero after deserialization.
        /// </summary>
        public int pedidoId { get; set; }

        [DataMember]
        public string EAN { get; set; }

        [DataMember]
        public string CRM { get; set; }

        [DataMember]
        public string UF_CRM { get; set; }

        [DataMember]
        public int Quantidade { get; set; }

        /// <summary>
        /// Nothing here ties ValorTotal to Quantidade times ValorUnitario.
        /// </summary>
        [DataMember]
        public decimal ValorTotal { get; set; }

        [DataMember]
        public decimal ValorUnitario { get; set; }

        #endregion
    }
}
