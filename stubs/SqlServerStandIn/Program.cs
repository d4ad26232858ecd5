// Stand-in do SQL Server (não é o SQL Server): escuta em 127.0.0.1 e guarda os dados num arquivo SQLite.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// Uso: SqlServerStandIn.exe banco.db [--porta 1433] [script.sql ...]. Os scripts T-SQL rodam
        /// na partida; depois cada cliente TDS é atendido na sua própria thread.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Uso: SqlServerStandIn.exe banco.db [--porta 1433] [script.sql ...]");
                return 2;
            }
            string arquivo = args[0];
            int indicePorta = Array.IndexOf(args, "--porta");
            int porta = indicePorta > 0 ? int.Parse(args[indicePorta + 1]) : 1433;
            using (var banco = new Sqlite(arquivo))
            {
                string erro;
                banco.Executar("PRAGMA journal_mode=WAL", null, out erro);
                foreach (var script in args.Skip(1).Where(a => a.EndsWith(".sql", StringComparison.OrdinalIgnoreCase)))
                {
                    banco.Executar(TsqlParaSqlite.Reescrever(File.ReadAllText(script)), null, out erro);
                    if (erro != null)
                    {
                        Console.Error.WriteLine(script + ": " + erro);
                        return 1;
                    }
                }
            }
            var ouvinte = new TcpListener(IPAddress.Loopback, porta);
            ouvinte.Start();
            Console.WriteLine("SqlServerStandIn pronto em 127.0.0.1," + porta);
            while (true)
            {
                TcpClient cliente = ouvinte.AcceptTcpClient();
                new Thread(() =>
                {
                    try { new SessaoTds(cliente, arquivo).Atender(); }
                    catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
                    finally { cliente.Close(); }
                }) { IsBackground = true }.Start();
            }
        }
    }
}
