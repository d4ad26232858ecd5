/*
 * Serves the login, stock-query and order operations, reporting each failure as Status "ERRO" with
 * a message in the returned object. Login checks the user and password against App.config and
 * issues a random token, kept in a static map shared by every instance. Every other operation
 * first passes its Key through KeyValida and stops there when the key is unknown. Stock queries,
 * cancellations and tracking go through the data-access objects, while GerarPedido opens its own
 * SqlConnection and transaction and hands one SqlCommand to each entity's Incluir. Copiar builds
 * those data entities from the received contract objects by reflection, and Data and Texto turn
 * DBNull columns into null.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace LORREREN
{
    /// <summary>
    /// Implementa ILogin, IConsulta e IPedido sobre a camada de dados. Os Tokens ficam em memória,
    /// cada um com o usuário a quem foi emitido.
    /// </summary>
    public class ServicoFuncional : ILogin, IConsulta, IPedido
    {
        private const string OK = "OK";
        private const string ERRO = "ERRO";

        /// <summary>
        /// Static and concurrent because every service instance and thread reads and writes it. The
        /// key is the token issued by Login and the value is the user name it was issued to, which
        /// CancelaPedido records as the user who cancelled.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> Tokens = new ConcurrentDictionary<string, string>();

        #region :: Login ::

        public Login Login(string Usuario, string Senha)
        {
            Login retorno = new Login();
            // The empty-name test comes first so that a null Usuario can never equal a missing
            // (null) Usuario setting. Names and passwords are compared exactly, case included.
            if (string.IsNullOrEmpty(Usuario) || Usuario != ConfigurationManager.AppSettings["Usuario"] || Senha != ConfigurationManager.AppSettings["Senha"])
            {
                retorno.Status = ERRO;
                retorno.Mensagem = "Usuário ou senha inválidos.";
                return retorno;
            }
            // Format "N" gives 32 hex digits without hyphens. Each successful login adds a new
            // token, so one user can hold several valid tokens at once.
            retorno.Token = Guid.NewGuid().ToString("N");
            Tokens[retorno.Token] = Usuario;
            retorno.Status = OK;
            retorno.Mensagem = "Login efetuado com sucesso.";
            return retorno;
        }

        /// <summary>
        /// Verdadeiro quando Login emitiu a Key; senão o retorno recebe ERRO.
        /// </summary>
        private static bool KeyValida(string Key, MessageEntity retorno)
        {
            // The null test must come before ContainsKey, which throws ArgumentNullException on a
            // null key.
            if (Key != null && Tokens.ContainsKey(Key))
                return true;
            retorno.Status = ERRO;
            retorno.Message = "Key inválida. Efetue o Login.";
            return false;
        }

        #endregion

        #region :: Consulta ::

        /// <summary>
        /// Disponivel becomes true when any balance row has Saldo at least Quantidade. For example,
        /// with Quantidade 5 and rows whose Saldo is 3, null and 8, the null row is skipped, 3
        /// fails and 8 sets it. When the product has no row, the balance query is not run and
        /// Disponivel is left unset.
        /// </summary>
        public RetornoEstoque ConsultarEstoque(string Key, string EAN, decimal Quantidade)
        {
            RetornoEstoque retorno = new RetornoEstoque();
            if (!KeyValida(Key, retorno))
                return retorno;
            try
            {
                EstoqueDao estoque = new EstoqueDao();
                DataTable item = estoque.ConsultarItem(EAN);
                retorno.EAN = EAN;
                retorno.ProdutoExiste = item.Rows.Count > 0;
                if (retorno.ProdutoExiste)
                {
                    retorno.Descricao = item.Rows[0]["itemDescricao"].ToString();
                    foreach (DataRow linha in estoque.ConsultarEstoque(EAN, Quantidade).Rows)
                        if (linha["Saldo"] != DBNull.Value && Convert.ToDecimal(linha["Saldo"]) >= Quantidade)
                            retorno.Disponivel = true;
                }
                // Status is OK even when the product does not exist, so callers must read
                // ProdutoExiste.
                retorno.Status = OK;
            }
            catch (Exception ex)
            {
                retorno.Status = ERRO;
                retorno.Message = ex.Message;
            }
            return retorno;
        }

        #endregion

        #region :: Pedido ::

        public RetornoPedido GerarPedido(string Key, PedidoFuncional Pedido)
        {
            RetornoPedido retorno = new RetornoPedido();
            if (!KeyValida(Key, retorno))
                return retorno;
            // The order is checked before any connection is opened, so an incomplete order does no
            // database work.
            if (Pedido == null || Pedido.Usuario == null || Pedido.ItensPedido == null || Pedido.ItensPedido.Count == 0)
            {
                retorno.Status = ERRO;
                retorno.Message = "Pedido sem Usuario ou sem ItensPedido.";
                return retorno;
            }

            // connection.Open runs outside the try, so a failure to connect leaves this method as
            // an exception rather than an ERRO result.
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["defaultConnection"].ConnectionString))
            {
                connection.Open();
                SqlTransaction txn = connection.BeginTransaction();
                // Every Incluir below gets this same command, so all the inserts run on this
                // connection inside txn.
                SqlCommand comm = new SqlCommand { CommandType = CommandType.Text, Connection = connection, Transaction = txn };
                try
                {
                    ClienteData cliente = Copiar<ClienteData>(Pedido.Usuario);
                    // endereco and pedido copy cliente.ClienteId only after this call, so they see
                    // whatever value the insert leaves there.
                    cliente.Incluir(comm);

                    if (Pedido.Usuario.Endereco != null)
                    {
                        ClienteEnderecoData endereco = Copiar<ClienteEnderecoData>(Pedido.Usuario.Endereco);
                        endereco.clienteId = cliente.ClienteId;
                        endereco.Incluir(comm);
                    }

                    PedidoDao pedido = Copiar<PedidoDao>(Pedido);
                    pedido.clienteId = cliente.ClienteId;
                    // Set after Copiar, so it replaces any status taken from the request.
                    pedido.pedidoStatus = "PENDENTE";
                    pedido.Incluir(comm);

                    foreach (ItemPedido item in Pedido.ItensPedido)
                    {
                        PedidoItemData itemData = Copiar<PedidoItemData>(item);
                        // Each item takes the pedidoId the order insert left on pedido. A null
                        // entry in ItensPedido makes Copiar throw, which rolls everything back.
                        itemData.pedidoId = pedido.pedidoId;
                        itemData.Incluir(comm);
                    }

                    // The commit is reached only when no insert threw, and only then is the order
                    // reported as generated, with its id as text.
                    txn.Commit();
                    retorno.PedidoGerado = true;
                    retorno.CodigoPedido = pedido.pedidoId.ToString();
                    retorno.Status = OK;
                }
                catch (Exception ex)
                {
                    // Undoes every insert this call made: client, address, order and items.
                    txn.Rollback();
                    retorno.Status = ERRO;
                    retorno.Message = ex.Message;
                }
            }
            return retorno;
        }

        public RetornoCancelamento CancelaPedido(string Key, string IdPedido, string MotivoCancelamento)
        {
            RetornoCancelamento retorno = new RetornoCancelamento();
            if (!KeyValida(Key, retorno))
                return retorno;
            try
            {
                int idPedido;
                // The TryParse result is ignored, so an empty or non-numeric IdPedido leaves
                // idPedido at 0, and that id is looked up like any other.
                int.TryParse(IdPedido, out idPedido);
                PedidoDao pedido = new PedidoDao { pedidoId = idPedido };

                // The checks run in this order: the functional order must exist, must not already
                // be cancelled, and, when it has a generated order, that order must not be
                // FATURADO. Only then is the generated order cancelled, followed by the functional
                // one.
                DataTable funcional = pedido.ValidarCancelamentoPedidoFuncional();
                if (funcional.Rows.Count == 0)
                {
                    retorno.Status = ERRO;
                    retorno.Message = "Pedido não encontrado.";
                    return retorno;
                }
                DataRow linha = funcional.Rows[0];
                if (linha["pedidoCancelado"] != DBNull.Value && Convert.ToBoolean(linha["pedidoCancelado"]))
                {
                    retorno.Status = ERRO;
                    retorno.Message = "Pedido já cancelado.";
                    return retorno;
                }

                // DBNull or 0 means no generated order exists, so only the functional record is
                // cancelled.
                pedido.pedidoIdGerado = linha["pedidoIdGerado"] == DBNull.Value ? 0 : Convert.ToInt32(linha["pedidoIdGerado"]);
                if (pedido.pedidoIdGerado > 0)
                {
                    DataTable gerado = pedido.ValidarCancelamentoPedido();
                    // The comparison ignores case, so "faturado" also blocks. When the lookup
                    // returns no rows, the generated order is cancelled anyway.
                    if (gerado.Rows.Count > 0 && string.Equals(gerado.Rows[0]["pedidoSituacao"].ToString(), "FATURADO", StringComparison.OrdinalIgnoreCase))
                    {
                        retorno.Status = ERRO;
                        retorno.Message = "Pedido já faturado: não pode ser cancelado.";
                        return retorno;
                    }
                    // Tokens[Key] gives the user who logged in with this key, because KeyValida
                    // already found the key.
                    pedido.CancelarPedido(pedido.pedidoIdGerado, MotivoCancelamento, Tokens[Key]);
                }

                // These steps run after the generated order is cancelled, so if that call throws,
                // the functional order stays uncancelled and ERRO is returned.
                pedido.pedidoCancelado = true;
                pedido.pedidoCanceladoData = DateTime.Now;
                pedido.pedidoStatus = "CANCELADO";
                pedido.pedidoCanceladoMotivo = MotivoCancelamento;
                pedido.CancelarPedidoFuncional();

                retorno.IsOk = true;
                retorno.Status = OK;
            }
            catch (Exception ex)
            {
                retorno.Status = ERRO;
                retorno.Message = ex.Message;
            }
            return retorno;
        }

        public RetornoAcompanhamento AcompanharPedido(string Key, string IdPedido)
        {
            RetornoAcompanhamento retorno = new RetornoAcompanhamento();
            if (!KeyValida(Key, retorno))
                return retorno;
            try
            {
                DataTable dt = new PedidoDao().AcompanharPedido(IdPedido);
                if (dt.Rows.Count == 0)
                {
                    retorno.Status = ERRO;
                    retorno.Message = "Pedido não encontrado.";
                    return retorno;
                }
                DataRow linha = dt.Rows[0];
                // Convert.ToInt32 and Convert.ToBoolean throw InvalidCastException on DBNull, so a
                // null in any id or flag column ends in ERRO. Date and text columns go through
                // Data and Texto, which accept null.
                retorno.PedidoIdGerado = Convert.ToInt32(linha["PedidoIdGerado"]);
                retorno.PedidoGerado = Convert.ToBoolean(linha["PedidoGerado"]);
                retorno.PedidoStatus = Texto(linha["pedidoStatus"]);
                retorno.DataPedidoGerado = Data(linha["DataPedidoGerado"]);
                retorno.PedidoImpresso = Convert.ToBoolean(linha["PedidoImpresso"]);
                retorno.DataPedidoImpresso = Data(linha["DataPedidoImpresso"]);
                retorno.PedidoSeparado = Convert.ToBoolean(linha["PedidoSeparado"]);
                retorno.DataPedidoSeparado = Data(linha["DataPedidoSeparado"]);
                retorno.PedidoTransportadora = Convert.ToBoolean(linha["PedidoTransportadora"]);
                retorno.DataPartida = Data(linha["DataPartida"]);
                retorno.CodRastreamento = Texto(linha["CodRastreamento"]);
                retorno.PedidoEntregue = Convert.ToBoolean(linha["PedidoEntregue"]);
                retorno.DataPedidoEntregue = Data(linha["DataPedidoEntregue"]);
                retorno.PedidoCancelado = Convert.ToBoolean(linha["PedidoCancelado"]);
                retorno.DataCancelamento = Data(linha["pedidoCanceladoData"]);
                retorno.MotivoCancelamento = Texto(linha["MotivoCancelamento"]);
                retorno.Status = OK;
            }
            catch (Exception ex)
            {
                retorno.Status = ERRO;
                retorno.Message = ex.Message;
            }
            return retorno;
        }

        #endregion

        #region :: Auxiliares ::

        /// <summary>
        /// Nova entidade de dados com as propriedades do contrato recebido.
        /// </summary>
        private static T Copiar<T>(object origem) where T : new()
        {
            // Uses the PropertyInfo of origem's own runtime type, so T must be that type or derive
            // from it, or SetValue throws TargetException. Read-only properties are skipped, and
            // origem must not be null.
            T destino = new T();
            foreach (var propriedade in origem.GetType().GetProperties())
                if (propriedade.CanWrite)
                    propriedade.SetValue(destino, propriedade.GetValue(origem, null), null);
            return destino;
        }

        private static DateTime? Data(object valor)
        {
            // A C# null, unlike DBNull, reaches Convert.ToDateTime and gives DateTime.MinValue.
            // Strings are parsed with the current culture.
            return valor == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(valor);
        }

        private static string Texto(object valor)
        {
            return valor == DBNull.Value ? null : valor.ToString();
        }

        #endregion
    }
}
