// Stand-in do SQL Server (não é o SQL Server): reescreve o T-SQL que o projeto usa no SQL do SQLite.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TsqlParaSqlite
    {
        static readonly RegexOptions Opcoes = RegexOptions.IgnoreCase;

        /// <summary>
        /// WITH (NOLOCK) e dbo. saem; ISNULL vira IFNULL; SCOPE_IDENTITY() vira last_insert_rowid();
        /// chaves IDENTITY(1,1) viram chaves autoincrement; texto de tabela compara sem caixa; um
        /// SELECT logo após ")" fora de parênteses começa outra instrução. Literais ficam como estão.
        /// </summary>
        public static string Reescrever(string sql)
        {
            bool criaTabela = Regex.IsMatch(sql, @"\bCREATE\s+TABLE\b", Opcoes);
            string[] partes = Regex.Split(sql, "('(?:[^']|'')*')");
            var saida = new StringBuilder();
            int profundidade = 0;
            for (int p = 0; p < partes.Length; p++)
            {
                if (p % 2 == 1)
                {
                    saida.Append(partes[p]);
                    continue;
                }
                string trecho = partes[p];
                trecho = Regex.Replace(trecho, @"WITH\s*\(\s*NOLOCK\s*\)", "", Opcoes);
                trecho = Regex.Replace(trecho, @"\bdbo\.", "", Opcoes);
                trecho = Regex.Replace(trecho, @"\bISNULL\s*\(", "IFNULL(", Opcoes);
                trecho = Regex.Replace(trecho, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", Opcoes);
                trecho = Regex.Replace(trecho, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY)?", "INTEGER PRIMARY KEY AUTOINCREMENT", Opcoes);
                if (criaTabela)
                    trecho = Regex.Replace(trecho, @"\b(n?varchar|n?char)\s*\(\s*\d+\s*\)", "$0 COLLATE NOCASE", Opcoes);
                for (int i = 0; i < trecho.Length; i++)
                {
                    char c = trecho[i];
                    if (c == '(') profundidade++;
                    if (c == ')') profundidade--;
                    saida.Append(c);
                    if (c == ')' && profundidade == 0 && Regex.IsMatch(trecho.Substring(i + 1), @"^\s*SELECT\b", Opcoes))
                        saida.Append(';');
                }
            }
            return saida.ToString();
        }
    }
}
