// Stand-in do SQL Server (não é o SQL Server): acesso ao libsqlite3 do Debian, onde os dados ficam.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SqlServerStandIn
{
    /// <summary>Um resultado de instrução: colunas (nome e tipo declarado) e linhas, ou só as linhas alteradas.</summary>
    public class Resultado
    {
        public string[] Colunas;
        public string[] TiposDeclarados;
        public List<object[]> Linhas = new List<object[]>();
        public int Alteradas;
        public string Comando;
    }

    public class Sqlite : IDisposable
    {
        const string Lib = "sqlite3";
        [DllImport(Lib)] static extern int sqlite3_open16([MarshalAs(UnmanagedType.LPWStr)] string arquivo, out IntPtr db);
        [DllImport(Lib)] static extern int sqlite3_close(IntPtr db);
        [DllImport(Lib)] static extern int sqlite3_busy_timeout(IntPtr db, int ms);
        [DllImport(Lib)] static extern int sqlite3_prepare16_v2(IntPtr db, IntPtr sql, int bytes, out IntPtr stmt, out IntPtr resto);
        [DllImport(Lib)] static extern int sqlite3_step(IntPtr stmt);
        [DllImport(Lib)] static extern int sqlite3_finalize(IntPtr stmt);
        [DllImport(Lib)] static extern int sqlite3_changes(IntPtr db);
        [DllImport(Lib)] static extern IntPtr sqlite3_errmsg16(IntPtr db);
        [DllImport(Lib)] static extern int sqlite3_column_count(IntPtr stmt);
        [DllImport(Lib)] static extern IntPtr sqlite3_column_name16(IntPtr stmt, int i);
        [DllImport(Lib)] static extern IntPtr sqlite3_column_decltype16(IntPtr stmt, int i);
        [DllImport(Lib)] static extern int sqlite3_column_type(IntPtr stmt, int i);
        [DllImport(Lib)] static extern long sqlite3_column_int64(IntPtr stmt, int i);
        [DllImport(Lib)] static extern double sqlite3_column_double(IntPtr stmt, int i);
        [DllImport(Lib)] static extern IntPtr sqlite3_column_text16(IntPtr stmt, int i);
        [DllImport(Lib)] static extern int sqlite3_column_bytes16(IntPtr stmt, int i);
        [DllImport(Lib)] static extern int sqlite3_bind_parameter_count(IntPtr stmt);
        [DllImport(Lib)] static extern IntPtr sqlite3_bind_parameter_name(IntPtr stmt, int i);
        [DllImport(Lib)] static extern int sqlite3_bind_null(IntPtr stmt, int i);
        [DllImport(Lib)] static extern int sqlite3_bind_int64(IntPtr stmt, int i, long valor);
        [DllImport(Lib)] static extern int sqlite3_bind_double(IntPtr stmt, int i, double valor);
        [DllImport(Lib)] static extern int sqlite3_bind_text16(IntPtr stmt, int i, [MarshalAs(UnmanagedType.LPWStr)] string valor, int bytes, IntPtr destrutor);

        const int SQLITE_ROW = 100, SQLITE_DONE = 101;
        const int SQLITE_INTEGER = 1, SQLITE_FLOAT = 2, SQLITE_TEXT = 3, SQLITE_NULL = 5;

        private IntPtr db;

        public Sqlite(string arquivo)
        {
            if (sqlite3_open16(arquivo, out db) != 0)
                throw new Exception("Não foi possível abrir " + arquivo);
            sqlite3_busy_timeout(db, 10000);
        }

        /// <summary>
        /// Executa as instruções do texto uma após a outra; cada uma dá um Resultado. Uma falha
        /// interrompe o lote com a mensagem do SQLite, levando os resultados já obtidos.
        /// </summary>
        public List<Resultado> Executar(string sql, IDictionary<string, object> parametros, out string erro)
        {
            var resultados = new List<Resultado>();
            erro = null;
            IntPtr texto = Marshal.StringToHGlobalUni(sql);
            IntPtr fim = texto + sql.Length * 2;
            try
            {
                IntPtr atual = texto;
                while (atual.ToInt64() < fim.ToInt64())
                {
                    IntPtr stmt, resto;
                    if (sqlite3_prepare16_v2(db, atual, (int)(fim.ToInt64() - atual.ToInt64()), out stmt, out resto) != 0)
                    {
                        erro = Marshal.PtrToStringUni(sqlite3_errmsg16(db));
                        return resultados;
                    }
                    if (stmt == IntPtr.Zero)
                        break;
                    string inicio = Marshal.PtrToStringUni(atual, (int)(resto.ToInt64() - atual.ToInt64()) / 2);
                    atual = resto;
                    try
                    {
                        Vincular(stmt, parametros);
                        var resultado = new Resultado { Comando = inicio.TrimStart().Split(' ', '\r', '\n', '\t')[0].ToUpperInvariant() };
                        int colunas = sqlite3_column_count(stmt);
                        bool consulta = colunas > 0;
                        if (consulta)
                        {
                            resultado.Colunas = new string[colunas];
                            resultado.TiposDeclarados = new string[colunas];
                            for (int i = 0; i < colunas; i++)
                            {
                                resultado.Colunas[i] = Marshal.PtrToStringUni(sqlite3_column_name16(stmt, i));
                                IntPtr tipo = sqlite3_column_decltype16(stmt, i);
                                resultado.TiposDeclarados[i] = tipo == IntPtr.Zero ? null : Marshal.PtrToStringUni(tipo).ToLowerInvariant();
                            }
                        }
                        int passo;
                        while ((passo = sqlite3_step(stmt)) == SQLITE_ROW)
                            if (consulta)
                                resultado.Linhas.Add(LerLinha(stmt, colunas));
                        if (passo != SQLITE_DONE)
                        {
                            erro = Marshal.PtrToStringUni(sqlite3_errmsg16(db));
                            return resultados;
                        }
                        resultado.Alteradas = consulta ? resultado.Linhas.Count : sqlite3_changes(db);
                        resultados.Add(resultado);
                    }
                    finally
                    {
                        sqlite3_finalize(stmt);
                    }
                }
                return resultados;
            }
            finally
            {
                Marshal.FreeHGlobal(texto);
            }
        }

        private static void Vincular(IntPtr stmt, IDictionary<string, object> parametros)
        {
            int total = sqlite3_bind_parameter_count(stmt);
            for (int i = 1; i <= total; i++)
            {
                string nome = Marshal.PtrToStringAnsi(sqlite3_bind_parameter_name(stmt, i));
                object valor;
                if (nome == null || parametros == null || !parametros.TryGetValue(nome, out valor))
                    throw new Exception("Must declare the scalar variable \"" + nome + "\".");
                // Decimals are bound as double here, so a value with more significant digits than
                // a double holds comes back rounded, while SQL Server keeps decimal parameters
                // exact.
                if (valor == null || valor is DBNull)
                    sqlite3_bind_null(stmt, i);
                else if (valor is long || valor is int || valor is short || valor is byte)
                    sqlite3_bind_int64(stmt, i, Convert.ToInt64(valor));
                else if (valor is bool)
                    sqlite3_bind_int64(stmt, i, (bool)valor ? 1 : 0);
                else if (valor is double || valor is float || valor is decimal)
                    sqlite3_bind_double(stmt, i, Convert.ToDouble(valor));
                else if (valor is DateTime)
                    BindTexto(stmt, i, ((DateTime)valor).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                else
                    BindTexto(stmt, i, valor.ToString());
            }
        }

        private static void BindTexto(IntPtr stmt, int i, string texto)
        {
            sqlite3_bind_text16(stmt, i, texto, texto.Length * 2, new IntPtr(-1));
        }

        private static object[] LerLinha(IntPtr stmt, int colunas)
        {
            var linha = new object[colunas];
            for (int i = 0; i < colunas; i++)
            {
                switch (sqlite3_column_type(stmt, i))
                {
                    case SQLITE_INTEGER: linha[i] = sqlite3_column_int64(stmt, i); break;
                    case SQLITE_FLOAT: linha[i] = sqlite3_column_double(stmt, i); break;
                    case SQLITE_NULL: linha[i] = null; break;
                    default:
                        linha[i] = Marshal.PtrToStringUni(sqlite3_column_text16(stmt, i), sqlite3_column_bytes16(stmt, i) / 2);
                        break;
                }
            }
            return linha;
        }

        public void Dispose()
        {
            sqlite3_close(db);
        }
    }
}
