// Stand-in for Microsoft SQL Server, which these machines cannot run. It listens on 127.0.0.1 and
// speaks only the part of the TDS protocol that System.Data.SqlClient sends: PRELOGIN (no
// encryption), LOGIN7 (any login is accepted), SQL batches, RPC calls of sp_executesql and
// attention. Every statement runs on a SQLite database through Microsoft.Data.Sqlite; a failing
// one comes back as an error, so the client raises SqlException. Result columns are typed from
// their declared SQL type, or from SQLite's type of the value for expressions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class TdsServer
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Base = new DateTime(1900, 1, 1);
        readonly string cadena;

        /// <summary>
        /// Opens the SQLite database file; when the file is new, runs the SQL files (the schema) on it.
        /// </summary>
        public TdsServer(string baseDatos, params string[] ficherosSql)
        {
            bool nueva = !File.Exists(baseDatos);
            cadena = new SqliteConnectionStringBuilder { DataSource = baseDatos }.ToString();
            using var conn = new SqliteConnection(cadena);
            conn.Open();
            foreach (string fichero in nueva ? ficherosSql : new string[0])
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = File.ReadAllText(fichero);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port (0: a free one) and returns the port.
        /// </summary>
        public int Start(int puerto)
        {
            var listener = new TcpListener(IPAddress.Loopback, puerto);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient cliente = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Atender(cliente));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        void Atender(TcpClient cliente)
        {
            using (cliente)
            using (var red = cliente.GetStream())
            using (var db = new SqliteConnection(cadena))
            {
                db.Open();
                try
                {
                    while (true)
                    {
                        byte[] datos = Leer(red, out byte tipo);
                        var w = new BinaryWriter(new MemoryStream());
                        try
                        {
                            Responder(w, db, tipo, datos);
                        }
                        catch (Exception ex)
                        {
                            Error(w, ex.Message);
                            Done(w, (byte)(tipo == 3 ? 0xFE : 0xFD), 2, 0, 0);
                        }
                        Enviar(red, ((MemoryStream)w.BaseStream).ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        static void Responder(BinaryWriter w, SqliteConnection db, byte tipo, byte[] d)
        {
            switch (tipo)
            {
                case 0x12: // PRELOGIN: VERSION and ENCRYPTION = not supported
                    w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                    break;
                // The login's user name, password and database are ignored. Every connection uses
                // the SQLite file given to the constructor, whatever Initial Catalog asks for,
                // whereas SQL Server opens the requested database.
                case 0x10: // LOGIN7: collation, LOGINACK, DONE
                    w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                    w.Write(Collation);
                    w.Write(new byte[] { 0, 0xAD, 28, 0, 1, 0x74, 0, 0, 4 });
                    BVarChar(w, "SqlServer");
                    w.Write(new byte[] { 16, 0, 0, 0 });
                    Done(w, 0xFD, 0, 0, 0);
                    break;
                case 0x01: // SQL batch: ALL_HEADERS, then the text
                    int inicio = BitConverter.ToInt32(d, 0);
                    Ejecutar(w, db, Encoding.Unicode.GetString(d, inicio, d.Length - inicio), new List<(string, object)>(), false);
                    break;
                case 0x03: // RPC sp_executesql: ALL_HEADERS, proc id or name, flags, @stmt, @params, values
                    int p = BitConverter.ToInt32(d, 0);
                    int largo = BitConverter.ToUInt16(d, p);
                    // The procedure id or name is skipped without being read, so any RPC runs as
                    // sp_executesql. Its @params declaration, the second value, is dropped, and
                    // parameters bind by name only. SQL Server would run the named procedure.
                    p += 2 + (largo == 0xFFFF ? 2 : 2 * largo) + 2;
                    var valores = new List<(string, object)>();
                    while (p < d.Length)
                    {
                        string nombre = Encoding.Unicode.GetString(d, p + 1, 2 * d[p]);
                        p += 2 + 2 * d[p];
                        valores.Add((nombre, Valor(d, ref p)));
                    }
                    Ejecutar(w, db, (string)valores[0].Item2, valores.Skip(2), true);
                    break;
                // The attention packet is answered with a DONE carrying the attention flag, and
                // nothing is cancelled. Each request has already been answered in full before the
                // next packet is read, whereas SQL Server stops the running request.
                case 0x06: // attention
                    Done(w, 0xFD, 0x20, 0, 0);
                    break;
                default:
                    throw new NotSupportedException("Paquete TDS no soportado: " + tipo);
            }
        }

        static byte[] Leer(Stream red, out byte tipo)
        {
            var datos = new MemoryStream();
            var cabecera = new byte[8];
            do
            {
                red.ReadExactly(cabecera);
                var parte = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
                red.ReadExactly(parte);
                datos.Write(parte);
            } while ((cabecera[1] & 1) == 0);
            tipo = cabecera[0];
            return datos.ToArray();
        }

        static void Enviar(Stream red, byte[] datos)
        {
            int pos = 0, id = 1;
            do
            {
                int n = Math.Min(4088, datos.Length - pos);
                red.Write(new byte[] { 4, (byte)(pos + n == datos.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 });
                red.Write(datos, pos, n);
                pos += n;
            } while (pos < datos.Length);
        }

        /// <summary>
        /// Reads one RPC parameter value: TYPE_INFO, then the value.
        /// </summary>
        static object Valor(byte[] d, ref int p)
        {
            byte tipo = d[p++];
            if (tipo == 0xE7 || tipo == 0xEF || tipo == 0xA7 || tipo == 0xA5 || tipo == 0xAD) // nvarchar, nchar, varchar, varbinary, binary
            {
                int max = BitConverter.ToUInt16(d, p);
                p += tipo == 0xA5 || tipo == 0xAD ? 2 : 7;
                var b = new MemoryStream();
                if (max == 0xFFFF) // PLP: total length, chunks, terminator
                {
                    if (BitConverter.ToUInt64(d, p) == ulong.MaxValue) { p += 8; return DBNull.Value; }
                    for (p += 8; BitConverter.ToInt32(d, p) != 0; p += 4 + BitConverter.ToInt32(d, p))
                        b.Write(d, p + 4, BitConverter.ToInt32(d, p));
                    p += 4;
                }
                else
                {
                    int n = BitConverter.ToUInt16(d, p);
                    p += 2;
                    if (n == 0xFFFF) return DBNull.Value;
                    b.Write(d, p, n);
                    p += n;
                }
                return tipo == 0xA5 || tipo == 0xAD ? b.ToArray() : tipo == 0xA7 ? Encoding.Latin1.GetString(b.ToArray()) : Encoding.Unicode.GetString(b.ToArray());
            }
            p++; // maximum length
            byte escala = 0;
            if (tipo == 0x6A || tipo == 0x6C) { escala = d[p + 1]; p += 2; } // precision, scale
            int largo = d[p++];
            byte[] v = d[p..(p + largo)];
            p += largo;
            if (largo == 0) return DBNull.Value;
            switch (tipo)
            {
                case 0x26: return largo == 8 ? BitConverter.ToInt64(v) : largo == 4 ? BitConverter.ToInt32(v) : largo == 2 ? BitConverter.ToInt16(v) : v[0];
                case 0x68: return v[0] != 0;
                case 0x6D: return largo == 8 ? BitConverter.ToDouble(v) : BitConverter.ToSingle(v);
                case 0x6F:
                    return largo == 8 ? Base.AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3))
                                      : Base.AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2));
                case 0x6A:
                case 0x6C:
                    var m = new byte[17];
                    v.CopyTo(m, 0);
                    return new decimal(BitConverter.ToInt32(m, 1), BitConverter.ToInt32(m, 5), BitConverter.ToInt32(m, 9), v[0] == 0, escala);
                default: throw new NotSupportedException("Tipo de parámetro TDS no soportado: " + tipo);
            }
        }

        static void Ejecutar(BinaryWriter w, SqliteConnection db, string sql, IEnumerable<(string, object)> parametros, bool rpc)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (nombre, valor) in parametros) cmd.Parameters.AddWithValue(nombre, valor);
            using var dr = cmd.ExecuteReader();
            do
            {
                if (dr.FieldCount > 0) Resultado(w, dr, (byte)(rpc ? 0xFF : 0xFD));
            } while (dr.NextResult());
            Done(w, (byte)(rpc ? 0xFE : 0xFD), (ushort)(dr.RecordsAffected >= 0 ? 0x10 : 0), 0xC3, Math.Max(0, dr.RecordsAffected));
        }

        /// <summary>
        /// Writes one result set: COLMETADATA, a ROW token for each row, DONE with the row count.
        /// </summary>
        static void Resultado(BinaryWriter w, SqliteDataReader dr, byte done)
        {
            int n = dr.FieldCount;
            var clases = new char[n];
            for (int i = 0; i < n; i++)
            {
                string t;
                try { t = dr.GetDataTypeName(i).ToLowerInvariant(); }
                catch (InvalidOperationException) { t = ""; }
                clases[i] = t.Contains("bigint") || t.Contains("integer") ? 'L' : t.Contains("int") ? 'I'
                    : t.Contains("dec") || t.Contains("num") || t.Contains("money") ? 'M' : t.Contains("real") || t.Contains("floa") || t.Contains("doub") ? 'F'
                    : t.Contains("date") || t.Contains("time") ? 'D' : t.Contains("blob") || t.Contains("image") || t.Contains("binary") ? 'B' : 'S';
            }
            var filas = new List<object[]>();
            while (dr.Read())
            {
                var fila = new object[n];
                dr.GetValues(fila);
                filas.Add(fila);
            }
            var escalas = Enumerable.Range(0, n).Select(i => (byte)filas.Select(f => f[i])
                .Where(v => clases[i] == 'M' && !(v is DBNull)).Select(v => (decimal.GetBits(Convert.ToDecimal(v, CultureInfo.InvariantCulture))[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max()).ToArray();

            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int i = 0; i < n; i++)
            {
                w.Write(0);
                w.Write((ushort)1); // nullable
                switch (clases[i])
                {
                    case 'I': w.Write(new byte[] { 0x26, 4 }); break;
                    case 'L': w.Write(new byte[] { 0x26, 8 }); break;
                    case 'F': w.Write(new byte[] { 0x6D, 8 }); break;
                    case 'D': w.Write(new byte[] { 0x6F, 8 }); break;
                    // Decimal columns are announced with precision 38 and the largest scale found
                    // among the rows' values. SQL Server instead reports the column's declared
                    // precision and scale. For example, values 45.5 and 30.00 give scale 2.
                    case 'M': w.Write(new byte[] { 0x6A, 17, 38, escalas[i] }); break;
                    case 'B': w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
                    default: w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break;
                }
                BVarChar(w, dr.GetName(i));
            }
            foreach (object[] fila in filas)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < n; i++)
                {
                    object v = fila[i];
                    if (v is DBNull)
                    {
                        if (clases[i] == 'B' || clases[i] == 'S') w.Write(ulong.MaxValue);
                        else w.Write((byte)0);
                        continue;
                    }
                    switch (clases[i])
                    {
                        case 'I': w.Write((byte)4); w.Write(Convert.ToInt32(v)); break;
                        case 'L': w.Write((byte)8); w.Write(Convert.ToInt64(v)); break;
                        case 'F': w.Write((byte)8); w.Write(Convert.ToDouble(v)); break;
                        case 'D':
                            DateTime t = Convert.ToDateTime(v, CultureInfo.InvariantCulture);
                            w.Write((byte)8);
                            w.Write((t.Date - Base).Days);
                            w.Write((uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
                            break;
                        case 'M':
                            decimal m = decimal.Truncate(Convert.ToDecimal(v, CultureInfo.InvariantCulture) * (decimal)Math.Pow(10, escalas[i]));
                            int[] bits = decimal.GetBits(m);
                            w.Write((byte)17);
                            w.Write((byte)(m < 0 ? 0 : 1));
                            w.Write(bits[0]);
                            w.Write(bits[1]);
                            w.Write(bits[2]);
                            w.Write(0);
                            break;
                        default:
                            byte[] b = clases[i] == 'B' ? v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString()) : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                            w.Write((ulong)b.Length);
                            if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                            w.Write(0);
                            break;
                    }
                }
            }
            Done(w, done, 0x11, 0xC1, filas.Count); // more, count; SELECT
        }

        static void Error(BinaryWriter w, string mensaje)
        {
            byte[] texto = Encoding.Unicode.GetBytes(mensaje.Length > 2000 ? mensaje.Substring(0, 2000) : mensaje);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + texto.Length + 1 + 18 + 1 + 4));
            // Every error carries number 50000, state 1 and class 16, whatever failed, so
            // SqlException.Number is always 50000 here. SQL Server gives each error its own
            // number.
            w.Write(50000);
            w.Write((byte)1); // state
            w.Write((byte)16); // class: an error
            w.Write((ushort)(texto.Length / 2));
            w.Write(texto);
            BVarChar(w, "SqlServer");
            BVarChar(w, "");
            w.Write(1); // line
        }

        static void Done(BinaryWriter w, byte token, ushort estado, ushort comando, long filas)
        {
            w.Write(token);
            w.Write(estado);
            w.Write(comando);
            w.Write(filas);
        }

        static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
