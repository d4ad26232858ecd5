/*
 * Stock query result. It echoes the EAN, gives the product description and uses two flags to tell
 * an unknown product apart from a known one that is not available.
 */
using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    [Serializable]
    [DataContract]
    public class RetornoEstoque: MessageEntity
    {
        public RetornoEstoque() { }

        #region :: Itens de Retorno do Produto ::

        [DataMember]
        public string EAN { get; set; }

        [DataMember]
        public string Descricao { get; set; }

        [DataMember]
        public bool ProdutoExiste { get; set; }

        [DataMember]
        public bool Disponivel { get; set; }

        #endregion
    }
}
