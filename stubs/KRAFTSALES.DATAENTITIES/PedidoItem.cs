// Substituto da biblioteca externa KRAFTSALES.DATAENTITIES (Entidades.PedidoItem): base de ItemPedido, sem membros.
using System;

namespace KRAFTSALES.DATAENTITIES.Entidades
{
    [Serializable]
    public class PedidoItem
    {
    }
}
