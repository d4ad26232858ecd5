/*
 * Exercises the login, stock query and order operations over SOAP channels from Ambiente, then
 * checks both the returned status objects and the database rows through Ambiente.Executar. Most
 * tests first get a token through Key, which logs in with the configured user and password.
 * NovoPedido builds a valid order, and PedidoComGerado links it to a ksPedido row written straight
 * into the database. All tests share one database, and the class sits in the "Ambiente"
 * collection, so xUnit does not run it in parallel with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Xunit;

namespace LORREREN.Tests
{
    /// <summary>As operações do serviço, chamadas como o parceiro chama: SOAP pelo host em execução.</summary>
    [Collection("Ambiente")]
    public class ServicoTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own three
        /// channels.
        /// </summary>
        private readonly ILogin login = Ambiente.Canal<ILogin>("Login");
        private readonly IConsulta consulta = Ambiente.Canal<IConsulta>("Consulta");
        private readonly IPedido pedidos = Ambiente.Canal<IPedido>("Pedido");

        /// <summary>
        /// The login status is not checked here, so a failed login passes its token on and the next
        /// call fails; LoginDaTokenSoParaUsuarioESenhaCertos covers the login itself.
        /// </summary>
        private string Key()
        {
            return login.Login(ConfigurationManager.AppSettings["Usuario"], ConfigurationManager.AppSettings["Senha"]).Token;
        }

        /// <summary>
        /// Only the items vary. With no arguments ItensPedido is an empty list, not null, which
        /// lets GerarPedidoSemItensOuSemUsuarioNaoGravaNada tell the empty case from the null case.
        /// ValorTotal stays 30 whatever the items add up to.
        /// </summary>
        private static PedidoFuncional NovoPedido(params ItemPedido[] itens)
        {
            return new PedidoFuncional
            {
                AutorizacaoFuncional = 123,
                ValorTotal = 30m,
                Usuario = new UsuarioFuncional { Nome = "Gil", CPF = "09876543210", ddd_fixo = "011", telefone_fixo = "0800-7777", Endereco = new EnderecoFuncional { CEP = "01001-000", Cidade = "São Paulo" } },
                ItensPedido = new List<ItemPedido>(itens)
            };
        }

        /// <summary>Um pedido do parceiro que já gerou o pedido ksPedido de número e situação dados.</summary>
        private string PedidoComGerado(string key, int pedidoIdGerado, string situacao)
        {
            // The partner order has to exist first, because the UPDATE below needs its pedidoId,
            // taken from CodigoPedido as an int.
            string id = pedidos.GerarPedido(key, NovoPedido(new ItemPedido { EAN = "333", Quantidade = 1 })).CodigoPedido;
            // Each caller passes its own ksPedido id (9601, 9701) so that rows from different
            // tests do not collide in the shared database.
            Ambiente.Executar("INSERT INTO ksPedido (pedidoId, pedidoSituacao) VALUES (@p0, @p1)", pedidoIdGerado, situacao);
            Ambiente.Executar("UPDATE ksPedidoFuncional SET pedidoIdGerado = @p0 WHERE pedidoId = @p1", pedidoIdGerado, int.Parse(id));
            return id;
        }

        private static long Contar(string sql, params object[] valores)
        {
            // Executar returns the scalar boxed as object, and Convert.ToInt64 makes every count a
            // long, so assertions compare against 1L and against earlier counts.
            return Convert.ToInt64(Ambiente.Executar(sql, valores));
        }

        [Fact]
        public void LoginDaTokenSoParaUsuarioESenhaCertos()
        {
            Login certo = login.Login(ConfigurationManager.AppSettings["Usuario"], ConfigurationManager.AppSettings["Senha"]);
            Assert.Equal("OK", certo.Status);
            Assert.False(string.IsNullOrEmpty(certo.Token));

            // A wrong password and empty credentials must both give ERRO, a message, and no token.
            foreach (var errado in new[] { login.Login(ConfigurationManager.AppSettings["Usuario"], "errada"), login.Login("", "") })
            {
                Assert.Equal("ERRO", errado.Status);
                Assert.False(string.IsNullOrEmpty(errado.Mensagem));
                Assert.True(string.IsNullOrEmpty(errado.Token));
            }
        }

        [Fact]
        public void KeyNaoEmitidaRecebeErroEmTodaOperacao()
        {
            // The count taken before and after shows that GerarPedido with a key that was never
            // issued writes no order row.
            long pedidosAntes = Contar("SELECT COUNT(*) FROM ksPedidoFuncional");
            Assert.Equal("ERRO", consulta.ConsultarEstoque("inventada", "1", 1).Status);
            Assert.Equal("ERRO", pedidos.GerarPedido("inventada", NovoPedido(new ItemPedido { EAN = "1", Quantidade = 1 })).Status);
            Assert.Equal("ERRO", pedidos.CancelaPedido("inventada", "1", "x").Status);
            // A null key is refused the same way as an invented one.
            Assert.Equal("ERRO", pedidos.AcompanharPedido(null, "1").Status);
            Assert.Equal(pedidosAntes, Contar("SELECT COUNT(*) FROM ksPedidoFuncional"));
        }

        [Fact]
        public void ConsultarEstoqueDisponivelQuandoUmEstabelecimentoCobre()
        {
            // Going by the assertions below, 60 units are available and 61 are not, even though 60
            // plus 40 is 100. The test name reads this as one establishment having to cover the
            // whole quantity.
            Estoque.CriarItem(9501, "7890009501", new[] { 1, 2 }, new[] { 60m, 40m });
            string key = Key();

            RetornoEstoque cabe = consulta.ConsultarEstoque(key, "7890009501", 60);
            Assert.Equal("OK", cabe.Status);
            Assert.Equal("7890009501", cabe.EAN);
            Assert.True(cabe.ProdutoExiste);
            Assert.Equal("Item 9501", cabe.Descricao);
            Assert.True(cabe.Disponivel);

            Assert.False(consulta.ConsultarEstoque(key, "7890009501", 61).Disponivel);
            // An unknown EAN is not an error: the status stays OK and only ProdutoExiste is false.
            RetornoEstoque desconhecido = consulta.ConsultarEstoque(key, "0000000000", 1);
            Assert.Equal("OK", desconhecido.Status);
            Assert.False(desconhecido.ProdutoExiste);
        }

        [Fact]
        public void GerarPedidoGravaClienteEnderecoPedidoEItens()
        {
            // The second item has no ValorUnitario, so a missing unit price must not block the
            // order.
            RetornoPedido retorno = pedidos.GerarPedido(Key(), NovoPedido(new ItemPedido { EAN = "111", Quantidade = 2, ValorUnitario = 10m, ValorTotal = 20m }, new ItemPedido { EAN = "222", Quantidade = 1, ValorTotal = 10m }));

            Assert.Equal("OK", retorno.Status);
            Assert.True(retorno.PedidoGerado);
            int id = int.Parse(retorno.CodigoPedido);
            // A new partner order starts as PENDENTE.
            Assert.Equal("PENDENTE", Ambiente.Executar("SELECT pedidoStatus FROM ksPedidoFuncional WHERE pedidoId = @p0", id));
            Assert.Equal(2L, Contar("SELECT COUNT(*) FROM ksPedidoItemFuncional WHERE pedidoId = @p0", id));
            // The joins prove that the client and address rows were written and linked to the
            // order through clienteId, not only that some rows exist.
            Assert.Equal(1L, Contar(@"SELECT COUNT(*) FROM ksPedidoFuncional P
                                      INNER JOIN ksClienteFuncional C ON C.clienteId = P.clienteId
                                      INNER JOIN ksClienteEnderecoFuncional E ON E.clienteId = C.clienteId
                                      WHERE P.pedidoId = @p0 AND C.telefone_fixo = '0800-7777' AND E.CEP = '01001-000'", id));
        }

        [Fact]
        public void GerarPedidoSemItensOuSemUsuarioNaoGravaNada()
        {
            string key = Key();
            long clientesAntes = Contar("SELECT COUNT(*) FROM ksClienteFuncional");
            var semUsuario = NovoPedido(new ItemPedido { EAN = "1", Quantidade = 1 });
            semUsuario.Usuario = null;
            var semItens = NovoPedido();
            semItens.ItensPedido = null;

            // Covers an empty item list, a null item list and a null user; each must return ERRO
            // with PedidoGerado false.
            foreach (var pedido in new[] { NovoPedido(), semItens, semUsuario })
            {
                RetornoPedido retorno = pedidos.GerarPedido(key, pedido);
                Assert.Equal("ERRO", retorno.Status);
                Assert.False(retorno.PedidoGerado);
            }
            // The client count is compared because the client is written before the order, so a
            // partial write would show up here.
            Assert.Equal(clientesAntes, Contar("SELECT COUNT(*) FROM ksClienteFuncional"));
        }

        [Fact]
        public void GerarPedidoDesfazTudoQuandoUmaInclusaoFalha()
        {
            string key = Key();
            long clientesAntes = Contar("SELECT COUNT(*) FROM ksClienteFuncional");
            // Sem a tabela dos itens, a última inclusão falha (ALTER TABLE ... RENAME é SQL do stand-in).
            Ambiente.Executar("ALTER TABLE ksPedidoItemFuncional RENAME TO ksPedidoItemFuncionalFora");
            try
            {
                RetornoPedido retorno = pedidos.GerarPedido(key, NovoPedido(new ItemPedido { EAN = "1", Quantidade = 1 }));
                Assert.Equal("ERRO", retorno.Status);
                Assert.False(string.IsNullOrEmpty(retorno.Message));
            }
            finally
            {
                // The rename back sits in finally so the shared database gets its items table
                // again even when an assertion above throws.
                Ambiente.Executar("ALTER TABLE ksPedidoItemFuncionalFora RENAME TO ksPedidoItemFuncional");
            }
            // An unchanged client count shows that the client, address and order inserts made
            // before the failing one were undone as a whole.
            Assert.Equal(clientesAntes, Contar("SELECT COUNT(*) FROM ksClienteFuncional"));
        }

        [Fact]
        public void CancelaPedidoCancelaOPedidoGeradoEOPedidoDoParceiro()
        {
            string key = Key();
            string id = PedidoComGerado(key, 9601, "PENDENTE");

            RetornoCancelamento retorno = pedidos.CancelaPedido(key, id, "Desistência");

            Assert.Equal("OK", retorno.Status);
            Assert.True(retorno.IsOk);
            // The cancellation user must be the configured user name, and the reason and date must
            // land on the generated ksPedido row.
            Assert.Equal(1L, Contar("SELECT COUNT(*) FROM ksPedido WHERE pedidoId = 9601 AND pedidoSituacao = 'CANCELADO' AND pedidoMotivoDescricao = 'Desistência' AND usuarioIdMotivo = @p0 AND pedidoDataCancelamento IS NOT NULL", ConfigurationManager.AppSettings["Usuario"]));
            // The partner row must mirror the cancellation in its own columns.
            Assert.Equal(1L, Contar("SELECT COUNT(*) FROM ksPedidoFuncional WHERE pedidoId = @p0 AND pedidoCancelado = 1 AND pedidoStatus = 'CANCELADO' AND pedidoCanceladoMotivo = 'Desistência' AND pedidoCanceladoData IS NOT NULL", int.Parse(id)));

            // An order already cancelled cannot be cancelled again.
            RetornoCancelamento deNovo = pedidos.CancelaPedido(key, id, "De novo");
            Assert.Equal("ERRO", deNovo.Status);
            Assert.False(deNovo.IsOk);
        }

        [Fact]
        public void CancelaPedidoRecusaFaturadoEDesconhecido()
        {
            string key = Key();
            string id = PedidoComGerado(key, 9701, "FATURADO");

            RetornoCancelamento faturado = pedidos.CancelaPedido(key, id, "Tarde demais");
            Assert.Equal("ERRO", faturado.Status);
            Assert.False(faturado.IsOk);
            // Both checks confirm that the refusal left the FATURADO row and the PENDENTE partner
            // row unchanged.
            Assert.Equal("FATURADO", Ambiente.Executar("SELECT pedidoSituacao FROM ksPedido WHERE pedidoId = 9701"));
            Assert.Equal("PENDENTE", Ambiente.Executar("SELECT pedidoStatus FROM ksPedidoFuncional WHERE pedidoId = @p0", int.Parse(id)));

            // An unknown partner id is refused with ERRO.
            RetornoCancelamento desconhecido = pedidos.CancelaPedido(key, "999999", "x");
            Assert.Equal("ERRO", desconhecido.Status);
            Assert.False(desconhecido.IsOk);
        }

        [Fact]
        public void AcompanharPedidoMostraOPedidoGeradoECancelamento()
        {
            string key = Key();
            string id = pedidos.GerarPedido(key, NovoPedido(new ItemPedido { EAN = "555", Quantidade = 1 })).CodigoPedido;

            // No ksPedido row is linked yet, so PedidoGerado is false and both dates are null.
            RetornoAcompanhamento pendente = pedidos.AcompanharPedido(key, id);
            Assert.Equal("OK", pendente.Status);
            Assert.False(pendente.PedidoGerado);
            Assert.Equal("PENDENTE", pendente.PedidoStatus);
            Assert.Null(pendente.DataPedidoGerado);
            Assert.Null(pendente.DataCancelamento);

            // The generated order and the cancellation fields are written straight into the
            // database, without going through CancelaPedido.
            Ambiente.Executar("INSERT INTO ksPedido (pedidoId, pedidoSituacao, pedidoData) VALUES (@p0, 'FATURADO', @p1)", 9801, new DateTime(2026, 12, 10, 8, 0, 0));
            Ambiente.Executar("UPDATE ksPedidoFuncional SET pedidoIdGerado = @p0, pedidoCancelado = 1, pedidoCanceladoData = @p1, pedidoCanceladoMotivo = 'Motivo' WHERE pedidoId = @p2", 9801, new DateTime(2026, 12, 11, 9, 0, 0), int.Parse(id));

            RetornoAcompanhamento gerado = pedidos.AcompanharPedido(key, id);
            Assert.Equal(9801, gerado.PedidoIdGerado);
            Assert.True(gerado.PedidoGerado);
            Assert.Equal("FATURADO", gerado.PedidoStatus);
            // Going by this assertion, a FATURADO order counts as printed.
            Assert.True(gerado.PedidoImpresso);
            Assert.Equal(new DateTime(2026, 12, 10, 8, 0, 0), gerado.DataPedidoGerado);
            Assert.True(gerado.PedidoCancelado);
            Assert.Equal(new DateTime(2026, 12, 11, 9, 0, 0), gerado.DataCancelamento);
            Assert.Equal("Motivo", gerado.MotivoCancelamento);
            // The delivery date stays null because the ksPedido row was inserted with only its id,
            // situation and date.
            Assert.Null(gerado.DataPedidoEntregue);

            // An unknown partner id gives ERRO.
            Assert.Equal("ERRO", pedidos.AcompanharPedido(key, "999999").Status);
        }
    }
}
