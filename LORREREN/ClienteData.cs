/*
 * Writes and reads client rows of ksClienteFuncional, using the inherited UsuarioFuncional members
 * as column values. The two Incluir overloads run the same INSERT batch, and that batch returns
 * the new identity. One overload runs on a SqlCommand the caller supplies and stores the identity
 * in ClienteId. The other opens its own connection from the defaultConnection setting and returns
 * the identity instead. ListarFiltro reads rows back through DataBaseAccess and filters on
 * ClienteId only when it is positive.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using DataBaseAccessLib;

namespace LORREREN
{
    /// <summary>
    /// POCO Entity for table/view 'ksClienteFuncional'
    /// </summary>
    [Serializable]
    public class ClienteData : UsuarioFuncional
    {
        /// <summary>
        /// NonSerialized keeps the SQLAutomator out of serialized data, so sa is null in a
        /// deserialized copy.
        /// </summary>
        [NonSerialized]
        public SQLAutomator sa = null;
        private void CreateSA()
        {
            this.sa = new SQLAutomator(this, "ksClienteFuncional", "clienteId");

        }

        /// <summary>
        /// Runs on the caller's command, so the caller's connection and any transaction on it
        /// apply, and that connection must already be open for ExecuteScalar. Afterwards ClienteId
        /// holds the new key, for example 42 if SQL Server assigned 42.
        /// </summary>
        public void Incluir(SqlCommand _comm)
        {
            try
            {
                // SCOPE_IDENTITY returns the identity produced by this INSERT in the current
                // scope, so identities created by triggers in other tables are not picked up. The
                // SELECT is the batch's only result set, and it is what ExecuteScalar reads.
                _comm.CommandText = @"                               
                       INSERT INTO ksClienteFuncional
                               (Cartao
                               ,CPF
                               ,ddd_fixo
                               ,telefone_fixo
                               ,ddd_celular
                               ,telefone_celular
                               ,Nome)
                         VALUES
                               (@Cartao
                               ,@CPF
                               ,@ddd_fixo
                               ,@telefone_fixo
                               ,@ddd_celular
                               ,@telefone_celular
                               ,@Nome )
                        SELECT CAST(SCOPE_IDENTITY() AS INT)	
                                    ";

                // Drops parameters left from earlier use of the command; repeating this insert on
                // the same command without clearing would declare @Cartao and the others twice.
                _comm.Parameters.Clear();

                // Each value goes through Util.GetDataValue, then DbType is set to String,
                // replacing whatever type AddWithValue inferred from that value.
                _comm.Parameters.AddWithValue("@Cartao", Util.GetDataValue(this.Cartao)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@CPF", Util.GetDataValue(this.CPF)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@ddd_fixo", Util.GetDataValue(this.ddd_fixo)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@telefone_fixo", Util.GetDataValue(this.telefone_fixo)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@ddd_celular", Util.GetDataValue(this.ddd_celular)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@telefone_celular", Util.GetDataValue(this.telefone_celular)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@Nome", Util.GetDataValue(this.Nome)).DbType = System.Data.DbType.String;
                
                // The scalar identity is converted to text and parsed back to int; a null or
                // DBNull scalar makes ToString or int.Parse throw before ClienteId is assigned.
                this.ClienteId = int.Parse(_comm.ExecuteScalar().ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens its own connection, runs the same batch and returns the new key. Unlike the
        /// overload above, it leaves ClienteId unchanged, so callers must use the return value.
        /// </summary>
        public int Incluir()
        {
            SqlConnection sqlConn = null;
            SqlCommand sqlComm = null;
            int retorno = 0;

            try
            {
                string strSql = @"
                                                             
                     INSERT INTO ksClienteFuncional
                               (Cartao
                               ,CPF
                               ,ddd_fixo
                               ,telefone_fixo
                               ,ddd_celular
                               ,telefone_celular
                               ,Nome)
                         VALUES
                               (@Cartao
                               ,@CPF
                               ,@ddd_fixo
                               ,@telefone_fixo
                               ,@ddd_celular
                               ,@telefone_celular
                               ,@Nome )
                        SELECT CAST(SCOPE_IDENTITY() AS INT)	";

                using (sqlConn = new SqlConnection())
                {
                    sqlConn.ConnectionString = ConfigurationManager.ConnectionStrings["defaultConnection"].ConnectionString;

                    sqlComm = new SqlCommand
                    {
                        CommandType = CommandType.Text,
                        CommandText = strSql,
                        Connection = sqlConn
                    };
                    sqlComm.Parameters.Clear();

                    sqlComm.Parameters.AddWithValue("@Cartao", Util.GetDataValue(this.Cartao)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@CPF", Util.GetDataValue(this.CPF)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@ddd_fixo", Util.GetDataValue(this.ddd_fixo)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@telefone_fixo", Util.GetDataValue(this.telefone_fixo)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@ddd_celular", Util.GetDataValue(this.ddd_celular)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@telefone_celular", Util.GetDataValue(this.telefone_celular)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@Nome", Util.GetDataValue(this.Nome)).DbType = System.Data.DbType.String;

                    // Opened only after the parameters are bound, so the connection is held just
                    // for the ExecuteScalar call.
                    sqlConn.Open();

                    retorno = int.Parse(sqlComm.ExecuteScalar().ToString());
                }

                return retorno;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                sqlConn.Close();
            }
        }

        /// <summary>
        /// Returns one client when ClienteId is above 0, otherwise every row of ksClienteFuncional;
        /// 0 and negative ids both mean no filter.
        /// </summary>
        public DataTable ListarFiltro()
        {
            DataBaseAccess objDataBase = new DataBaseAccess();
            try
            {
                // open signals failure by returning false, which becomes an exception carrying
                // LastMessage.
                if (!objDataBase.open())
                    throw new Exception(objDataBase.LastMessage);

                // WHERE 1=1 lets the optional filter start with AND: ClienteId 7 yields WHERE 1=1
                // AND CLI.ClienteId=7, while 0 yields WHERE 1=1. Only the digits of a positive int
                // enter the SQL text.
                string strSql = string.Format(@"
                                            SELECT   *
	                                            FROM ksClienteFuncional CLI
	                                             WHERE 1=1 {0}", (this.ClienteId > 0) ? "AND CLI.ClienteId=" + this.ClienteId.ToString() : string.Empty);

                DataTable dtreturn = objDataBase.getDataTable(strSql, this);
                return dtreturn;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                // Closing in finally releases the DataBaseAccess connection on success and on
                // error.
                objDataBase.close();
            }
        }
    }
}
