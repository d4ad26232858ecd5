using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;

namespace LORREREN
{
    /// <summary>
    /// Hospeda o ServicoFuncional: um endpoint BasicHttpBinding por contrato, no endereço base do
    /// App.config, até o processo ser parado.
    /// </summary>
    public static class Program
    {
        public static ServiceHost AbrirHost()
        {
            ServiceHost host = new ServiceHost(typeof(ServicoFuncional), new Uri(ConfigurationManager.AppSettings["EnderecoBase"]));
            host.AddServiceEndpoint(typeof(ILogin), new BasicHttpBinding(), "Login");
            host.AddServiceEndpoint(typeof(IConsulta), new BasicHttpBinding(), "Consulta");
            host.AddServiceEndpoint(typeof(IPedido), new BasicHttpBinding(), "Pedido");
            host.Open();
            return host;
        }

        public static void Main()
        {
            ServiceHost host = AbrirHost();
            Console.WriteLine("LORREREN no ar em " + host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
