// Substituto da biblioteca externa KRAFTSALES.DATAENTITIES (Entidades.Pedido): apenas os membros que o projeto chama.
using System;
using System.Data.SqlClient;

namespace KRAFTSALES.DATAENTITIES.Entidades
{
    [Serializable]
    public class Pedido
    {
        public enum PedidoSituacao
        {
            Cancelado
        }

        public int pedidoId { get; set; }
        public string usuarioIdMotivo { get; set; }
        public string tipoMotivoId { get; set; }
        public string pedidoMotivoDescricao { get; set; }
        public string pedidoSituacao { get; set; }

        /// <summary>
        /// Cancela o pedido ksPedido pelo comando (e transação) de quem chama; true quando uma
        /// linha foi alterada.
        /// </summary>
        public bool CancelarPedido(SqlCommand comm)
        {
            comm.CommandText = @"UPDATE ksPedido
                                   SET pedidoSituacao = @pedidoSituacao,
                                       tipoMotivoId = @tipoMotivoId,
                                       usuarioIdMotivo = @usuarioIdMotivo,
                                       pedidoMotivoDescricao = @pedidoMotivoDescricao,
                                       pedidoDataCancelamento = @pedidoDataCancelamento
                                 WHERE pedidoId = @pedidoId";
            comm.Parameters.Clear();
            comm.Parameters.AddWithValue("@pedidoSituacao", (object)pedidoSituacao ?? DBNull.Value);
            comm.Parameters.AddWithValue("@tipoMotivoId", (object)tipoMotivoId ?? DBNull.Value);
            comm.Parameters.AddWithValue("@usuarioIdMotivo", (object)usuarioIdMotivo ?? DBNull.Value);
            comm.Parameters.AddWithValue("@pedidoMotivoDescricao", (object)pedidoMotivoDescricao ?? DBNull.Value);
            comm.Parameters.AddWithValue("@pedidoDataCancelamento", DateTime.Now);
            comm.Parameters.AddWithValue("@pedidoId", pedidoId);
            return comm.ExecuteNonQuery() > 0;
        }
    }
}
