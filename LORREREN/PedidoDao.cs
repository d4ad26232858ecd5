/*
 * Stores and reads pharmacy orders in ksPedidoFuncional and in the related ksPedido table, using
 * the order fields the class inherits from PedidoFuncional as its input. The two Incluir overloads
 * insert a row and read back the new identity. One runs on a command the caller supplies. The
 * other opens its own connection from configuration. The list, lookup and update methods each
 * create a DataBaseAccess, pass it the SQL together with this instance, and close it in finally.
 * CancelarPedido cancels the generated order through a Pedido entity inside one SQL transaction.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using DataBaseAccessLib;
using KRAFTSALES.DATAENTITIES.Entidades;
using KRAFTSALES.DATAENTITIES.Utility;
using System.Data.OleDb;
namespace LORREREN
{
	[Serializable]
	public class PedidoDao : PedidoFuncional
	{
		/// <summary>
		/// Excluded from serialization, so a deserialized instance holds null here until CreateSA
		/// assigns it again.
		/// </summary>
		[NonSerialized]
		public SQLAutomator Automator = null;

		/// <summary>
		/// Binds a new SQLAutomator to this instance, to table ksPedidoFuncional and to key column
		/// pedidoId, with the last two arguments left null.
		/// </summary>
		private void CreateSA()
		{
			Automator = new SQLAutomator(this, "ksPedidoFuncional", "pedidoId", null, null);
		}

		/// <summary>
		/// Inserts the order on a command the caller owns, so the caller supplies the connection
		/// and any transaction. The connection must already be open for ExecuteScalar. On success
		/// the new identity is stored in pedidoId.
		/// </summary>
		public void Incluir(SqlCommand _comm)
		{
			try
			{
				// SCOPE_IDENTITY in the same batch returns the identity created by this INSERT,
				// not by triggers or other sessions. ExecuteScalar reads it as the first column of
				// the first row.
				_comm.CommandText = @"                               
                       INSERT INTO ksPedidoFuncional
                                   (AutorizacaoFuncional
                                   ,NumeroSequencial
                                   ,DataAutorizacao
                                   ,clienteId
                                   ,ValorTotal
                                   ,ValorAVista
                                    ,CRM
                                   ,UF_CRM
                                   ,Observacao
                                   ,ValorFrete
                                   ,DataLimiteDispensacao
                                   ,pedidoStatus)
                             VALUES
                                   (@AutorizacaoFuncional 
                                   , @NumeroSequencial
                                    ,@DataAutorizacao
                                   ,@clienteId
                                   ,@ValorTotal
                                   ,@ValorAVista
                                   ,@CRM
                                   ,@UF_CRM
                                   ,@Observacao
                                   ,@ValorFrete
                                   ,@DataLimiteDispensacao
                                    ,@pedidoStatus)
                        SELECT CAST(SCOPE_IDENTITY() AS INT)	
                                    ";
				// The command may be reused, so parameters from an earlier statement are removed
				// before these are added.
				_comm.Parameters.Clear();
				// Each value passes through Util.GetDataValue before binding, and DbType is set
				// explicitly rather than inferred from the value. Parameters bind by name, so
				// their order here need not match the column list; Observacao comes before CRM,
				// for example.
				_comm.Parameters.AddWithValue("@AutorizacaoFuncional", Util.GetDataValue(AutorizacaoFuncional)).DbType = DbType.Int32;
				_comm.Parameters.AddWithValue("@NumeroSequencial", Util.GetDataValue(NumeroSequencial)).DbType = DbType.Int32;
				_comm.Parameters.AddWithValue("@DataAutorizacao", Util.GetDataValue(DataAutorizacao)).DbType = DbType.DateTime;
				_comm.Parameters.AddWithValue("@clienteId", Util.GetDataValue(clienteId)).DbType = DbType.Int32;
				_comm.Parameters.AddWithValue("@ValorTotal", Util.GetDataValue(ValorTotal)).DbType = DbType.Decimal;
				_comm.Parameters.AddWithValue("@ValorAVista", Util.GetDataValue(ValorAVista)).DbType = DbType.Decimal;
				_comm.Parameters.AddWithValue("@Observacao", Util.GetDataValue(Observacao)).DbType = DbType.String;
				_comm.Parameters.AddWithValue("@ValorFrete", Util.GetDataValue(ValorFrete)).DbType = DbType.Decimal;
				_comm.Parameters.AddWithValue("@DataLimiteDispensacao", Util.GetDataValue(DataLimiteDispensacao)).DbType = DbType.DateTime;
				_comm.Parameters.AddWithValue("@pedidoStatus", Util.GetDataValue(pedidoStatus)).DbType = DbType.String;
				_comm.Parameters.AddWithValue("@CRM", Util.GetDataValue(CRM)).DbType = DbType.String;
				_comm.Parameters.AddWithValue("@UF_CRM", Util.GetDataValue(UF_CRM)).DbType = DbType.String;

				// If the identity comes back as DBNull, its string is empty and int.Parse throws
				// FormatException.
				pedidoId = int.Parse(_comm.ExecuteScalar().ToString());
			}
			catch (Exception ex)
			{
				// On any failure pedidoId keeps its previous value, because the assignment above
				// never runs.
				throw ex;
			}
		}
		/// <summary>
		/// Self-contained insert with its own connection. It returns the new identity but, unlike
		/// the overload above, does not store it in pedidoId.
		/// </summary>
		public int Incluir()
		{
			SqlConnection conn = null;
			SqlCommand comm = null;
			// Stays 0 unless ExecuteScalar and the parse both succeed.
			int _identity = 0;
			try
			{
				string command = @"
                                                             
                       INSERT INTO ksPedidoFuncional
                                   (AutorizacaoFuncional
                                   ,NumeroSequencial
                                   ,DataAutorizacao
                                   ,clienteId
                                   ,ValorTotal
                                   ,ValorAVista
                                   ,CRM
                                   ,UF_CRM
                                   ,Observacao
                                   ,ValorFrete
                                   ,DataLimiteDispensacao
                                   ,pedidoStatus)
                             VALUES
                                   (@AutorizacaoFuncional
                                   ,@NumeroSequencial
                                   ,@DataAutorizacao 
                                   ,@clienteId
                                   ,@ValorTotal
                                   ,@ValorAVista
                                   ,@CRM
                                   ,@UF_CRM
                                   ,@Observacao
                                   ,@ValorFrete
                                   ,@DataLimiteDispensacao
                                   ,@pedidoStatus)
                        SELECT CAST(SCOPE_IDENTITY() AS INT)";
				using (conn = new SqlConnection())
				{
					// If the "defaultConnection" entry is missing from configuration, the indexer
					// returns null and reading ConnectionString throws NullReferenceException.
					conn.ConnectionString = ConfigurationManager.ConnectionStrings["defaultConnection"].ConnectionString;
					comm = new SqlCommand();
					comm.CommandType = CommandType.Text;
					comm.CommandText = command;
					comm.Connection = conn;
					comm.Parameters.Clear();
					comm.Parameters.AddWithValue("@AutorizacaoFuncional", Util.GetDataValue(AutorizacaoFuncional)).DbType = DbType.Int32;
					comm.Parameters.AddWithValue("@NumeroSequencial", Util.GetDataValue(NumeroSequencial)).DbType = DbType.Int32;
					comm.Parameters.AddWithValue("@DataAutorizacao", Util.GetDataValue(DataAutorizacao)).DbType = DbType.DateTime;
					comm.Parameters.AddWithValue("@clienteId", Util.GetDataValue(clienteId)).DbType = DbType.Int32;
					comm.Parameters.AddWithValue("@ValorTotal", Util.GetDataValue(ValorTotal)).DbType = DbType.Decimal;
					comm.Parameters.AddWithValue("@ValorAVista", Util.GetDataValue(ValorAVista)).DbType = DbType.Decimal;
					comm.Parameters.AddWithValue("@Observacao", Util.GetDataValue(Observacao)).DbType = DbType.String;
					comm.Parameters.AddWithValue("@ValorFrete", Util.GetDataValue(ValorFrete)).DbType = DbType.Decimal;
					comm.Parameters.AddWithValue("@DataLimiteDispensacao", Util.GetDataValue(DataLimiteDispensacao)).DbType = DbType.DateTime;
					comm.Parameters.AddWithValue("@pedidoStatus", Util.GetDataValue(pedidoStatus)).DbType = DbType.String;
					comm.Parameters.AddWithValue("@CRM", Util.GetDataValue(CRM)).DbType = DbType.String;
					comm.Parameters.AddWithValue("@UF_CRM", Util.GetDataValue(UF_CRM)).DbType = DbType.String;
					// The connection opens only after every parameter is set, so it is held open
					// just for the single ExecuteScalar.
					conn.Open();

					_identity = int.Parse(comm.ExecuteScalar().ToString());
				}
				// The using block has already disposed the connection by this point, and the value
				// was captured before that.
				return _identity;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				// On the normal path this Close runs on a connection the using has already
				// disposed.
				conn.Close();
			}
		}



		/// <summary>
		/// Lists funcional orders not yet approved (pedidoAprovado IS NULL), each joined with the
		/// client's card, CPF and phone data. A positive pedidoId narrows the list to one order.
		/// Zero or a negative value lists every pending order.
		/// </summary>
		public DataTable ListarFiltro()
		{
			DataBaseAccess dba = new DataBaseAccess();
			try
			{
				// A failed open is turned into an exception carrying the access layer's last
				// message.
				if (!dba.open())
					throw new Exception(dba.LastMessage);
				// WHERE 1=1 lets the optional fragment always start with AND. With pedidoId 42 the
				// fragment is "AND PED.pedidoId=42"; with 0 it is empty. pedidoId is an int, so
				// only digits and a sign can enter the text.
				string strSQL = string.Format(@"
                                            SELECT   PED.*
	                                                ,CLI.Cartao
                                                    ,CLI.CPF
                                                    ,CLI.ddd_fixo
                                                    ,CLI.telefone_fixo
                                                    ,CLI.ddd_celular
                                                    ,CLI.telefone_celular
                                                    ,CLI.Nome		
	                                            FROM ksPedidoFuncional  PED 
	                                            INNER JOIN ksClienteFuncional CLI ON(CLI.clienteId = PED.clienteId)                
                                                WHERE 1=1 AND PED.pedidoAprovado IS NULL {0} ", pedidoId > 0 ? "AND PED.pedidoId=" + pedidoId.ToString() : string.Empty);

				DataTable dt = dba.getDataTable(strSQL, this);
				return dt;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				dba.close();
			}
		}
		
		
		
		/// <summary>
		/// Builds a tracking view for one funcional order. The LEFT JOIN keeps orders that have no
		/// generated ksPedido yet. For those, PedidoIdGerado and PedidoGerado are 0 and the status
		/// comes from the funcional row. Once an order is generated, the status comes from
		/// ped.pedidoSituacao, and PedidoImpresso is 1 only when that is 'FATURADO'.
		/// </summary>
		public DataTable AcompanharPedido(string IdPedido)
		{
			DataBaseAccess dba = new DataBaseAccess();
			DataTable dt = new DataTable();
			try
			{
				int idPedido;
				// If the text is not an integer, TryParse leaves idPedido at 0, and the query then
				// filters on fun.pedidoId = 0.
				int.TryParse(IdPedido, out idPedido);

				// Separation, carrier, departure, tracking and delivered flags are returned as
				// fixed 0 or null values. The cancellation date and reason come from the funcional
				// row when present and fall back to ksPedido otherwise.
				string strSQL = string.Format(@"
                                      SELECT   
		
		ISNULL( ped.pedidoId,0)  as PedidoIdGerado,
	   CASE 
			WHEN ped.pedidoId is null THEN 0
			ELSE 	1
		END as PedidoGerado ,
	
		ped.pedidoData as DataPedidoGerado ,
		CASE 
			WHEN ped.pedidoId is null THEN fun.pedidoStatus
			ELSE 	ped.pedidoSituacao
		END as pedidoStatus ,
												
												
		CASE 
			WHEN ped.pedidoSituacao ='FATURADO' THEN 1
			ELSE 0														
		END as PedidoImpresso ,
		null as DataPedidoImpresso ,
		0 as PedidoSeparado ,
		null as DataPedidoSeparado ,
		0 as PedidoTransportadora ,
		null as DataPartida ,
		null as CodRastreamento ,

		0 as  PedidoEntregue, 
		ped.pedidoDataEntrega as DataPedidoEntregue ,
		ISNULL(FUN.PedidoCancelado,0)  as PedidoCancelado,
		
		CASE 
			WHEN FUN.pedidoCanceladoData is null THEN PED.pedidoDataCancelamento
			ELSE FUN.pedidoCanceladoData
		END as pedidoCanceladoData ,
		CASE 
			WHEN FUN.pedidoCanceladoMotivo is null THEN PED.pedidoMotivoDescricao
			ELSE FUN.pedidoCanceladoMotivo
		END as MotivoCancelamento
						
	FROM ksPedidoFuncional  fun 
	lEFT JOIN ksPedido ped ON(fun.pedidoIdGerado = ped.pedidoId)   
	Where fun.pedidoId ={0} ", idPedido);

				dt = dba.getDataTable(strSQL, this);
				return dt;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				dba.close();
			}
		}

		public DataTable ValidarCancelamentoPedido()
		{
			DataBaseAccess dba = new DataBaseAccess();
			try
			{
				if (!dba.open())
					throw new Exception(dba.LastMessage);

			// WITH(NOLOCK) reads without shared locks, so the row can reflect changes from
			// transactions not yet committed.
			string strSQL = @"SELECT kp.pedidoId, 
       kp.tipoPedidoId, 
       kp.estabelecimentoId, 
       kp.representanteId, 
       kp.clienteId, 
       kp.tipoEnderecoId, 
       kp.pedidoTriangular, 
       kp.clienteIdTriangular, 
       kp.tipoEnderecoIdTriangular, 
       kp.condicaoPagamentoId, 
       kp.tabelaPrecoId, 
       kp.tipoMotivoId, 
       kp.pedidoMotivoDescricao, 
       kp.pedidoNumeroCliente, 
       kp.pedidoSituacao, 
       kp.pedidoSitEnvio, 
       kp.pedidoSitEnvioData, 
       kp.pedidoSitIntegracao, 
       kp.pedidoSitIntegracaoMsg, 
       kp.pedidoSitIntegracaoData, 
       kp.pedidoEfetuaReserva, 
       kp.pedidoNumeroIntegracao, 
       kp.naturezaOperacaoId, 
       kp.estabelecimentoIdNF, 
       kp.notaFiscalSerie, 
       kp.notaFiscalNumero, 
       kp.pedidoObservacoes, 
       kp.pedidoObservacoesLogistica, 
       kp.pedidoUrgente, 
       kp.usuarioId, 
       kp.usuarioIdMotivo, 
       kp.unidadeNegocioId, 
       kp.empenhoCodigoId, 
       kp.pedidoData, 
       kp.vendaDireta, 
       kp.backOfficeConferencia, 
       kp.backOfficeReceita, 
       kp.backOfficeFinanceiro, 
       kp.freteValorPadrao, 
       kp.freteValorInformado, 
       kp.pedidoDataEntrega, 
       kp.pedidoDataEntregaPrevista, 
       kp.pedidoEntregaPeriodo, 
       kp.pedidoObservacoesNotaFiscal, 
       kp.pedidoValorTotal, 
       kp.transportadoraId, 
       kp.prazoEntrega, 
       kp.medicoConsProfissional, 
       kp.medicoCRM, 
       kp.medicoUFidCRM, 
       kp.boConferenciaAprovador, 
       kp.boConferenciaAprovacaoData, 
       kp.boReceitaAprovador, 
       kp.boReceitaAprovacaoData, 
       kp.boFinanceiroAprovador, 
       kp.boFinanceiroAprovacaoData, 
       kp.motivoSupervisao, 
       kp.bopjFinanceiroAprovador, 
       kp.bopjFinanceiroAprovacaoData, 
       kp.tagPgto, 
       kp.medicoEnderecoCom, 
       kp.medicoNome, 
       kp.medicoMunicCom, 
       kp.medicoCEPCom, 
       kp.pedidoFreteInformado, 
       kp.medicoId, 
       kp.pedidoOrcamento, 
       kp.pedidoOrcamentoValidade, 
       kp.canalVendaId, 
       kp.pedidoIcmsBase, 
       kp.pedidoIcmsValor, 
       kp.pedidoIcmsStBase, 
       kp.pedidoIcmsStValor, 
       kp.pedidoValorTotalItensBruto, 
       kp.pedidoDataLiberacaoImplantacao, 
       kp.sistemaEntrada, 
       kp.pedidoAguardaCliente, 
       kp.prefixoSigla, 
       kp.pedidoPossuiReembolso, 
       kp.pedidoOrdemReserva, 
       kp.SevenPDVNrCentral, 
       kp.SevenPDVPedidoIntegra, 
       kp.SevenPDVEfetivado, 
       kp.SevenPDVFinalizado, 
       kp.SevenPDVLote, 
       kp.SevenPDVCancelado, 
       kp.SevenPDVCartaoNro, 
       kp.SevenPDVEfetivaComprovante, 
       kp.SevenPDVFinalizaLote, 
       kp.pedidoDataCancelamento, 
       kp.pedidoDataReprovacao, 
       kp.SevenPDVEfetivaData, 
       kp.SevenPDVCancelaData, 
       kp.SevenPDVFinalizaData, 
       kp.SevenPDVNrLocal, 
       kp.PharmaSystemNrCentral, 
       kp.PharmaSystemPedidoIntegra, 
       kp.PharmaSystemEfetivado, 
       kp.PharmaSystemFinalizado, 
       kp.PharmaSystemCancelado, 
       kp.PharmaSystemCartaoNro, 
       kp.PharmaSystemEfetivaData, 
       kp.PharmaSystemCancelaData, 
       kp.PharmaSystemFinalizaData, 
       kp.PharmaSystemProjeto, 
       kp.pedidoVlDescontoBoleto, 
       kp.transportadoraIdRedespacho, 
       kp.AgrupadorId, 
       kp.pedidoEstabEx, 
       kp.Bionexo, 
       kp.grupoGarga, 
       kp.pedidoIntegraEpharma, 
       kp.pedidoEPharmaFinalizado, 
       kp.pedidoEPharmaFinalizaData, 
       kp.pedidoEPharmaProjeto, 
       kp.pedidoEPharmaNrCartao, 
       kp.pedidoEpharmaDelivery, 
       kp.pedidoEPharmaCancelado, 
       kp.pedidoEPharmaCanceladoData, 
       kp.observacaoBCare, 
       kp.origemId, 
       kp.operadoraId, 
       kp.IntegracaoEPharmaErroVenda, 
       kp.pedidoIntegraFuncional, 
       kp.pedidoFuncionalFinalizado, 
       kp.pedidoFuncionalFinalizaData, 
       kp.pedidoIntegraFidelize, 
       kp.pedidoFidelizeFinalizado, 
       kp.pedidoFidelizeFinalizadoData, 
       kp.pedidoFidelizeCancelado, 
       kp.pedidoFidelizeCanceladoData, 
       kp.pedidoNumeroClienteIntegracao, 
       kp.pedidoBCareFinalizadoData, 
       kp.pedidoBcareFinalizado, 
       kp.PedidoIdPortal, 
       kp.PedidoIdVortice, 
       kp.pedidoObservacoesInternas, 
       kp.reservaid, 
       kp.notaFiscalNumeroTransf, 
       kp.notaFiscalSerieTransf, 
       kp.DataAgendamentoInteg, 
       kp.PedidoExpirado, 
       kp.PedidoAgendado, 
       kp.pedidoEpharmaDeliveryAguadComp, 
       kp.pedidoEpharmaDeliveryAguadCompData, 
       kp.pedidoAguardandoClearSales, 
       kp.pedidoAguardandoClearSalesData
FROM dbo.ksPedido kp WITH(NOLOCK) WHERE pedidoId = @pedidoIdGerado";

				DataTable dt = dba.getDataTable(strSQL, this);
				return dt;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				dba.close();
			}
		}

		public DataTable ValidarCancelamentoPedidoFuncional()
		{
			DataBaseAccess dba = new DataBaseAccess();
			try
			{
				if (!dba.open())
					throw new Exception(dba.LastMessage);

			string strSQL = @"SELECT kpf.pedidoId, 
       kpf.AutorizacaoFuncional, 
       kpf.NumeroSequencial, 
       kpf.DataAutorizacao, 
       kpf.clienteId, 
       kpf.ValorTotal, 
       kpf.ValorAVista, 
       kpf.CRM, 
       kpf.UF_CRM, 
       kpf.Observacao, 
       kpf.ValorFrete, 
       kpf.DataLimiteDispensacao, 
       kpf.pedidoStatus, 
       kpf.pedidoAprovado, 
       kpf.usuarioAprovacao, 
       kpf.DataAprovacao, 
       kpf.pedidoMotivoDescricao, 
       kpf.pedidoIdGerado, 
       kpf.pedidoFinalizado, 
       kpf.pedidoFinalizadoData, 
       kpf.pedidoFaturado, 
       kpf.pedidoFaturadoData, 
       kpf.pedidoCancelado, 
       kpf.pedidoCanceladoData, 
       kpf.pedidoCanceladoMotivo, 
       kpf.IntegracaoFuncionalErroVenda
FROM dbo.ksPedidoFuncional kpf WITH(NOLOCK) where  pedidoId = @pedidoId";

				DataTable dt = dba.getDataTable(strSQL, this);
				return dt;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				dba.close();
			}
		}

		/// <summary>
		/// Marks the funcional order cancelled, writing the flag, date, status and reason from the
		/// parameter names in the SQL. The method either returns true or throws; it never returns
		/// false.
		/// </summary>
		public Boolean CancelarPedidoFuncional(){
			DataBaseAccess dba = new DataBaseAccess();
			try
			{
				if (!dba.open())
					throw new Exception(dba.LastMessage);

			string strSQL = @"UPDATE  ksPedidoFuncional
                                   SET 
                                      pedidoCancelado =@pedidoCancelado,
                                      pedidoCanceladoData =@pedidoCanceladoData,
                                      pedidoStatus=@pedidoStatus,
                                      pedidoCanceladoMotivo=@pedidoCanceladoMotivo
                                WHERE pedidoId=@pedidoId ";

			// The UPDATE matches on pedidoId, so the statement still succeeds when no row has that
			// id.
			if (!dba.executeNonQuery(strSQL, this))
					throw new Exception(dba.LastMessage);
				return true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				dba.close();
			}
		}

		/// <summary>
		/// Cancels the generated ksPedido order. This method uses Utility.CONNECTIONSTRING, not the
		/// "defaultConnection" entry used by Incluir.
		/// </summary>
		public void CancelarPedido(int pedido, string Motivo, string UsuarioId)
		{
			SqlConnection connection =
				new SqlConnection(
					Utility.CONNECTIONSTRING);
			// Null until BeginTransaction succeeds.
			var txn = default(SqlTransaction);
			SqlCommand comm = null;
			try
			{
				KRAFTSALES.DATAENTITIES.Entidades.Pedido _pedido = new KRAFTSALES.DATAENTITIES.Entidades.Pedido();
				_pedido.pedidoId = pedido;
				_pedido.usuarioIdMotivo = UsuarioId;
				_pedido.tipoMotivoId = "cancela";
				// The reason type is the literal "cancela", and the user id recorded is the one
				// passed in.
				_pedido.pedidoMotivoDescricao = Motivo;

				// The enum name upper-cased, so Cancelado becomes "CANCELADO", the same text style
				// the queries here compare pedidoSituacao against.
				_pedido.pedidoSituacao = KRAFTSALES.DATAENTITIES.Entidades.Pedido.PedidoSituacao.Cancelado.ToString().ToUpper();

				// Disposing the connection at the end of this block also ends any transaction left
				// uncommitted.
				using (connection)
				{
					connection.Open();
					txn = connection.BeginTransaction();
					comm = new SqlCommand
					{
						CommandType = CommandType.Text,
						Connection = connection,
						Transaction = txn
					};

					try
					{
						// The entity runs its statements on this command, which is bound to the
						// transaction. Commit happens only on a true result. A false result
						// becomes an exception so the catch below rolls back. In the message,
						// {0:d3} pads to three digits: 7 shows as 007, while 1234 stays 1234.
						if (_pedido.CancelarPedido(comm))
							txn.Commit();
						else
							throw new Exception(string.Format("Falha ao tentar CANCELAR o pedido nº {0:d3}!", pedido));
					}
					catch (Exception ex)
					{
						try
						{
							// If Rollback itself fails, that exception propagates instead of the
							// original one.
							txn.Rollback();
						}
						catch (Exception exRollback)
						{
							throw exRollback;
						}
						throw ex;
					}
				}
			}
			catch (Exception ex)
			{
				// Callers receive a plain Exception carrying only the message text of whatever
				// failed.
				throw new Exception(ex.Message);
			}
			finally
			{
				// After the using has disposed the connection its state reads Closed, so Close
				// runs only if the block was left with the connection still open.
				if (connection.State.Equals(ConnectionState.Open))
					connection.Close();
			}
		}

		/// <summary>
		/// Returns invoiced orders (situation 'FATURADO') flagged pedidoIntegraFuncional = 1 whose
		/// funcional finalization is still null. Each row carries invoice, establishment CNPJ,
		/// funcional order and card data.
		/// </summary>
		public DataTable RetonaPedidosFaturados()
		{
			DataBaseAccess dba = new DataBaseAccess();
			try
			{
				if (!dba.open())
					throw new Exception(dba.LastMessage);

			// Inner joins drop orders lacking an invoice, a CNPJ row, a linked funcional order or
			// a client. An order with several matching invoices appears once per invoice. Both
			// PED.* and PF.* carry pedidoId, so PF.pedidoId is also exposed as pedidoIdFuncional.
			string strSQL = @"SELECT   PED.*,
		                        NF.cod_estabel, 
                                NF.serie, 
                                NF.nr_nota_fis,
		                        EST.CNPJ,
		                       CF.Cartao,
                                PF.pedidoId as pedidoIdFuncional
                                  ,PF.*
                                 
    
                        FROM    ksPedido AS PED WITH (NOLOCK) 															  
                                    INNER JOIN dbo.ksNotaFiscal NF WITH(NOLOCK) ON nf.nr_pedcli = ped.pedidoNumeroIntegracao  and pedidoNumeroIntegracao <>''
			                        INNER JOIN KsEstabelecimentoCNPJ EST on EST.estabelecimentoId = PED.estabelecimentoId
			                        INNER JOIN ksPedidoFuncional PF ON PF.pedidoIdGerado = PED.pedidoId
			                        INNER JOIN ksClienteFuncional CF  ON CF.clienteId = PF.clienteId
                        WHERE	pedidoIntegraFuncional =1  and pedidoFuncionalFinalizado   is null    and PED.pedidoSituacao ='FATURADO'  -- and IntegracaoFuncionalErroVenda  is null";

				DataTable dt = dba.getDataTable(strSQL, this);
				return dt;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				dba.close();
			}
		}

		/// <summary>
		/// Writes to ksPedido, not ksPedidoFuncional. The instance's pedidoId must therefore hold
		/// the generated ksPedido id when this runs.
		/// </summary>
		public Boolean FinalizarPedidoFuncional(){
			DataBaseAccess dba = new DataBaseAccess();
			try
			{
				if (!dba.open())
					throw new Exception(dba.LastMessage);

			string strSQL = @"UPDATE  ksPedido
                                   SET 
                                      pedidoFuncionalFinalizado =@pedidoFuncionalFinalizado
                                      ,pedidoFuncionalFinalizaData=@pedidoFuncionalFinalizaData
                                 WHERE pedidoId=@pedidoId";

			if (!dba.executeNonQuery(strSQL, this))
					throw new Exception(dba.LastMessage);
				return true;
			}
			catch (Exception ex)
			{
				// Rewrapped as a new Exception carrying only the message text.
				throw new Exception(ex.Message);
			}
			finally
			{
				dba.close();
			}
		}

	
		
		/// <summary>
		/// Flags every funcional row whose pedidoIdGerado matches, so the key is the generated
		/// order's id rather than the funcional id. The method returns true or throws.
		/// </summary>
		public Boolean MarcaVendaPedidoErro()
		{
			DataBaseAccess dba = new DataBaseAccess();
			try
			{
				if (!dba.open())
					throw new Exception(dba.LastMessage);
				
				string strSQL = @"UPDATE  ksPedidoFuncional
                                   SET 
                                      IntegracaoFuncionalErroVenda =@IntegracaoFuncionalErroVenda
                                     
                                 WHERE pedidoIdGerado=@pedidoIdGerado";

			if (!dba.executeNonQuery(strSQL, this))
					throw new Exception(dba.LastMessage);
				return true;
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
			finally
			{
				dba.close();
			}
		}
	}
}
