using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    /// <summary>
    /// Reply to IPedido.CancelaPedido; Status and Message come from MessageEntity.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RetornoCancelamento: MessageEntity
    {
        public RetornoCancelamento() { }

        #region :: Itens de Retorno ::

        /// <summary>
        /// IsOk = true : Caso o cancelamento/estorno tenha sido efetuado com sucesso.
        /// IsOk = false : Caso o estorno não tenha sido efetuado e só seja possível o cancelamento, a nova rotina deverá ser chamada logo em seguida.
        /// </summary>
        [DataMember]
        public bool IsOk { get; set; }

        /// <summary>
        /// Free text alongside IsOk; it carries no defined codes.
        /// </summary>
        [DataMember]
        public string Observacao { get; set; }



        #endregion
    }
}
