/*
 * Base class for every Retorno result type, giving each one a Status string and a Message string.
 */
using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    [Serializable]
    [DataContract]
    public class MessageEntity
    {
        public MessageEntity() { }

        #region :: Itens de Retorno ::

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string Message { get; set; }

        #endregion
    }
}
