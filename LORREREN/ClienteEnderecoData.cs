/*
 * Writes and reads address rows of ksClienteEnderecoFuncional, taking column values from the
 * inherited EnderecoFuncional members. It follows the same pattern as ClienteData. One insert runs
 * on a caller-supplied SqlCommand and stores the generated key in enderecoId; the other opens its
 * own connection from defaultConnection and returns the key. The clienteId value links each
 * address to a client id and is also the value ListarFiltro filters on when reading rows back.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using DataBaseAccessLib;

namespace LORREREN
{
    /// <summary>
    /// POCO Entity for table/view 'ksClienteEnderecoFuncional'
    /// </summary>
    [Serializable]
    public class ClienteEnderecoData : EnderecoFuncional
    {
        /// <summary>
        /// NonSerialized keeps the SQLAutomator out of serialized data, so sa is null after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        public SQLAutomator sa = null;
        private void CreateSA()
        {
            this.sa = new SQLAutomator(this, "ksClienteFuncional", "clienteId");

        }

        /// <summary>
        /// This overload only sets text and parameters on the command it is given. A caller can
        /// therefore use one open SqlCommand for ClienteData.Incluir and then for this insert, so
        /// both run on the same connection and any transaction attached to it. clienteId is bound
        /// as it stands, so it must already hold the intended client id.
        /// </summary>
        public void Incluir(SqlCommand _comm)
        {
            try
            {

                // Eight columns are inserted, and the trailing SELECT returns the identity this
                // INSERT created in the current scope, which becomes the address key.
                _comm.CommandText = @"                               
                      INSERT INTO ksClienteEnderecoFuncional
                       (clienteId
                       ,Bairro
                       ,CEP
                       ,Cidade
                       ,Complemento
                       ,Logradouro
                       ,Numero
                       ,UF)
                 VALUES
                       (@clienteId
                       ,@Bairro
                       ,@CEP
                       ,@Cidade
                       ,@Complemento
                       ,@Logradouro
                       ,@Numero
                       ,@UF)
                        SELECT CAST(SCOPE_IDENTITY() AS INT)	
                                    ";


                // Clearing drops parameters from earlier use of the command, such as the seven of
                // the client insert, or the eight of a previous address insert whose names would
                // otherwise be declared twice.
                _comm.Parameters.Clear();

                // clienteId is the only parameter typed Int32. The rest, Numero included, are
                // bound as String after Util.GetDataValue, overriding the type AddWithValue
                // inferred.
                _comm.Parameters.AddWithValue("@clienteId", Util.GetDataValue(this.clienteId)).DbType = System.Data.DbType.Int32;
                _comm.Parameters.AddWithValue("@Bairro", Util.GetDataValue(this.Bairro)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@CEP", Util.GetDataValue(this.CEP)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@Cidade", Util.GetDataValue(this.Cidade)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@Complemento", Util.GetDataValue(this.Complemento)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@Logradouro", Util.GetDataValue(this.Logradouro)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@Numero", Util.GetDataValue(this.Numero)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@UF", Util.GetDataValue(this.UF)).DbType = System.Data.DbType.String;

                // The scalar identity becomes text and is parsed into enderecoId; a null or DBNull
                // scalar makes ToString or int.Parse throw before enderecoId is assigned.
                this.enderecoId = int.Parse(_comm.ExecuteScalar().ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens a connection from the defaultConnection configuration entry, runs the same batch
        /// and returns the new address id; enderecoId keeps its previous value.
        /// </summary>
        public int Incluir()
        {
            SqlConnection sqlConn = null;
            SqlCommand sqlComm = null;
            int retorno = 0;

            try
            {
                string strSql = @"
                                                             
                                      INSERT INTO ksClienteEnderecoFuncional
                                       (clienteId
                                       ,Bairro
                                       ,CEP
                                       ,Cidade
                                       ,Complemento
                                       ,Logradouro
                                       ,Numero
                                       ,UF)
                                 VALUES
                                       (@clienteId
                                       ,@Bairro
                                       ,@CEP
                                       ,@Cidade
                                       ,@Complemento
                                       ,@Logradouro
                                       ,@Numero
                                       ,@UF)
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

                    sqlComm.Parameters.AddWithValue("@clienteId", Util.GetDataValue(this.clienteId)).DbType = System.Data.DbType.Int32;
                    sqlComm.Parameters.AddWithValue("@Bairro", Util.GetDataValue(this.Bairro)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@CEP", Util.GetDataValue(this.CEP)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@Cidade", Util.GetDataValue(this.Cidade)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@Complemento", Util.GetDataValue(this.Complemento)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@Logradouro", Util.GetDataValue(this.Logradouro)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@Numero", Util.GetDataValue(this.Numero)).DbType = System.Data.DbType.String;
                    sqlComm.Parameters.AddWithValue("@UF", Util.GetDataValue(this.UF)).DbType = System.Data.DbType.String;

                    // Opened only once every parameter is bound, so the connection is held just
                    // for the single ExecuteScalar call.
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
        /// Reads address rows through DataBaseAccess. With clienteId above 0 it returns only that
        /// client's addresses, which can be several rows; with 0 or less it returns every address
        /// in the table.
        /// </summary>
        public DataTable ListarFiltro()
        {
            DataBaseAccess objDataBase = new DataBaseAccess();
            try
            {
                // A false return from open becomes an exception carrying LastMessage.
                if (!objDataBase.open())
                    throw new Exception(objDataBase.LastMessage);

                // The filter is appended after WHERE 1=1, so clienteId 12 gives WHERE 1=1 AND
                // CLI.ClienteId=12. Here the CLI alias names the address table.
                string strSql = string.Format(@"
                                            SELECT   *
	                                            FROM ksClienteEnderecoFuncional CLI
	                                             WHERE 1=1 {0}",(this.clienteId > 0) ? "AND CLI.ClienteId=" + this.clienteId.ToString() : string.Empty);

                DataTable dtreturn = objDataBase.getDataTable(strSql, this);
                return dtreturn;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                // Released in finally whether the query returned or threw.
                objDataBase.close();
            }
        }
    }

}
