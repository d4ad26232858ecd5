using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace LORREREN.Tests
{
    /// <summary>
    /// O stand-in do SQL Server num banco novo com o esquema, e o host do serviço aberto como o
    /// programa o abre.
    /// </summary>
    public class Ambiente : IDisposable
    {
        public static string Conexao => ConfigurationManager.ConnectionStrings["defaultConnection"].ConnectionString;

        private readonly Process standIn;
        private readonly ServiceHost host;

        public Ambiente()
        {
            string pasta = AppDomain.CurrentDomain.BaseDirectory;
            string raiz = pasta;
            // Walks up from the output folder to the first parent that has LORREREN/sql. If there
            // is none, GetDirectoryName ends at null and the next Path.Combine throws.
            while (!Directory.Exists(Path.Combine(raiz, "LORREREN", "sql")))
                raiz = Path.GetDirectoryName(raiz);
            string banco = Path.Combine(Path.GetTempPath(), "lorreren-" + Guid.NewGuid().ToString("N") + ".db");
            string porta = new SqlConnectionStringBuilder(Conexao).DataSource.Split(',')[1];
            standIn = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" --porta {2} \"{3}\"",
                Path.Combine(pasta, "SqlServerStandIn.exe"), banco, porta, Path.Combine(raiz, "LORREREN", "sql", "schema.sql")))
            { UseShellExecute = false });
            for (int tentativa = 0; ; tentativa++)
            {
                try { new TcpClient("127.0.0.1", int.Parse(porta)).Close(); break; }
                catch (SocketException) when (tentativa < 300 && !standIn.HasExited) { Thread.Sleep(100); }
            }
            host = Program.AbrirHost();
        }

        public void Dispose()
        {
            host.Close();
            standIn.Kill();
        }

        /// <summary>Executa SQL do teste com os valores em @p0, @p1...</summary>
        public static object Executar(string sql, params object[] valores)
        {
            using (var conexao = new SqlConnection(Conexao))
            using (var comando = new SqlCommand(sql, conexao))
            {
                for (int i = 0; i < valores.Length; i++)
                    comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
                conexao.Open();
                return comando.ExecuteScalar();
            }
        }

        public static T Canal<T>(string endpoint)
        {
            var endereco = new Uri(new Uri(ConfigurationManager.AppSettings["EnderecoBase"]), endpoint);
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(endereco)).CreateChannel();
        }
    }

    /// <summary>
    /// xUnit creates one Ambiente before the first class marked [Collection("Ambiente")] and
    /// disposes it after the last one.
    /// </summary>
    [CollectionDefinition("Ambiente")]
    public class AmbienteColecao : ICollectionFixture<Ambiente> { }
}
