// Stand-in do SQL Server (não é o SQL Server): a parte do TDS 7.4 que o System.Data.SqlClient usa.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Uma conexão de cliente: PRELOGIN sem criptografia, LOGIN7 (qualquer login), lotes SQL, RPC
    /// sp_executesql e begin/commit/rollback; cada conexão tem a sua conexão SQLite.
    /// </summary>
    public class SessaoTds
    {
        const int TamanhoPacote = 4096;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        static readonly Dictionary<string, ushort> Comandos = new Dictionary<string, ushort> { { "SELECT", 0xC1 }, { "INSERT", 0xC3 }, { "DELETE", 0xC4 }, { "UPDATE", 0xC5 } };

        enum Tipo { Int4, Int8, Bit, Decimal, Float, DataHora, Texto }

        private readonly NetworkStream rede;
        private readonly Sqlite banco;
        private byte pacoteId;
        private long transacao;

        public SessaoTds(TcpClient cliente, string arquivoBanco)
        {
            rede = cliente.GetStream();
            banco = new Sqlite(arquivoBanco);
        }

        public void Atender()
        {
            using (banco)
            {
                byte tipo, status;
                byte[] msg;
                while ((msg = LerMensagem(out tipo, out status)) != null)
                {
                    // Uma conexão devolvida ao pool volta com o aviso de reset: a transação aberta é desfeita.
                    if ((status & 0x08) != 0 && transacao != 0)
                        Transacao(new BinaryWriter(new MemoryStream()), 8);
                    var saida = new BinaryWriter(new MemoryStream());
                    switch (tipo)
                    {
                        case 0x12: PreLogin(saida); break;
                        case 0x10: Login(saida); break;
                        case 0x01: Lote(saida, msg); break;
                        case 0x03: Rpc(saida, msg); break;
                        case 0x0E: Transacao(saida, BitConverter.ToUInt16(msg, BitConverter.ToInt32(msg, 0))); break;
                        case 0x06: Done(saida, 0xFD, 0x20, 0, 0); break;
                        default: Erro(saida, "Pacote TDS não suportado: " + tipo); Done(saida, 0xFD, 0x02, 0, 0); break;
                    }
                    Enviar(((MemoryStream)saida.BaseStream).ToArray());
                }
            }
        }

        #region Pacotes

        private byte[] LerMensagem(out byte tipo, out byte status)
        {
            var mensagem = new MemoryStream();
            var cabecalho = new byte[8];
            tipo = status = 0;
            do
            {
                if (!Ler(cabecalho))
                    return null;
                tipo = cabecalho[0];
                status = cabecalho[1];
                var corpo = new byte[(cabecalho[2] << 8 | cabecalho[3]) - 8];
                if (!Ler(corpo))
                    return null;
                mensagem.Write(corpo, 0, corpo.Length);
            } while ((cabecalho[1] & 0x01) == 0);
            return mensagem.ToArray();
        }

        private bool Ler(byte[] buffer)
        {
            for (int lidos = 0, n; lidos < buffer.Length; lidos += n)
                if ((n = rede.Read(buffer, lidos, buffer.Length - lidos)) == 0)
                    return false;
            return true;
        }

        private void Enviar(byte[] dados)
        {
            int pos = 0;
            do
            {
                int n = Math.Min(TamanhoPacote - 8, dados.Length - pos);
                bool ultimo = pos + n == dados.Length;
                var pacote = new byte[n + 8];
                pacote[0] = 0x04;
                pacote[1] = (byte)(ultimo ? 0x01 : 0x00);
                pacote[2] = (byte)((n + 8) >> 8);
                pacote[3] = (byte)(n + 8);
                pacote[6] = ++pacoteId;
                Buffer.BlockCopy(dados, pos, pacote, 8, n);
                rede.Write(pacote, 0, pacote.Length);
                pos += n;
            } while (pos < dados.Length);
        }

        #endregion

        #region Mensagens

        /// <summary>
        /// The reply is the same whatever options the client sent, so a client that requires
        /// encryption cannot get it, whereas SQL Server can agree to encrypt.
        /// </summary>
        private void PreLogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (não suportada), INSTOPT, THREADID, MARS e o terminador.
            byte[][] opcoes = { new byte[] { 13, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = opcoes.Length * 5 + 1;
            for (int i = 0; i < opcoes.Length; i++)
            {
                w.Write((byte)i);
                w.Write((byte)(offset >> 8)); w.Write((byte)offset);
                w.Write((byte)0); w.Write((byte)opcoes[i].Length);
                offset += opcoes[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (var opcao in opcoes)
                w.Write(opcao);
        }

        /// <summary>
        /// The LOGIN7 contents are never read, so any user and password succeed and the client is
        /// told its database is master whatever it asked for. SQL Server checks the credentials and
        /// opens the requested database.
        /// </summary>
        private void Login(BinaryWriter w)
        {
            EnvChange(w, 1, BVarChar("LORREREN"), BVarChar("master"));
            EnvChange(w, 7, new[] { (byte)Collation.Length }.Concat(Collation).ToArray(), new byte[] { 0 });
            var ack = new BinaryWriter(new MemoryStream());
            ack.Write((byte)1);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.Write(BVarChar("SqlServerStandIn"));
            ack.Write(new byte[] { 13, 0, 0x07, 0xD0 });
            Token(w, 0xAD, ack);
            // The packet size is always TamanhoPacote, whatever size the client requested.
            EnvChange(w, 4, BVarChar(TamanhoPacote.ToString()), BVarChar(TamanhoPacote.ToString()));
            Done(w, 0xFD, 0, 0, 0);
        }

        private void Lote(BinaryWriter w, byte[] msg)
        {
            int inicio = BitConverter.ToInt32(msg, 0);
            Executar(w, Encoding.Unicode.GetString(msg, inicio, msg.Length - inicio), null, false);
        }

        private void Rpc(BinaryWriter w, byte[] msg)
        {
            var r = new BinaryReader(new MemoryStream(msg));
            r.ReadBytes(r.ReadInt32() - 4);
            ushort nome = r.ReadUInt16();
            string procedimento = nome == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nome * 2));
            r.ReadUInt16();
            var valores = new List<object>();
            var parametros = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string parametro = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                object valor = LerValor(r);
                valores.Add(valor);
                // The first two parameters, the statement and its parameter declaration, are not
                // bound. The declared types are ignored, and each value keeps the type it was sent
                // with.
                if (valores.Count > 2)
                    parametros[parametro] = valor;
            }
            // Only sp_executesql runs. Any other procedure gets an error, whereas SQL Server would
            // execute it.
            if (!procedimento.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || valores.Count == 0)
            {
                Erro(w, "Procedimento não suportado: " + procedimento);
                Done(w, 0xFE, 0x02, 0, 0);
                return;
            }
            Executar(w, (string)valores[0], parametros, true);
        }

        private void Transacao(BinaryWriter w, ushort pedido)
        {
            string erro;
            if (pedido == 5)
            {
                // BEGIN IMMEDIATE takes the SQLite write lock at once, so only one connection to
                // the file can hold an open transaction at a time. SQL Server lets concurrent
                // transactions lock only what they touch.
                banco.Executar("BEGIN IMMEDIATE", null, out erro);
                transacao = DateTime.Now.Ticks;
                EnvChange(w, 8, new byte[] { 8 }.Concat(BitConverter.GetBytes(transacao)).ToArray(), new byte[] { 0 });
            }
            else
            {
                // Every transaction request other than begin (5) and commit (7) is run as a
                // rollback.
                banco.Executar(pedido == 7 ? "COMMIT" : "ROLLBACK", null, out erro);
                EnvChange(w, (byte)(pedido == 7 ? 9 : 10), new byte[] { 0 }, new byte[] { 8 }.Concat(BitConverter.GetBytes(transacao)).ToArray());
                transacao = 0;
            }
            if (erro != null)
                Erro(w, erro);
            Done(w, 0xFD, (ushort)(erro != null ? 0x02 : 0), 0, 0);
        }

        #endregion

        #region Execução

        private void Executar(BinaryWriter w, string sql, IDictionary<string, object> parametros, bool rpc)
        {
            string erro;
            List<Resultado> resultados;
            try
            {
                resultados = banco.Executar(TsqlParaSqlite.Reescrever(sql), parametros, out erro);
            }
            catch (Exception ex)
            {
                resultados = new List<Resultado>();
                erro = ex.Message;
            }
            try
            {
                foreach (var resultado in resultados)
                    EscreverResultado(w, resultado, rpc);
            }
            catch (Exception ex)
            {
                erro = ex.Message;
            }
            if (erro != null)
                Erro(w, erro);
            if (rpc)
            {
                w.Write((byte)0x79);
                w.Write(0);
            }
            Done(w, (byte)(rpc ? 0xFE : 0xFD), (ushort)(erro != null ? 0x02 : 0), 0, 0);
        }

        private void EscreverResultado(BinaryWriter w, Resultado resultado, bool rpc)
        {
            ushort comando;
            bool conta = Comandos.TryGetValue(resultado.Comando, out comando);
            var corpo = new BinaryWriter(new MemoryStream());
            if (resultado.Colunas != null)
            {
                var tipos = new Tipo[resultado.Colunas.Length];
                var escalas = new byte[tipos.Length];
                corpo.Write((byte)0x81);
                corpo.Write((ushort)tipos.Length);
                for (int i = 0; i < tipos.Length; i++)
                {
                    tipos[i] = TipoDaColuna(resultado.TiposDeclarados[i], resultado.Linhas.Select(l => l[i]), out escalas[i]);
                    corpo.Write(0);
                    corpo.Write((ushort)0x0001);
                    EscreverTipo(corpo, tipos[i], escalas[i]);
                    corpo.Write(BVarChar(resultado.Colunas[i]));
                }
                foreach (var linha in resultado.Linhas)
                {
                    corpo.Write((byte)0xD1);
                    for (int i = 0; i < tipos.Length; i++)
                        EscreverValor(corpo, tipos[i], escalas[i], linha[i]);
                }
                conta = true;
            }
            w.Write(((MemoryStream)corpo.BaseStream).ToArray());
            Done(w, (byte)(rpc ? 0xFF : 0xFD), (ushort)(0x01 | (conta ? 0x10 : 0)), comando, resultado.Alteradas);
        }

        /// <summary>O tipo declarado na tabela, quando há; senão o dos valores.</summary>
        private static Tipo TipoDaColuna(string declarado, IEnumerable<object> valores, out byte escala)
        {
            escala = 0;
            if (declarado != null)
            {
                if (declarado.Contains("bigint")) return Tipo.Int8;
                if (declarado.Contains("int")) return Tipo.Int4;
                if (declarado.StartsWith("bit")) return Tipo.Bit;
                if (declarado.Contains("decimal") || declarado.Contains("numeric"))
                {
                    var m = Regex.Match(declarado, @",\s*(\d+)");
                    escala = m.Success ? byte.Parse(m.Groups[1].Value) : (byte)0;
                    return Tipo.Decimal;
                }
                if (declarado.Contains("float") || declarado.Contains("real") || declarado.Contains("double")) return Tipo.Float;
                if (declarado.Contains("date") || declarado.Contains("time")) return Tipo.DataHora;
                return Tipo.Texto;
            }
            var presentes = valores.Where(v => v != null).ToList();
            if (presentes.Count == 0 || presentes.Any(v => v is string))
                return presentes.Count > 0 && presentes.All(v => v is string && DataHora((string)v) != null) ? Tipo.DataHora : Tipo.Texto;
            if (presentes.Any(v => v is double)) return Tipo.Float;
            return presentes.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? Tipo.Int4 : Tipo.Int8;
        }

        private static DateTime? DataHora(string texto)
        {
            DateTime data;
            if (DateTime.TryParseExact(texto, new[] { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out data))
                return data;
            return null;
        }

        private static void EscreverTipo(BinaryWriter w, Tipo tipo, byte escala)
        {
            switch (tipo)
            {
                case Tipo.Int4: w.Write((byte)0x26); w.Write((byte)4); break;
                case Tipo.Int8: w.Write((byte)0x26); w.Write((byte)8); break;
                case Tipo.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case Tipo.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write(escala); break;
                case Tipo.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                case Tipo.DataHora: w.Write((byte)0x6F); w.Write((byte)8); break;
                default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
            }
        }

        private static void EscreverValor(BinaryWriter w, Tipo tipo, byte escala, object valor)
        {
            var invariante = CultureInfo.InvariantCulture;
            if (valor == null)
            {
                if (tipo == Tipo.Texto) w.Write((ushort)0xFFFF);
                else w.Write((byte)0);
                return;
            }
            switch (tipo)
            {
                case Tipo.Int4: w.Write((byte)4); w.Write(Convert.ToInt32(valor, invariante)); break;
                case Tipo.Int8: w.Write((byte)8); w.Write(Convert.ToInt64(valor, invariante)); break;
                case Tipo.Bit:
                    w.Write((byte)1);
                    w.Write((byte)(valor is string ? (((string)valor) == "1" || ((string)valor).ToLowerInvariant() == "true" ? 1 : 0) : (Convert.ToDouble(valor) != 0 ? 1 : 0)));
                    break;
                case Tipo.Decimal:
                    decimal numero = Convert.ToDecimal(valor, invariante);
                    decimal inteiro = decimal.Truncate(Math.Abs(decimal.Round(numero, escala)) * (decimal)Math.Pow(10, escala));
                    int[] bits = decimal.GetBits(inteiro);
                    w.Write((byte)17);
                    w.Write((byte)(numero < 0 ? 0 : 1));
                    w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                    break;
                case Tipo.Float: w.Write((byte)8); w.Write(Convert.ToDouble(valor, invariante)); break;
                case Tipo.DataHora:
                    DateTime data = valor is string ? (DataHora((string)valor) ?? DateTime.Parse((string)valor, invariante)) : Convert.ToDateTime(valor, invariante);
                    w.Write((byte)8);
                    w.Write((int)Math.Floor((data - Base1900).TotalDays));
                    w.Write((uint)Math.Round(data.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                default:
                    string texto = valor is double ? ((double)valor).ToString("R", invariante) : Convert.ToString(valor, invariante);
                    // Text values longer than 4000 characters are cut to 4000, whereas SQL Server
                    // returns them whole.
                    if (texto.Length > 4000) texto = texto.Substring(0, 4000);
                    w.Write((ushort)(texto.Length * 2));
                    w.Write(Encoding.Unicode.GetBytes(texto));
                    break;
            }
        }

        /// <summary>Um valor de parâmetro RPC: TYPE_INFO e o valor (nvarchar, varchar, int, bit, decimal, datetime, float, nulos).</summary>
        private static object LerValor(BinaryReader r)
        {
            byte tipo = r.ReadByte();
            switch (tipo)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0x63: case 0x23:
                    {
                        bool longo = tipo == 0x63 || tipo == 0x23;
                        int maximo = longo ? r.ReadInt32() : r.ReadUInt16();
                        r.ReadBytes(5);
                        Encoding codificacao = tipo == 0xE7 || tipo == 0xEF || tipo == 0x63 ? Encoding.Unicode : Encoding.GetEncoding(28591);
                        byte[] dados;
                        if (maximo == 0xFFFF && !longo)
                        {
                            ulong total = r.ReadUInt64();
                            if (total == ulong.MaxValue) return null;
                            var plp = new MemoryStream();
                            for (uint parte; (parte = r.ReadUInt32()) != 0; )
                                plp.Write(r.ReadBytes((int)parte), 0, (int)parte);
                            dados = plp.ToArray();
                        }
                        else
                        {
                            int tamanho = longo ? r.ReadInt32() : r.ReadUInt16();
                            if (tamanho == -1 || (!longo && tamanho == 0xFFFF)) return null;
                            dados = r.ReadBytes(tamanho);
                        }
                        return codificacao.GetString(dados);
                    }
                case 0x6A: case 0x6C:
                    {
                        r.ReadByte();
                        r.ReadByte();
                        byte escala = r.ReadByte();
                        byte tamanho = r.ReadByte();
                        if (tamanho == 0) return null;
                        bool positivo = r.ReadByte() == 1;
                        var magnitude = new byte[16];
                        r.Read(magnitude, 0, tamanho - 1);
                        return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positivo, escala);
                    }
                case 0x26: case 0x68: case 0x6D: case 0x6F:
                    {
                        r.ReadByte();
                        byte tamanho = r.ReadByte();
                        if (tamanho == 0) return null;
                        if (tipo == 0x68) return r.ReadByte() != 0;
                        if (tipo == 0x6D) return tamanho == 4 ? r.ReadSingle() : r.ReadDouble();
                        if (tipo == 0x6F)
                            return tamanho == 4
                                ? Base1900.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16())
                                : Base1900.AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() / 0.3));
                        switch (tamanho)
                        {
                            case 1: return (long)r.ReadByte();
                            case 2: return (long)r.ReadInt16();
                            case 4: return (long)r.ReadInt32();
                            default: return r.ReadInt64();
                        }
                    }
                default:
                    throw new Exception("Tipo TDS não suportado: 0x" + tipo.ToString("X2"));
            }
        }

        #endregion

        #region Tokens

        private static byte[] BVarChar(string texto)
        {
            return new[] { (byte)texto.Length }.Concat(Encoding.Unicode.GetBytes(texto)).ToArray();
        }

        private static void Token(BinaryWriter w, byte token, BinaryWriter corpo)
        {
            byte[] dados = ((MemoryStream)corpo.BaseStream).ToArray();
            w.Write(token);
            w.Write((ushort)dados.Length);
            w.Write(dados);
        }

        private static void EnvChange(BinaryWriter w, byte tipo, byte[] novo, byte[] antigo)
        {
            var corpo = new BinaryWriter(new MemoryStream());
            corpo.Write(tipo);
            corpo.Write(novo);
            corpo.Write(antigo);
            Token(w, 0xE3, corpo);
        }

        private static void Done(BinaryWriter w, byte token, ushort status, ushort comando, long linhas)
        {
            w.Write(token);
            w.Write(status);
            w.Write(comando);
            w.Write(linhas);
        }

        private static void Erro(BinaryWriter w, string mensagem)
        {
            var corpo = new BinaryWriter(new MemoryStream());
            // Every error carries this same number, so SqlException.Number never tells errors
            // apart, unlike SQL Server, which gives each error its own number.
            corpo.Write(50000);
            corpo.Write((byte)1);
            corpo.Write((byte)16);
            corpo.Write((ushort)mensagem.Length);
            corpo.Write(Encoding.Unicode.GetBytes(mensagem));
            corpo.Write(BVarChar("SqlServerStandIn"));
            corpo.Write((byte)0);
            corpo.Write(1);
            Token(w, 0xAA, corpo);
        }

        #endregion
    }
}
