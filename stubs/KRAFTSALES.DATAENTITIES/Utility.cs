// Substituto da biblioteca externa KRAFTSALES.DATAENTITIES (Utility.Utility): apenas o que o projeto chama.
using System.Configuration;

namespace KRAFTSALES.DATAENTITIES.Utility
{
    public static class Utility
    {
        public static string CONNECTIONSTRING
        {
            get { return ConfigurationManager.ConnectionStrings["defaultConnection"].ConnectionString; }
        }
    }
}
