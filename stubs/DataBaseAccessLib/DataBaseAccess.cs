// Substituto da biblioteca externa DataBaseAccessLib (DataBaseAccess): apenas os membros que o projeto chama.
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace DataBaseAccessLib
{
    /// <summary>
    /// Executa SQL no SQL Server da conexão "defaultConnection". Cada @nome do SQL recebe o valor da
    /// propriedade pública de mesmo nome do objeto de origem.
    /// </summary>
    public class DataBaseAccess
    {
        private SqlConnection conexao;

        public string LastMessage { get; private set; }

        public bool open()
        {
            try
            {
                conexao = new SqlConnection(ConfigurationManager.ConnectionStrings["defaultConnection"].ConnectionString);
                conexao.Open();
                return true;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                return false;
            }
        }

        public void close()
        {
            if (conexao != null)
                conexao.Close();
        }

        public DataTable getDataTable(string sql, object source)
        {
            if (conexao == null && !open())
                throw new Exception(LastMessage);

            DataTable dt = new DataTable();
            using (SqlDataAdapter adapter = new SqlDataAdapter(CriarComando(sql, source)))
                adapter.Fill(dt);
            return dt;
        }

        public bool executeNonQuery(string sql, object source)
        {
            try
            {
                if (conexao == null && !open())
                    return false;
                CriarComando(sql, source).ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                return false;
            }
        }

        private SqlCommand CriarComando(string sql, object source)
        {
            SqlCommand comm = new SqlCommand(sql, conexao);
            foreach (Match m in Regex.Matches(sql, @"@(\w+)"))
            {
                var propriedade = source.GetType().GetProperty(m.Groups[1].Value);
                if (propriedade != null && !comm.Parameters.Contains(m.Value))
                    comm.Parameters.AddWithValue(m.Value, Util.GetDataValue(propriedade.GetValue(source, null)));
            }
            return comm;
        }
    }
}
