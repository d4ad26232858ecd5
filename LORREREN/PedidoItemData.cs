using System;
using System.Data;
using System.Data.SqlClient;
using DataBaseAccessLib;
using System.Configuration;

namespace LORREREN
{
    public class PedidoItemData : ItemPedido
    {
        [NonSerialized]
        public SQLAutomator Automator = null;
        public bool recusado { get; set; }

        #region Método(s)

        private void CreateSA()
        {
            Automator = new SQLAutomator(this, "ksPedidoItemFuncional", "pedidoId", null, null);
        }

        public void Incluir(SqlCommand _comm)
        {
            try
            {
                _comm.CommandText = @"                               
                      
                INSERT INTO ksPedidoItemFuncional
                           (pedidoId
                           ,EAN
                           ,CRM
                           ,UF_CRM
                           ,Quantidade
                           ,ValorTotal
                           ,ValorUnitario)
                     VALUES
                           (@pedidoId
                           ,@EAN
                           ,@CRM
                           ,@UF_CRM
                           ,@Quantidade
                           ,@ValorTotal
                           ,@ValorUnitario)	
                                    ";

                _comm.Parameters.Clear();
                _comm.Parameters.AddWithValue("@pedidoId", Util.GetDataValue(this.pedidoId)).DbType = DbType.Int32;
                _comm.Parameters.AddWithValue("@EAN", Util.GetDataValue(this.EAN)).DbType = DbType.String;
                _comm.Parameters.AddWithValue("@CRM", Util.GetDataValue(this.CRM)).DbType = DbType.String;
                _comm.Parameters.AddWithValue("@UF_CRM", Util.GetDataValue(this.UF_CRM)).DbType = DbType.String;
                _comm.Parameters.AddWithValue("@Quantidade", Util.GetDataValue(this.Quantidade)).DbType = DbType.Int32;
                _comm.Parameters.AddWithValue("@ValorTotal", Util.GetDataValue(this.ValorTotal)).DbType = DbType.Decimal;
                _comm.Parameters.AddWithValue("@ValorUnitario", Util.GetDataValue(this.ValorUnitario)).DbType = DbType.Decimal;

                _comm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int Incluir()
        {
            SqlConnection sqlCon = null;
            SqlCommand sqlCom = null;
            int retorno = 0;
            try
            {
                string sql = @"
                   
                        INSERT INTO ksPedidoItemFuncional
                                   (pedidoId
                                   ,EAN
                                   ,CRM
                                   ,UF_CRM
                                   ,Quantidade
                                   ,ValorTotal
                                   ,ValorUnitario)
                             VALUES
                                   (@pedidoId
                                   ,@EAN
                                   ,@CRM
                                   ,@UF_CRM
                                   ,@Quantidade
                                   ,@ValorTotal
                                   ,@ValorUnitario)	";

                using (sqlCon = new SqlConnection())
                {
                    sqlCon.ConnectionString = ConfigurationManager.ConnectionStrings["defaultConnection"].ConnectionString;
                    sqlCom = new SqlCommand() { CommandType = CommandType.Text, CommandText = sql, Connection = sqlCon };
                    sqlCom.Parameters.Clear();
                    sqlCom.Parameters.AddWithValue("@pedidoId", Util.GetDataValue(this.pedidoId)).DbType = DbType.Int32;
                    sqlCom.Parameters.AddWithValue("@EAN", Util.GetDataValue(this.EAN)).DbType = DbType.String;
                    sqlCom.Parameters.AddWithValue("@CRM", Util.GetDataValue(this.CRM)).DbType = DbType.String;
                    sqlCom.Parameters.AddWithValue("@UF_CRM", Util.GetDataValue(this.UF_CRM)).DbType = DbType.String;
                    sqlCom.Parameters.AddWithValue("@Quantidade", Util.GetDataValue(this.Quantidade)).DbType = DbType.Int32;
                    sqlCom.Parameters.AddWithValue("@ValorTotal", Util.GetDataValue(this.ValorTotal)).DbType = DbType.Decimal;
                    sqlCom.Parameters.AddWithValue("@ValorUnitario", Util.GetDataValue(this.ValorUnitario)).DbType = DbType.Decimal;

                    sqlCon.Open();
                    retorno = sqlCom.ExecuteNonQuery();
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sqlCon.Close();
            }
        }

        public DataTable ListarFiltro()
        {
            DataBaseAccess dba = new DataBaseAccess();

            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);

                string sql = string.Format(@"
                                            SELECT   *
	                                            FROM ksPedidoItemFuncional pedItm
	                                             WHERE 1=1 {0}", this.pedidoId > 0 ? "AND pedItm.pedidoId=" + this.pedidoId : string.Empty);

                var dt = dba.getDataTable(sql, this);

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

        public DataTable ListarItensPedido()
        {
            DataBaseAccess dba = new DataBaseAccess();

            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);

                string sql = string.Format(@"
                                          SELECT pitm.pedidoId, 
       pitm.itemId, 
       pitm.pedidoItemSeq, 
       pitm.pedidoItemDataReserva, 
       pitm.pedidoItemQuantidade, 
       pitm.pedidoItemPrecoTabela, 
       pitm.pedidoItemTotalMercadoria, 
       pitm.pedidoItemBaseICMS, 
       pitm.pedidoItemAliquotaICMS, 
       pitm.pedidoItemValorICMS, 
       pitm.pedidoItemBaseIPI, 
       pitm.pedidoItemAliquotaIPI, 
       pitm.pedidoItemValorIPI, 
       pitm.pedidoItemBaseST, 
       pitm.pedidoItemAliquotaST, 
       pitm.pedidoItemValorST, 
       pitm.pedidoItemValorFrete, 
       pitm.pedidoItemPesoBruto, 
       pitm.pedidoItemPesoLiquido, 
       pitm.pedidoItemQuantidadeFaturada, 
       pitm.pedidoItemQuantidadeSaldo, 
       pitm.naturezaOperacaoId, 
       pitm.pedidoItemSituacao, 
       pitm.usuarioIdCancelamento, 
       pitm.pedidoItemDataCancelamento, 
       pitm.estabelecimentoIdNF, 
       pitm.notaFiscalSerie, 
       pitm.notaFiscalNumero, 
       pitm.empenhoItemDivergencia, 
       pitm.empenhoItemDivergenciaMotivo, 
       pitm.tabelaPrecoVlrMinimo, 
       pitm.tabelaPrecoVlrMaximo, 
       pitm.itemControladoValidado, 
       pitm.embarque, 
       pitm.dataEmbarque, 
       pitm.estabelecimentoIdNFTri, 
       pitm.notaFiscalSerieTri, 
       pitm.notaFiscalNumeroTri, 
       pitm.pedidoItemSaldo, 
       pitm.atualizaSaldoEstoque, 
       pitm.pedidoItemDeposito, 
       pitm.notaFiscalData, 
       pitm.itemTipoPedido, 
       pitm.tipoPedidoId, 
       pitm.ufDestino, 
       pitm.tipoEnderecoId, 
       pitm.clienteId, 
       pitm.itemIpiCompoeValorIcms, 
       pitm.itemIcmsBase, 
       pitm.itemIcmsAliquota, 
       pitm.itemIcmsValor, 
       pitm.itemPisBase, 
       pitm.itemPisAliquota, 
       pitm.itemPisValor, 
       pitm.itemIcmsStBase, 
       pitm.itemIcmsStAliquota, 
       pitm.itemIcmsStValor, 
       pitm.itemCofinsBase, 
       pitm.itemCofinsAliquota, 
       pitm.itemCofinsValor, 
       pitm.itemPrecoVendaIcms, 
       pitm.itemIpiBase, 
       pitm.itemIpiAliquota, 
       pitm.itemIpiValor, 
       pitm.itemTotalNf, 
       pitm.itemIcmsStBaseCalculoInterm, 
       pitm.itemIcmsStPercentualSt, 
       pitm.itemIcmsStValorIVA, 
       pitm.valDescontoTotal, 
       pitm.valDescontoEmissao, 
       pitm.contratoLicitacaoData, 
       pitm.pedidoItemValorBruto, 
       pitm.valorReembolso, 
       pitm.itemIntegra7PDV, 
       pitm.itemIntegra7PDVInformado, 
       pitm.itemValorPadrao, 
       pitm.item7PDVGrupo, 
       pitm.item7PDVPromo, 
       pitm.item7PDVBin, 
       pitm.itemIntegra7PDVNaoEfetivado, 
       pitm.itemDataInclusao, 
       pitm.item7PDVVlrBrutoPadrao, 
       pitm.item7PDVIntegracaoEfetuada, 
       pitm.itemIntegraPharmaSystem, 
       pitm.itemIntegraPharmaSystemInformado, 
       pitm.itemIntegraPharmaSystemNaoEfetivado, 
       pitm.itemPharmaSystemVlrBrutoPadrao, 
       pitm.itemPharmaSystemIntegracaoEfetuada, 
       pitm.tabelaPrecoImportacaoId, 
       pitm.pedidoItemValorDescontoBoleto, 
       pitm.grupoCarga, 
       pitm.itemIntegraEPharma, 
       pitm.itemEPharmaIntegracaoEfetuada, 
       pitm.itemIntegracaoEPharmaNaoEfetuada, 
       pitm.itemEPharmaVlrBrutoPadrao, 
       pitm.pedidoItemValorRepasseVarejo, 
       pitm.pedidoItemPrecoVendaEpharma, 
       pitm.pedidoEpharmaNSU, 
       pitm.itemPrecoFabrica, 
       pitm.itemDescontoComercial, 
       pitm.itemDescontoIndustria, 
       pitm.itemDescontoFinIndustria, 
       pitm.itemDescontoFinanceiro, 
       pitm.projetoOL, 
       pitm.valDescontoComercial, 
       pitm.itemDescontoRessarcimento, 
       pitm.itemIntegraFidelize, 
       pitm.OrderIdFidelize, 
       i.itemId, 
       i.unidadeMedidaId, 
       i.itemDescricao, 
       i.itemInfComplementar, 
       i.itemPesoBruto, 
       i.itemPesoLiquido, 
       i.familiaComercialId, 
       i.familiaMaterialId, 
       i.grupoEstoqueId, 
       i.fabricanteId, 
       i.classificacaoFiscalId, 
       i.itemRefrigerado, 
       i.itemControlado, 
       i.tipoProdutoId, 
       i.dataImplant, 
       i.itemCodEMS, 
       i.precoFabrica, 
       i.precoFabricaValidadeInicio, 
       i.precoFabricaValidadeFim, 
       i.itemCodigoOrigem, 
       i.itemCodTributacaoICMS, 
       i.itemAliquotaIPI, 
       i.itemIdDepto, 
       i.itemTipoSaida, 
       i.itemCodRefer, 
       i.itemDiferenciado, 
       i.itemBonificado, 
       i.itemObsoleto, 
       i.itemRastreabilidade, 
       i.itemConv118, 
       i.itemIsentoIcms, 
       i.BloqVacinas, 
       i.BloqRetinoide, 
       i.BloqMisoprostol, 
       i.itemCategoria, 
       i.codigoSap, 
       i.codidentific, 
       i.AutorizaVacinas, 
       i.AutorizaRetinoide, 
       P.pedidoId, 
       P.tipoPedidoId, 
       P.estabelecimentoId, 
       P.representanteId, 
       P.clienteId, 
       P.tipoEnderecoId, 
       P.pedidoTriangular, 
       P.clienteIdTriangular, 
       P.tipoEnderecoIdTriangular, 
       P.condicaoPagamentoId, 
       P.tabelaPrecoId, 
       P.tipoMotivoId, 
       P.pedidoMotivoDescricao, 
       P.pedidoNumeroCliente, 
       P.pedidoSituacao, 
       P.pedidoSitEnvio, 
       P.pedidoSitEnvioData, 
       P.pedidoSitIntegracao, 
       P.pedidoSitIntegracaoMsg, 
       P.pedidoSitIntegracaoData, 
       P.pedidoEfetuaReserva, 
       P.pedidoNumeroIntegracao, 
       P.naturezaOperacaoId, 
       P.estabelecimentoIdNF, 
       P.notaFiscalSerie, 
       P.notaFiscalNumero, 
       P.pedidoObservacoes, 
       P.pedidoObservacoesLogistica, 
       P.pedidoUrgente, 
       P.usuarioId, 
       P.usuarioIdMotivo, 
       P.unidadeNegocioId, 
       P.empenhoCodigoId, 
       P.pedidoData, 
       P.vendaDireta, 
       P.backOfficeConferencia, 
       P.backOfficeReceita, 
       P.backOfficeFinanceiro, 
       P.freteValorPadrao, 
       P.freteValorInformado, 
       P.pedidoDataEntrega, 
       P.pedidoDataEntregaPrevista, 
       P.pedidoEntregaPeriodo, 
       P.pedidoObservacoesNotaFiscal, 
       P.pedidoValorTotal, 
       P.transportadoraId, 
       P.prazoEntrega, 
       P.medicoConsProfissional, 
       P.medicoCRM, 
       P.medicoUFidCRM, 
       P.boConferenciaAprovador, 
       P.boConferenciaAprovacaoData, 
       P.boReceitaAprovador, 
       P.boReceitaAprovacaoData, 
       P.boFinanceiroAprovador, 
       P.boFinanceiroAprovacaoData, 
       P.motivoSupervisao, 
       P.bopjFinanceiroAprovador, 
       P.bopjFinanceiroAprovacaoData, 
       P.tagPgto, 
       P.medicoEnderecoCom, 
       P.medicoNome, 
       P.medicoMunicCom, 
       P.medicoCEPCom, 
       P.pedidoFreteInformado, 
       P.medicoId, 
       P.pedidoOrcamento, 
       P.pedidoOrcamentoValidade, 
       P.canalVendaId, 
       P.pedidoIcmsBase, 
       P.pedidoIcmsValor, 
       P.pedidoIcmsStBase, 
       P.pedidoIcmsStValor, 
       P.pedidoValorTotalItensBruto, 
       P.pedidoDataLiberacaoImplantacao, 
       P.sistemaEntrada, 
       P.pedidoAguardaCliente, 
       P.prefixoSigla, 
       P.pedidoPossuiReembolso, 
       P.pedidoOrdemReserva, 
       P.SevenPDVNrCentral, 
       P.SevenPDVPedidoIntegra, 
       P.SevenPDVEfetivado, 
       P.SevenPDVFinalizado, 
       P.SevenPDVLote, 
       P.SevenPDVCancelado, 
       P.SevenPDVCartaoNro, 
       P.SevenPDVEfetivaComprovante, 
       P.SevenPDVFinalizaLote, 
       P.pedidoDataCancelamento, 
       P.pedidoDataReprovacao, 
       P.SevenPDVEfetivaData, 
       P.SevenPDVCancelaData, 
       P.SevenPDVFinalizaData, 
       P.SevenPDVNrLocal, 
       P.PharmaSystemNrCentral, 
       P.PharmaSystemPedidoIntegra, 
       P.PharmaSystemEfetivado, 
       P.PharmaSystemFinalizado, 
       P.PharmaSystemCancelado, 
       P.PharmaSystemCartaoNro, 
       P.PharmaSystemEfetivaData, 
       P.PharmaSystemCancelaData, 
       P.PharmaSystemFinalizaData, 
       P.PharmaSystemProjeto, 
       P.pedidoVlDescontoBoleto, 
       P.transportadoraIdRedespacho, 
       P.AgrupadorId, 
       P.pedidoEstabEx, 
       P.Bionexo, 
       P.grupoGarga, 
       P.pedidoIntegraEpharma, 
       P.pedidoEPharmaFinalizado, 
       P.pedidoEPharmaFinalizaData, 
       P.pedidoEPharmaProjeto, 
       P.pedidoEPharmaNrCartao, 
       P.pedidoEpharmaDelivery, 
       P.pedidoEPharmaCancelado, 
       P.pedidoEPharmaCanceladoData, 
       P.observacaoBCare, 
       P.origemId, 
       P.operadoraId, 
       P.IntegracaoEPharmaErroVenda, 
       P.pedidoIntegraFuncional, 
       P.pedidoFuncionalFinalizado, 
       P.pedidoFuncionalFinalizaData, 
       P.pedidoIntegraFidelize, 
       P.pedidoFidelizeFinalizado, 
       P.pedidoFidelizeFinalizadoData, 
       P.pedidoFidelizeCancelado, 
       P.pedidoFidelizeCanceladoData, 
       P.pedidoNumeroClienteIntegracao, 
       P.pedidoBCareFinalizadoData, 
       P.pedidoBcareFinalizado, 
       P.PedidoIdPortal, 
       P.PedidoIdVortice, 
       P.pedidoObservacoesInternas, 
       P.reservaid, 
       P.notaFiscalNumeroTransf, 
       P.notaFiscalSerieTransf, 
       P.DataAgendamentoInteg, 
       P.PedidoExpirado, 
       P.PedidoAgendado, 
       P.pedidoEpharmaDeliveryAguadComp, 
       P.pedidoEpharmaDeliveryAguadCompData, 
       P.pedidoAguardandoClearSales, 
       P.pedidoAguardandoClearSalesData, 
       PF.pedidoId, 
       PF.AutorizacaoFuncional, 
       PF.NumeroSequencial, 
       PF.DataAutorizacao, 
       PF.clienteId, 
       PF.ValorTotal, 
       PF.ValorAVista, 
       PF.CRM, 
       PF.UF_CRM, 
       PF.Observacao, 
       PF.ValorFrete, 
       PF.DataLimiteDispensacao, 
       PF.pedidoStatus, 
       PF.pedidoAprovado, 
       PF.usuarioAprovacao, 
       PF.DataAprovacao, 
       PF.pedidoMotivoDescricao, 
       PF.pedidoIdGerado, 
       PF.pedidoFinalizado, 
       PF.pedidoFinalizadoData, 
       PF.pedidoFaturado, 
       PF.pedidoFaturadoData, 
       PF.pedidoCancelado, 
       PF.pedidoCanceladoData, 
       PF.pedidoCanceladoMotivo, 
       PF.IntegracaoFuncionalErroVenda
FROM kspedidoitem pitm WITH(NOLOCK)
     INNER JOIN ksitem i WITH(NOLOCK) ON i.itemid = pitm.itemid
     INNER JOIN ksPedido P  WITH(NOLOCK) ON P.pedidoId = pitm.pedidoId
     INNER JOIN ksPedidoFuncional PF WITH(NOLOCK) ON PF.pedidoIdGerado = pitm.pedidoId
                     WHERE 1=1 {0}  ", this.pedidoId>0?"AND pitm.pedidoid="+this.pedidoId:string.Empty);

                var dt = dba.getDataTable(sql, this);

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
        #endregion
    }
}
