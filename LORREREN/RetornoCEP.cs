using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    /// <summary>
    /// Postcode lookup reply. Callers read IsCEPValido rather than parsing Status.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RetornoCEP : MessageEntity
    {
        public RetornoCEP() { }

        #region :: Itens de Retorno ::

        /// <summary>
        /// IsCEPValido = true : CEP foi encontrado na vase dos Correios.
        /// IsCEPValido = false : O CEP informado não foi encontrado na base dos Correios.
        /// </summary>
        [DataMember]
        public bool IsCEPValido { get; set; }

        /// <summary>
        /// Free-text detail. Its content is not bound to IsCEPValido.
        /// </summary>
        [DataMember]
        public string Observacao { get; set; }



        #endregion
    }
}
