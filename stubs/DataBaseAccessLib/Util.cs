// Substituto da biblioteca externa DataBaseAccessLib (Util): apenas o que o projeto chama.
using System;

namespace DataBaseAccessLib
{
    public static class Util
    {
        /// <summary>
        /// Valor de um parâmetro SQL: DBNull para null e para DateTime.MinValue (data não informada,
        /// que o datetime do SQL Server não guarda); senão o próprio valor.
        /// </summary>
        public static object GetDataValue(object value)
        {
            if (value == null || (value is DateTime && (DateTime)value == DateTime.MinValue))
                return DBNull.Value;
            return value;
        }
    }
}
