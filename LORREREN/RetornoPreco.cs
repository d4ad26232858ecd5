using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    /// <summary>
    /// Price lookup reply.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RetornoPreco: MessageEntity
    {
        public RetornoPreco() { }

        #region :: Itens de Retorno ::

        /// <summary>
        /// IsOk = true : A consulta encontrou o preço.
        /// IsOk = false : A consulta não encontrou o preço, nesse caso o produto poderá não estar cadastrado ou a informação da tabela de 
        ///                preço esta divergente entre os sistemas.
        /// </summary>
        [DataMember]
        public bool IsOk { get; set; }

        /// <summary>
        /// Separate from IsOk, so a product can exist and still have no price found.
        /// </summary>
        [DataMember]
        public bool ProdutoExiste { get; set; }

        [DataMember]
        public string Observacao { get; set; }

        /// <summary>
        /// Zero by default, so it holds a real price only when IsOk is true.
        /// </summary>
        [DataMember]
        public decimal Preco { get; set; }



        #endregion
    }
}
