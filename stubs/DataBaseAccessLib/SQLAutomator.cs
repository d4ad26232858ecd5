// Substituto da biblioteca externa DataBaseAccessLib (SQLAutomator): o projeto só chama os construtores.
namespace DataBaseAccessLib
{
    public class SQLAutomator
    {
        public SQLAutomator(object entidade, string tabela, string chave, object conexao = null, object transacao = null)
        {
        }
    }
}
