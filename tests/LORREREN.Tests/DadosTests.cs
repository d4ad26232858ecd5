/*
 * Tests the data classes that other programs call, against the shared Ambiente database. Each
 * record type is inserted in two ways: the parameterless Incluir, which returns the new id, and
 * Incluir(SqlCommand) inside a committed transaction, after which the id is read back from the
 * object's property. The tests then read the records back through ListarFiltro or the other query
 * methods. Rows in tables those classes do not write are seeded with Ambiente.Executar and the
 * Estoque helpers. Because every test shares one database, the fixed ids (9101, 9201, 9301,
 * 9401–9404) differ between tests, and checks on full listings use Contains or counts, not exact
 * contents.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace LORREREN.Tests
{
    /// <summary>As chamadas da camada de dados que os outros programas da distribuidora fazem.</summary>
    [Collection("Ambiente")]
    public class DadosTests
    {
        /// <summary>Roda as inclusões por Incluir(SqlCommand) numa transação, como o serviço faz.</summary>
        private static void NaTransacao(Action<SqlCommand> acao)
        {
            // The action gets a command that already has its connection and transaction and must
            // set the SQL itself. Commit runs only if the action returns normally; otherwise
            // disposing the connection rolls the transaction back.
            using (var conexao = new SqlConnection(Ambiente.Conexao))
            {
                conexao.Open();
                var txn = conexao.BeginTransaction();
                acao(new SqlCommand { Connection = conexao, Transaction = txn });
                txn.Commit();
            }
        }

        private static int[] Ids(DataTable dt, string coluna)
        {
            // Convert.ToInt32 accepts both an int and a long id column.
            return dt.Rows.Cast<DataRow>().Select(l => Convert.ToInt32(l[coluna])).ToArray();
        }

        [Fact]
        public void ClienteIncluiPelasDuasFormasEListaTodosOuUm()
        {
            int id = new ClienteData { Nome = "Ana", CPF = "01234567890" }.Incluir();
            var cliente = new ClienteData { Nome = "Bia", ddd_fixo = "011", telefone_fixo = "0800-1234", telefone_celular = "99999-8888" };
            NaTransacao(cliente.Incluir);

            // With ClienteId set, ListarFiltro returns just that client. With nothing set it
            // returns every client, so the last two checks hold whatever other tests have
            // inserted.
            DataTable um = new ClienteData { ClienteId = cliente.ClienteId }.ListarFiltro();
            Assert.Equal(1, um.Rows.Count);
            Assert.Equal("Bia", um.Rows[0]["Nome"]);
            Assert.Equal("011", um.Rows[0]["ddd_fixo"]);
            Assert.Equal("0800-1234", um.Rows[0]["telefone_fixo"]);
            Assert.Equal("99999-8888", um.Rows[0]["telefone_celular"]);
            Assert.Contains(id, Ids(new ClienteData().ListarFiltro(), "clienteId"));
            Assert.Contains(cliente.ClienteId, Ids(new ClienteData().ListarFiltro(), "clienteId"));
        }

        [Fact]
        public void EnderecoIncluiPelasDuasFormasEListaOsDoCliente()
        {
            int cliente = new ClienteData { Nome = "Caio" }.Incluir();
            int primeiro = new ClienteEnderecoData { clienteId = cliente, CEP = "01001-000", Cidade = "São Paulo" }.Incluir();
            var segundo = new ClienteEnderecoData { clienteId = cliente, CEP = "20040-002", UF = "RJ" };
            NaTransacao(segundo.Incluir);
            new ClienteEnderecoData { clienteId = new ClienteData { Nome = "Outro" }.Incluir(), CEP = "30000-000" }.Incluir();

            DataTable doCliente = new ClienteEnderecoData { clienteId = cliente }.ListarFiltro();
            // Only this client's addresses, in insertion order. The "Outro" address is left out
            // here but counted in the unfiltered list below.
            Assert.Equal(new[] { primeiro, segundo.enderecoId }, Ids(doCliente, "enderecoId"));
            Assert.Equal("01001-000", doCliente.Rows[0]["CEP"]);
            Assert.True(new ClienteEnderecoData().ListarFiltro().Rows.Count > doCliente.Rows.Count);
        }

        [Fact]
        public void PedidoIncluiPelasDuasFormasEListaSoOsAguardandoAprovacao()
        {
            int cliente = new ClienteData { Nome = "Davi", Cartao = "123" }.Incluir();
            int aprovado = new PedidoDao { clienteId = cliente, pedidoStatus = "PENDENTE" }.Incluir();
            var pedido = new PedidoDao { clienteId = cliente, AutorizacaoFuncional = 77, ValorTotal = 10.5m, DataAutorizacao = new DateTime(2026, 12, 1, 10, 30, 0), pedidoStatus = "PENDENTE" };
            NaTransacao(pedido.Incluir);
            // Marks the first order approved. The asserts below show that ListarFiltro drops
            // approved orders, even when asked for that order by id.
            Ambiente.Executar("UPDATE ksPedidoFuncional SET pedidoAprovado = 1 WHERE pedidoId = @p0", aprovado);

            DataTable um = new PedidoDao { pedidoId = pedido.pedidoId }.ListarFiltro();
            Assert.Equal(1, um.Rows.Count);
            Assert.Equal("123", um.Rows[0]["Cartao"]);
            // Each column comes back with its own type: int 77, decimal 10.5, a DateTime equal to
            // the one inserted, and DBNull for a date that was never set.
            Assert.Equal(77, um.Rows[0]["AutorizacaoFuncional"]);
            Assert.Equal(10.5m, um.Rows[0]["ValorTotal"]);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), um.Rows[0]["DataAutorizacao"]);
            Assert.Equal(DBNull.Value, um.Rows[0]["DataLimiteDispensacao"]);
            int[] todos = Ids(new PedidoDao().ListarFiltro(), "pedidoId");
            Assert.Contains(pedido.pedidoId, todos);
            Assert.DoesNotContain(aprovado, todos);
            Assert.Equal(0, new PedidoDao { pedidoId = aprovado }.ListarFiltro().Rows.Count);
        }

        [Fact]
        public void ItemIncluiPelasDuasFormasEListaComOPedidoGerado()
        {
            int pedido = new PedidoDao { clienteId = new ClienteData { Nome = "Eva" }.Incluir() }.Incluir();
            new PedidoItemData { pedidoId = pedido, EAN = "789", Quantidade = 2, ValorUnitario = 1.25m }.Incluir();
            NaTransacao(new PedidoItemData { pedidoId = pedido, EAN = "790", Quantidade = 1 }.Incluir);
            // Items come back in insertion order. The second item has no ValorUnitario and is
            // still listed.
            Assert.Equal(new[] { "789", "790" }, new PedidoItemData { pedidoId = pedido }.ListarFiltro().Rows.Cast<DataRow>().Select(l => l["EAN"]));
            Assert.True(new PedidoItemData().ListarFiltro().Rows.Count >= 2);

            // ListarItensPedido works on the generated order id in ksPedido/KsPedidoItem, not on
            // the ksPedidoFuncional id. These rows build order 9101 and link the funcional order
            // to it through pedidoIdGerado.
            Ambiente.Executar("INSERT INTO ksPedido (pedidoId, pedidoSituacao) VALUES (@p0, 'PENDENTE')", 9101);
            Ambiente.Executar("INSERT INTO KsItem (itemId, itemDescricao) VALUES (@p0, 'Dipirona')", 9101);
            Ambiente.Executar("INSERT INTO KsPedidoItem (pedidoId, itemId, pedidoItemQuantidade) VALUES (@p0, @p0, 3)", 9101);
            Ambiente.Executar("UPDATE ksPedidoFuncional SET pedidoIdGerado = @p0 WHERE pedidoId = @p1", 9101, pedido);

            DataTable itens = new PedidoItemData { pedidoId = 9101 }.ListarItensPedido();
            Assert.Equal(1, itens.Rows.Count);
            Assert.Equal("Dipirona", itens.Rows[0]["itemDescricao"]);
            // The quantity stored as integer 3 is read back as decimal 3.
            Assert.Equal(3m, itens.Rows[0]["pedidoItemQuantidade"]);
        }

        [Fact]
        public void PedidoFaturadoListadoAteSerFinalizadoEErroDeVendaMarcado()
        {
            int cliente = new ClienteData { Nome = "Fabi", Cartao = "555" }.Incluir();
            int funcional = new PedidoDao { clienteId = cliente }.Incluir();
            Ambiente.Executar("UPDATE ksPedidoFuncional SET pedidoIdGerado = @p0 WHERE pedidoId = @p1", 9201, funcional);
            // Seeds a FATURADO order 9201 with pedidoIntegraFuncional = 1, a nota fiscal whose
            // nr_pedcli equals its integration number NF9201, and a CNPJ for establishment 1. The
            // asserts show the funcional order then being listed with the client's card and that
            // CNPJ.
            Ambiente.Executar("INSERT INTO ksPedido (pedidoId, estabelecimentoId, pedidoSituacao, pedidoNumeroIntegracao, pedidoIntegraFuncional) VALUES (@p0, 1, 'FATURADO', 'NF9201', 1)", 9201);
            Ambiente.Executar("INSERT INTO ksNotaFiscal (cod_estabel, serie, nr_nota_fis, nr_pedcli) VALUES ('1', '2', '3', 'NF9201')");
            Ambiente.Executar("INSERT INTO KsEstabelecimentoCNPJ (estabelecimentoId, CNPJ) VALUES (1, '00111222000133')");

            DataTable faturados = new PedidoDao().RetonaPedidosFaturados();
            // Single also checks that the funcional order appears exactly once.
            DataRow linha = faturados.Rows.Cast<DataRow>().Single(l => Convert.ToInt32(l["pedidoIdFuncional"]) == funcional);
            Assert.Equal("555", linha["Cartao"]);
            Assert.Equal("00111222000133", linha["CNPJ"]);

            // FinalizarPedidoFuncional is given the generated id 9201 in pedidoId, and the order
            // then drops out of the faturados list. MarcaVendaPedidoErro is given the same id
            // through pedidoIdGerado.
            Assert.True(new PedidoDao { pedidoId = 9201, pedidoFuncionalFinalizado = true, pedidoFuncionalFinalizaData = DateTime.Now }.FinalizarPedidoFuncional());
            Assert.DoesNotContain(funcional, Ids(new PedidoDao().RetonaPedidosFaturados(), "pedidoIdFuncional"));

            Assert.True(new PedidoDao { pedidoIdGerado = 9201, IntegracaoFuncionalErroVenda = true }.MarcaVendaPedidoErro());
            // Convert.ToInt64 turns either a bit (true) or an integer 1 into 1L.
            Assert.Equal(1L, Convert.ToInt64(Ambiente.Executar("SELECT IntegracaoFuncionalErroVenda FROM ksPedidoFuncional WHERE pedidoId = @p0", funcional)));
        }

        [Fact]
        public void LogIntegracaoIncluiUmaLinhaPorChamada()
        {
            var log = new LogIntegracao { pedidoIdGerado = 9301, NumeroAutorizacaoVenda = 42, NomeChamada = "Autorizar", ValorTotal = 9.9m, dataLog = DateTime.Now };
            log.Incluir();
            log.Incluir();
            // Each Incluir adds its own row, so two calls give a count of 2. DataAutorizacaoVenda,
            // which was never set, stays NULL.
            Assert.Equal(2L, Convert.ToInt64(Ambiente.Executar("SELECT COUNT(*) FROM ksLogFuncional WHERE pedidoIdGerado = @p0 AND NumeroAutorizacaoVenda = 42 AND DataAutorizacaoVenda IS NULL", 9301)));
        }

        [Fact]
        public void EstoqueConsultaItemESaldoPorEstabelecimento()
        {
            // Item 9401 has balances 100, 10 and 500 at establishments 1, 2 and 40.
            Estoque.CriarItem(9401, "7890009401", new[] { 1, 2, 40 }, new[] { 100m, 10m, 500m });
            Estoque.CriarPedido(9401, 9401, 1, "Reserva", 10, null);
            Estoque.CriarPedido(9402, 9401, 1, "PENDENTE", 5, null);
            Estoque.CriarPedido(9403, 9401, 1, "PENDENTE", 3, "7");
            Estoque.CriarPedido(9404, 9401, 1, "CANCELADO", 50, null);

            var estoque = new EstoqueDao();
            DataTable item = estoque.ConsultarItem("7890009401");
            Assert.Equal("Item 9401", item.Rows[0]["itemDescricao"]);
            Assert.Equal(0, estoque.ConsultarItem("0000").Rows.Count);

            DataTable saldos = estoque.ConsultarEstoque("7890009401", 1);
            // Establishment 1: 100 − 10 − 5 − 3 = 82, so the Reserva, PENDENTE and shipped
            // PENDENTE orders all reserve stock, and the CANCELADO 50 does not. Establishment 2
            // keeps its 10. Establishment 40 is not in the result.
            Assert.Equal(new[] { 82m, 10m }, saldos.Rows.Cast<DataRow>().Select(l => Convert.ToDecimal(l["Saldo"])));
        }
    }

    /// <summary>Item do catálogo com saldo por estabelecimento, e pedidos que o reservam.</summary>
    public static class Estoque
    {
        public static void CriarItem(int itemId, string ean, int[] estabelecimentos, decimal[] saldos)
        {
            // The EAN goes into itemInfComplementar, which is where ConsultarItem finds it. The
            // item id is reused as the classification, family, manufacturer and product-type ids,
            // and the four inserts below create those rows.
            Ambiente.Executar("INSERT INTO KsItem (itemId, itemDescricao, itemInfComplementar, classificacaoFiscalId, familiaMaterialId, fabricanteId, tipoProdutoId) VALUES (@p0, @p1, @p2, @p0, @p0, @p0, @p0)", itemId, "Item " + itemId, ean);
            Ambiente.Executar("INSERT INTO ksClassificacaoFiscal (classificacaoFiscalId) VALUES (@p0)", itemId);
            Ambiente.Executar("INSERT INTO ksFamiliaMaterial (familiaMaterialId) VALUES (@p0)", itemId);
            Ambiente.Executar("INSERT INTO ksFabricante (fabricanteId) VALUES (@p0)", itemId);
            Ambiente.Executar("INSERT INTO ksTipoProduto (tipoProdutoId) VALUES (@p0)", itemId);
            // One ksSaldoEstoque row per establishment, at deposit ALM. saldos must be at least as
            // long as estabelecimentos, or indexing throws.
            for (int i = 0; i < estabelecimentos.Length; i++)
                Ambiente.Executar("INSERT INTO ksSaldoEstoque (estabelecimentoId, saldoEstoqueDeposito, itemId, saldoEstoqueQuantidadeAtual) VALUES (@p0, 'ALM', @p1, @p2)", estabelecimentos[i], itemId, saldos[i]);
        }

        public static void CriarPedido(int pedidoId, int itemId, int estabelecimento, string situacao, decimal quantidade, string embarque)
        {
            Ambiente.Executar("INSERT INTO ksPedido (pedidoId, estabelecimentoId, pedidoSituacao) VALUES (@p0, @p1, @p2)", pedidoId, estabelecimento, situacao);
            // The item line uses deposit ALM, the same deposit as the balances. A null embarque
            // reaches SQL as DBNull through Ambiente.Executar.
            Ambiente.Executar("INSERT INTO KsPedidoItem (pedidoId, itemId, pedidoItemQuantidade, pedidoItemDeposito, embarque) VALUES (@p0, @p1, @p2, 'ALM', @p3)", pedidoId, itemId, quantidade, embarque);
        }
    }
}
