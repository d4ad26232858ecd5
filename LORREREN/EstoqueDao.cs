/*
 * Reads item data and per-establishment free stock for one item, identified by the code held in
 * ksItem.itemInfComplementar. Both methods put the caller's code into a quoted SQL literal after
 * doubling its single quotes. They hand that text to a new DataBaseAccess instance through
 * getDataTable and close the instance in finally. ConsultarItem returns the item's catalogue
 * columns. ConsultarEstoque returns a Saldo per establishment in deposit ALM: stock on hand less
 * quantities tied up in orders. Every table is read WITH(NOLOCK), so figures can include
 * uncommitted changes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DataBaseAccessLib;

namespace LORREREN
{
    /// <summary>
    /// Apart from the NonSerialized sa field the class holds no data, so results depend only on the
    /// arguments and the database. The instance itself is what getDataTable receives alongside the
    /// SQL text.
    /// </summary>
    [Serializable]
    public class EstoqueDao 
    {
        /// <summary>
        /// NonSerialized: sa is not written when the object is serialized and is null in a
        /// deserialized copy.
        /// </summary>
        [NonSerialized]
        public SQLAutomator sa = null;
        /// <summary>
        /// Binds a SQLAutomator to this instance with the ksPedidoFuncional table name and the
        /// pedidoId key column, following the same construction pattern as the entity classes.
        /// </summary>
        private void CreateSA()
        {
            this.sa = new SQLAutomator(this, "ksPedidoFuncional", "pedidoId");
        
        }
        
        /// <summary>
        /// Returns the listed KsItem columns for every row whose itemInfComplementar equals EAN, so
        /// several rows come back if the code is shared. A null EAN becomes the empty string, so it
        /// is compared with '' and never matches rows where itemInfComplementar is NULL, because
        /// equality with NULL is not true in SQL.
        /// </summary>
        public DataTable ConsultarItem(string EAN)
        {
            // Each call creates its own DataBaseAccess instance, closed in the finally block
            // below, so separate calls do not share one instance.
            DataBaseAccess objDataBase = new DataBaseAccess();
            // Starts as an empty table; getDataTable's result replaces it before the return.
            DataTable dbretorno = new DataTable();
            try
            {
                // Replace doubles each single quote so a quote in the code stays part of the
                // compared text: an input of 78'9 is written as '78''9' and compared as 78'9. Only
                // the value enters the literal; the column list and table are fixed. WITH(NOLOCK)
                // reads KsItem without shared locks, so the read is not blocked by open
                // transactions and can see their uncommitted rows.
                string SQL = string.Format(@"SELECT kim.itemId, 
       kim.unidadeMedidaId, 
       kim.itemDescricao, 
       kim.itemInfComplementar, 
       kim.itemPesoBruto, 
       kim.itemPesoLiquido, 
       kim.familiaComercialId, 
       kim.familiaMaterialId, 
       kim.grupoEstoqueId, 
       kim.fabricanteId, 
       kim.classificacaoFiscalId, 
       kim.itemRefrigerado, 
       kim.itemControlado, 
       kim.tipoProdutoId, 
       kim.dataImplant, 
       kim.itemCodEMS, 
       kim.precoFabrica, 
       kim.precoFabricaValidadeInicio, 
       kim.precoFabricaValidadeFim, 
       kim.itemCodigoOrigem, 
       kim.itemCodTributacaoICMS, 
       kim.itemAliquotaIPI, 
       kim.itemIdDepto, 
       kim.itemTipoSaida, 
       kim.itemCodRefer, 
       kim.itemDiferenciado, 
       kim.itemBonificado, 
       kim.itemObsoleto, 
       kim.itemRastreabilidade, 
       kim.itemConv118, 
       kim.itemIsentoIcms, 
       kim.BloqVacinas, 
       kim.BloqRetinoide, 
       kim.BloqMisoprostol, 
       kim.itemCategoria, 
       kim.codigoSap, 
       kim.codidentific, 
       kim.AutorizaVacinas, 
       kim.AutorizaRetinoide
FROM dbo.KsItem kim WITH(NOLOCK) where  itemInfComplementar ='{0}'", (EAN ?? string.Empty).Replace("'", "''"));

                // getDataTable runs the finished SQL text with this instance as its second
                // argument, and its result is returned unchanged.
                dbretorno = objDataBase.getDataTable(SQL, this);
                return dbretorno;
            }
            catch (Exception exc)
            {
                 throw exc;
            }
            finally
            {
                // close in finally runs whether the lookup returns or throws.
                objDataBase.close();
            }
        }

        /// <summary>
        /// Reports the free quantity of the item whose itemInfComplementar equals EAN, in deposit
        /// ALM, for each establishment except establishment 40. Stock rows come from ksSaldoEstoque
        /// and are inner-joined to ksItem, ksClassificacaoFiscal, ksFamiliaMaterial, ksFabricante
        /// and ksTipoProduto, so an item lacking a match in any of them returns no rows.
        /// ksTabelaPrecoKS is left-joined on item, establishment and unidadeNegocioId '0', so a
        /// missing price row keeps the stock row with NULL prices. A null EAN is compared as the
        /// empty string.
        /// </summary>
        public DataTable ConsultarEstoque(string EAN, decimal Quantidade)
        {
            DataBaseAccess objDataBase = new DataBaseAccess();
            // Replaced by getDataTable's result before the method returns.
            DataTable dbretorno = new DataTable();
            try
            {
                // Saldo subtracts three order sums from the stock sum, each limited to the same
                // establishment, deposit and item. The first is items of orders in situation
                // Reserva. The second is items of orders in none of Reprovado, Faturado,
                // Cancelado, Reserva, Integrado or Orcamento whose embarque is NULL, '' or 0. The
                // third is items with embarque above 0 in orders in none of Reprovado, FATURADO,
                // Cancelado or Orcamento. ISNULL makes a sum over no order items count as 0.
                // Example: stock 100, Reserva 10, second sum 20, third sum 5 gives 100 - 10 - 20 -
                // 5 = 65.
                string SQL = string.Format(@"SELECT I.itemDescricao,I.itemInfComplementar,
	
                                                (SELECT	SUM(ST.saldoEstoqueQuantidadeAtual) 
                                                FROM	ksSaldoEstoque ST  WITH (NOLOCK)
                                                WHERE	ST.estabelecimentoId = SE.estabelecimentoId
                                                AND	ST.saldoEstoqueDeposito = SE.saldoEstoqueDeposito
                                                AND	ST.itemId = I.itemId) 
                                                -
                                                ISNULL
                                                ( 
                                                (
                                                SELECT	
                                                SUM(PedIt.pedidoItemQuantidade) 
                                                FROM	KsPedidoItem AS PedIt  WITH(NOLOCK)
                                                INNER JOIN  ksPedido Ped WITH (NOLOCK) ON 
                                                (
                                                ped.pedidoId				=		PedIt.pedidoId
                                                AND ped.estabelecimentoId = SE.estabelecimentoId
                                                )

                                                WHERE	PedIt.itemId				=		I.itemId
                                                AND Ped.pedidoSituacao IN ('Reserva') 
                                                AND PedIt.pedidoItemDeposito = se.saldoEstoqueDeposito

                                                )
                                                , 0
                                                )
                                                -
                                                ISNULL
                                                ( 
                                                (
                                                SELECT
                                                SUM(PedIt.pedidoItemQuantidade) 
                                                FROM	KsPedidoItem AS PedIt  WITH(NOLOCK)
                                                INNER JOIN  ksPedido Ped WITH (NOLOCK) ON 
                                                (
                                                ped.pedidoId					=		PedIt.pedidoId
                                                AND ped.estabelecimentoId = SE.estabelecimentoId
                                                )

                                                WHERE Ped.pedidoSituacao NOT IN ('Reprovado','Faturado','Cancelado','Reserva','Integrado','Orcamento') 
                                                AND PedIt.pedidoItemDeposito = se.saldoEstoqueDeposito
                                                AND 
                                                (
                                                PedIt.embarque					IS		NULL
                                                OR PedIt.embarque				=		''
                                                OR CAST(PedIt.embarque AS INT)	=		0
                                                )
                                                AND PedIt.itemId						=		I.itemId
                                                )
                                                , 0
                                                )
                                                -
                                                ISNULL
                                                (
                                                (
                                                SELECT	
                                                SUM(PedIt.pedidoItemQuantidade) 
                                                FROM	KsPedidoItem AS PedIt  WITH(NOLOCK)
                                                INNER JOIN  ksPedido Ped WITH (NOLOCK) ON 
                                                (
                                                    ped.pedidoId				=		PedIt.pedidoId
                                                    AND ped.estabelecimentoId = SE.estabelecimentoId
                                                )
				                                    
                                                WHERE 
                                                    PedIt.pedidoItemDeposito = se.saldoEstoqueDeposito    
                                                    AND NOT Ped.pedidoSituacao IN ('Reprovado','FATURADO','Cancelado','Orcamento') 
	                                                AND 
	                                                (
		                                                NOT PedIt.embarque				IS		NULL
		                                                AND PedIt.embarque				<>		''
		                                                AND CAST(PedIt.embarque AS INT)	>		0
	                                                )
		                                                and PedIt.itemId						=		I.itemId
                                                )
                                                , 0)			
                                                AS Saldo
                                            
                                        

                                                FROM	dbo.ksSaldoEstoque AS SE WITH(NOLOCK)

                                                INNER JOIN dbo.ksItem AS I WITH (NOLOCK) ON
                                                (I.itemId			=		SE.itemId)

                                                INNER JOIN ksClassificacaoFiscal AS CF WITH (NOLOCK) ON
                                                (CF.classificacaoFiscalId			=			I.classificacaoFiscalId)
		
                                                INNER JOIN ksFamiliaMaterial AS FM WITH (NOLOCK) ON
                                                (FM.familiaMaterialId				=			I.familiaMaterialId)

                                                INNER JOIN ksFabricante AS F WITH (NOLOCK) ON
                                                (F.fabricanteId						=			I.fabricanteId)

                                                INNER JOIN ksTipoProduto AS TP WITH (NOLOCK) ON
                                                (I.tipoProdutoId                    =           TP.tipoProdutoId)

                                                LEFT JOIN ksTabelaPrecoKS AS PC WITH (NOLOCK) ON
                                                (
                                                PC.itemId = SE.itemId AND
                                                PC.estabelecimentoId = SE.estabelecimentoId AND
                                                PC.unidadeNegocioId = '0'
                                                )

                                                WHERE	1 = 1 AND SE.estabelecimentoId<>40   AND I.itemInfComplementar = '{0}'   AND saldoEstoqueDeposito = 'ALM'
                                                GROUP
                                                BY
                                                I.itemId
                                                , saldoEstoqueDeposito
                                                , 
                                                CASE
                                                WHEN 
                                                (
                                                CF.classificacaoFiscalNCM	IS		NULL
                                                OR 
                                                CF.classificacaoFiscalNCM	=		''
                                                OR
                                                CF.classificacaoFiscalNCM = '0'
                                                ) THEN
                                                CF.classificacaoFiscalId
                                                ELSE
                                                CF.classificacaoFiscalNCM
                                                END
                                                , I.itemInfComplementar
                                                , I.itemDescricao
                                                , FM.familiaMaterialDescricao
                                                , F.fabricanteNomeAbreviado
                                                , TP.TipoProdutoDescricao
                                                , 
                                                CASE
                                                WHEN I.itemRefrigerado = 1 THEN
                                                'Refrigerado'
                                                ELSE
                                                'Não Refrigerado'
                                                END
                                                , 
                                                CASE
                                                WHEN I.itemControlado = 1 THEN
                                                'Sim'
                                                ELSE
                                                'Não'
                                                END
                                                ,SE.estabelecimentoId
                                                ,PC.tabelaPrecoVlrMinimo
                                                ,PC.tabelaPrecoVlrMaximo
                                                ,PC.tabelaPrecoVlrTabela
                                                HAVING
                                                (
                                                ISNULL
                                                ( 
                                                (
                                                SELECT	
                                                SUM(PedIt.pedidoItemQuantidade) 
                                                FROM	KsPedidoItem AS PedIt  WITH (NOLOCK)
                                                INNER JOIN  ksPedido Ped WITH (NOLOCK) ON 
                                                (
                                                ped.pedidoId				=		PedIt.pedidoId
                                                AND ped.estabelecimentoId = SE.estabelecimentoId
                                                )

                                                WHERE	PedIt.itemId				=		I.itemId
                                                AND Ped.pedidoSituacao IN ('Reserva') 
                                                AND PedIt.pedidoItemDeposito = se.saldoEstoqueDeposito
                                                )
                                                , 0) > 0
                                                OR
                                                ISNULL
                                                ( 
                                                (
                                                SELECT
                                                SUM(PedIt.pedidoItemQuantidade) 
                                                FROM	KsPedidoItem AS PedIt WITH (NOLOCK)
                                                INNER JOIN  ksPedido Ped WITH (NOLOCK) ON 
                                                (
                                                ped.pedidoId					=		PedIt.pedidoId
                                                AND ped.estabelecimentoId = SE.estabelecimentoId
                                                )

                                                WHERE	Ped.pedidoSituacao NOT IN ('Reprovado','Faturado','Cancelado','Reserva','Integrado','Orcamento') 
                                                AND PedIt.pedidoItemDeposito = se.saldoEstoqueDeposito
                                                AND 
                                                (
                                                PedIt.embarque					IS		NULL
                                                OR PedIt.embarque				=		''
                                                OR CAST(PedIt.embarque AS INT)	=		0
                                                )
                                                AND PedIt.itemId						=		I.itemId
                                                )
                                                , 0) > 0
                                                OR
                                                ISNULL
                                                (
                                                (
                                                SELECT	
                                                SUM(PedIt.pedidoItemQuantidade) 
                                                FROM	KsPedidoItem AS PedIt  WITH (NOLOCK)
                                                INNER JOIN  ksPedido Ped WITH (NOLOCK) ON 
                                                (
                                                ped.pedidoId				=		PedIt.pedidoId
                                                AND ped.estabelecimentoId = SE.estabelecimentoId
                                                )
				                                    
                                                WHERE 
                                                PedIt.pedidoItemDeposito = se.saldoEstoqueDeposito    
                                                AND NOT Ped.pedidoSituacao IN ('Reprovado','FATURADO','Cancelado','Orcamento') 
                                                AND 
                                                (
                                                NOT PedIt.embarque				IS		NULL
                                                AND PedIt.embarque				<>		''
                                                AND CAST(PedIt.embarque AS INT)	>		0
                                                )
                                                and PedIt.itemId						=		I.itemId
                                                )
                                                , 0) > 0
                                                OR
                                                (
                                                (SELECT	SUM(ST.saldoEstoqueQuantidadeAtual) 
                                                FROM	ksSaldoEstoque ST WITH (NOLOCK)
                                                WHERE	ST.estabelecimentoId = SE.estabelecimentoId
                                                AND	ST.saldoEstoqueDeposito = SE.saldoEstoqueDeposito
                                                AND	ST.itemId = I.itemId)
                                                -
                                                ISNULL
                                                ( 
                                                (
                                                SELECT	
                                                SUM(PedIt.pedidoItemQuantidade) 
                                                FROM	KsPedidoItem AS PedIt  WITH (NOLOCK)
                                                INNER JOIN  ksPedido Ped  WITH (NOLOCK) ON 
                                                (
                                                ped.pedidoId				=		PedIt.pedidoId
                                                AND ped.estabelecimentoId = SE.estabelecimentoId
                                                )

                                                WHERE	PedIt.itemId				=		I.itemId
                                                AND Ped.pedidoSituacao IN ('Reserva') 
                                                AND PedIt.pedidoItemDeposito = se.saldoEstoqueDeposito
                                                )
                                                , 0)
                                                -
                                                ISNULL
                                                ( 
                                                (
                                                SELECT
                                                SUM(PedIt.pedidoItemQuantidade) 
                                                FROM	KsPedidoItem AS PedIt WITH (NOLOCK)
                                                INNER JOIN  ksPedido Ped WITH (NOLOCK) ON 
                                                (
                                                ped.pedidoId					=		PedIt.pedidoId
                                                AND ped.estabelecimentoId = SE.estabelecimentoId
                                                )

                                                WHERE	Ped.pedidoSituacao NOT IN ('Reprovado','Faturado','Cancelado','Reserva','Integrado','Orcamento') 
                                                AND PedIt.pedidoItemDeposito = se.saldoEstoqueDeposito
                                                AND 
                                                (
                                                PedIt.embarque					IS		NULL
                                                OR PedIt.embarque				=		''
                                                OR CAST(PedIt.embarque AS INT)	=		0
                                                )
                                                AND PedIt.itemId						=		I.itemId
                                                )
                                                , 0)
                                                -
                                                ISNULL
                                                (
                                                (
                                                SELECT	
                                                SUM(PedIt.pedidoItemQuantidade) 
                                                FROM	KsPedidoItem AS PedIt WITH (NOLOCK)
                                                INNER JOIN  ksPedido Ped WITH (NOLOCK) ON 
                                                (
                                                ped.pedidoId				=		PedIt.pedidoId
                                                AND ped.estabelecimentoId = SE.estabelecimentoId
                                                )
				                                    
                                                WHERE 
                                                PedIt.pedidoItemDeposito = se.saldoEstoqueDeposito    
                                                AND NOT Ped.pedidoSituacao IN ('Reprovado','FATURADO','Cancelado','Orcamento') 
                                                AND 
                                                (
                                                NOT PedIt.embarque				IS		NULL
                                                AND PedIt.embarque				<>		''
                                                AND CAST(PedIt.embarque AS INT)	>		0
                                                )
                                                and PedIt.itemId						=		I.itemId
                                                ), 0)) > 0)                                                    
                                                ORDER BY 
                                                CAST(SE.estabelecimentoId AS INT)", (EAN ?? string.Empty).Replace("'", "''"));

                // The HAVING clause repeats the same four subqueries. It keeps a group when any of
                // the three order sums is above 0 or when Saldo is above 0, and drops a group only
                // when all three sums are 0 and Saldo is not above 0. With stock 0 and Reserva 4
                // the row is kept with Saldo -4, so negative balances can appear. Each CAST of
                // embarque to INT can raise a conversion error for a value SQL Server cannot read
                // as a number, failing the whole query.
                dbretorno = objDataBase.getDataTable(SQL, this);
                // The table has three columns: itemDescricao, itemInfComplementar and Saldo.
                // Groups are formed per establishment and per distinct set of the three price
                // values, so an establishment with several matching price rows appears once per
                // price combination, each with the same Saldo. Several ksSaldoEstoque rows of one
                // establishment collapse into one group whose stock term sums them all.
                // estabelecimentoId is not returned, but rows follow its numeric order through
                // CAST(... AS INT), so 9 precedes 10.
                return dbretorno;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                // The DataBaseAccess instance is closed in finally on both the return path and the
                // exception path.
                objDataBase.close();
            }
        }
    }
}
