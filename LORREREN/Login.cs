/*
 * Result of ILogin.Login, carrying a status, a message and a token, all as plain strings.
 */
using System;
using System.Runtime.Serialization;

namespace LORREREN
{
    [Serializable]
    [DataContract]
    public class Login
    {
        public Login() { }

        #region ::

        [DataMember]
        public string Mensagem { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string Token { get; set; }

        #endregion

    }
}
