/*
 * Holds a postal address as a WCF data contract nested in UsuarioFuncional. Only members marked
 * DataMember are part of the message, so the two identifier properties stay outside it.
 */
using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    [Serializable]
    [DataContract]
    public class EnderecoFuncional
    {
        public EnderecoFuncional() { }

        #region :: Propriedades ::

        /// <summary>
        /// This and clienteId carry no DataMember, so a deserialized address leaves them at zero.
        /// </summary>
        public int enderecoId { get; set; }

        public int clienteId { get; set; }

        [DataMember]
        public string Bairro { get; set; }

        [DataMember]
        public string CEP { get; set; }

        [DataMember]
        public string Cidade { get; set; }

        [DataMember]
        public string Complemento { get; set; }

        [DataMember]
        public string Logradouro { get; set; }

        [DataMember]
        public string Numero { get; set; }

        [DataMember]
        public string UF { get; set; }

        #endregion

    }
}
