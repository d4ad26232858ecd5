/*
 * Writes one row per call to the ksLogFuncional table, recording the outcome of an integration
 * call. A caller creates a LogIntegracao, sets its public properties, then calls Incluir. Incluir
 * opens a connection from the "defaultConnection" setting, binds each property as a named
 * parameter and runs a single INSERT. The constructor also builds an SQLAutomator tied to the same
 * table with logId as its key column, but Incluir does not use it.
 */
using DataBaseAccessLib;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace LORREREN
{
    /// <summary>
    /// Holds the values for one log row; each property except logId maps to the INSERT column with
    /// the same name.
    /// </summary>
    public class LogIntegracao
    {
        #region propertys      
        #region Automator      
        /// <summary>
        /// Assigned by the constructor through CreateSA, so it is never null on an instance built
        /// with the public constructor unless a caller overwrites it.
        /// </summary>
        public SQLAutomator Automator = null;
        #endregion        
       
        #region logId        
        /// <summary>
        /// Not part of the INSERT and not read back afterwards, so after Incluir it still holds
        /// whatever the caller set (0 if untouched).
        /// </summary>
        public int logId {get;set; }        
        #endregion
       
        #region pedidoIdGerado        
        public int pedidoIdGerado {get;set; }        
        #endregion
       
        #region NumeroAutorizacaoVenda        
        public int NumeroAutorizacaoVenda {get;set; }        
        #endregion
       
        #region CnpjEstabelecimento        
        public string CnpjEstabelecimento {get;set; }        
        #endregion
       
        #region NumeroCartao        
        public string NumeroCartao {get;set; }        
        #endregion
       
        #region DataAutorizacaoVenda        
        /// <summary>
        /// Unset DateTime properties hold default(DateTime), and Incluir sends that value as is
        /// through Util.GetDataValue.
        /// </summary>
        public DateTime DataAutorizacaoVenda {get;set; }        
        #endregion
       
        #region NumeroDocumento        
        public string NumeroDocumento {get;set; }        
        #endregion
       
        #region CodigoRetorno        
        public string CodigoRetorno {get;set; }        
        #endregion
       
        #region DescricaoRetorno        
        public string DescricaoRetorno {get;set; }        
        #endregion
       
        #region TotalComReceita        
        /// <summary>
        /// The decimal totals default to 0 when not set, so an unset amount is stored as whatever
        /// Util.GetDataValue returns for 0, not as a missing value.
        /// </summary>
        public decimal TotalComReceita {get;set; }        
        #endregion
       
        #region TotalDesconto        
        public decimal TotalDesconto {get;set; }        
        #endregion
       
        #region TotalPmc        
        public decimal TotalPmc {get;set; }        
        #endregion
       
        #region TotalSemReceita        
        public decimal TotalSemReceita {get;set; }        
        #endregion
       
        #region ValorCartao        
        public decimal ValorCartao {get;set; }        
        #endregion
       
        #region ValorTotal        
        public decimal ValorTotal {get;set; }        
        #endregion
       
        #region ValorVista        
        public decimal ValorVista {get;set; }        
        #endregion
       
        #region NomeChamada        
        public string NomeChamada {get;set; }        
        #endregion
       
        #region dataLog        
        /// <summary>
        /// Not filled in automatically; the caller must set it before Incluir or the default
        /// DateTime is written.
        /// </summary>
        public DateTime dataLog {get;set; }        
        #endregion
        /// <summary>
        /// Passes this instance, the table name and the key column name; the last two arguments are
        /// passed as null.
        /// </summary>
        private void CreateSA()
        {
			Automator = new SQLAutomator(this, "ksLogFuncional", "logId", null, null);
		}

        #endregion
		
        #region contructor

        /// <summary>
        /// Every instance gets its Automator here, before any property is set.
        /// </summary>
        public LogIntegracao()
        {
	        CreateSA();
        }

        #endregion
		
        #region methods

        /// <summary>
        /// Inserts the current property values as one new row and returns nothing; errors from
        /// configuration lookup, connection or execution propagate to the caller.
        /// </summary>
        public void Incluir()
        {
            SqlConnection cnn = null;
            SqlCommand cmd = null;

            try
            {
                // The column list and the VALUES list must stay in the same order and count (17
                // each); a new property needs a column here, a placeholder here and a matching
                // AddWithValue below.
                string strSQL = @"
                        INSERT INTO ksLogFuncional
                                            (pedidoIdGerado
                                            ,NumeroAutorizacaoVenda
                                            ,CnpjEstabelecimento
                                            ,NumeroCartao
                                            ,DataAutorizacaoVenda
                                            ,NumeroDocumento
                                            ,CodigoRetorno
                                            ,DescricaoRetorno
                                            ,TotalComReceita
                                            ,TotalDesconto
                                            ,TotalPmc
                                            ,TotalSemReceita
                                            ,ValorCartao
                                            ,ValorTotal
                                            ,ValorVista
                                            ,NomeChamada
                                            ,dataLog)
                                        VALUES
                                            (@pedidoIdGerado
                                            ,@NumeroAutorizacaoVenda
                                            ,@CnpjEstabelecimento
                                            ,@NumeroCartao
                                            ,@DataAutorizacaoVenda
                                            ,@NumeroDocumento
                                            ,@CodigoRetorno
                                            ,@DescricaoRetorno
                                            ,@TotalComReceita
                                            ,@TotalDesconto
                                            ,@TotalPmc
                                            ,@TotalSemReceita
                                            ,@ValorCartao
                                            ,@ValorTotal
                                            ,@ValorVista
                                            ,@NomeChamada
                                            ,@dataLog)
                         ";
                
                // The using block disposes the connection when the block ends, including when Open
                // or ExecuteNonQuery throws.
                using (cnn = new SqlConnection())
                {
                    // If no "defaultConnection" entry exists, the indexer returns null and reading
                    // ConnectionString throws before any command is built.
                    cnn.ConnectionString = ConfigurationManager.ConnectionStrings["defaultConnection"].ConnectionString;

                    cmd = new SqlCommand
                    {
                        CommandType = CommandType.Text,
                        CommandText = strSQL,
                        Connection = cnn
                    };

                    cmd.Parameters.Clear();

                    // Each value goes through Util.GetDataValue first, then DbType is set on the
                    // returned SqlParameter, overriding the type AddWithValue inferred from the
                    // value.
                    cmd.Parameters.AddWithValue("@pedidoIdGerado", Util.GetDataValue(this.pedidoIdGerado)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@NumeroAutorizacaoVenda", Util.GetDataValue(this.NumeroAutorizacaoVenda)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CnpjEstabelecimento", Util.GetDataValue(this.CnpjEstabelecimento)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@NumeroCartao", Util.GetDataValue(this.NumeroCartao)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DataAutorizacaoVenda", Util.GetDataValue(this.DataAutorizacaoVenda)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@NumeroDocumento", Util.GetDataValue(this.NumeroDocumento)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CodigoRetorno", Util.GetDataValue(this.CodigoRetorno)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DescricaoRetorno", Util.GetDataValue(this.DescricaoRetorno)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@TotalComReceita", Util.GetDataValue(this.TotalComReceita)).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@TotalDesconto", Util.GetDataValue(this.TotalDesconto)).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@TotalPmc", Util.GetDataValue(this.TotalPmc)).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@TotalSemReceita", Util.GetDataValue(this.TotalSemReceita)).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@ValorCartao", Util.GetDataValue(this.ValorCartao)).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@ValorTotal", Util.GetDataValue(this.ValorTotal)).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@ValorVista", Util.GetDataValue(this.ValorVista)).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@NomeChamada", Util.GetDataValue(this.NomeChamada)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@dataLog", Util.GetDataValue(this.dataLog)).DbType = DbType.DateTime;
                    
                    // The connection is opened only after all parameters are bound, so it stays
                    // open just for the single statement.
                    cnn.Open();

                    // The affected-row count is discarded, so an insert that affects no rows
                    // raises no error here.
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cnn.Close();
            }
        }

        #endregion

    }
}
