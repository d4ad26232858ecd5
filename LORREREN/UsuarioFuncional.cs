/*
 * Customer data attached to a PedidoFuncional: card, CPF, name, landline and mobile phones split
 * into area code and number, and a nested EnderecoFuncional address.
 */
using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    [Serializable]
    [DataContract]
    public class UsuarioFuncional
    {
        public UsuarioFuncional() { }

        #region :: Propriedades ::

        /// <summary>
        /// This has no DataMember, so it is never read from a request and stays zero after
        /// deserialization.
        /// </summary>
        public int ClienteId { get; set; }

        [DataMember]
        public String Cartao { get; set; }

        [DataMember]
        public String CPF { get; set; }

        [DataMember]
        public String ddd_fixo { get; set; }

        [DataMember]
        public String telefone_fixo { get; set; }

        [DataMember]
        public String ddd_celular { get; set; }

        [DataMember]
        public String telefone_celular { get; set; }

        [DataMember]
        public String Nome { get; set; }

        [DataMember]
        public EnderecoFuncional Endereco { get; set; }

        #endregion

    }
}
