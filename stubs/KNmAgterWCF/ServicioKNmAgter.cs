// Stand-in del servidor de aplicaciones Kactus: las operaciones de IKNmAgterWCF sobre una base SQLite
// en memoria que comparten todas las sesiones mientras el servidor corre.
using KNmAgterBD.ServiceReference;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace KNmAgterWCF
{
    /// <summary>
    /// Servicio de una sesión (una conexión).
    /// </summary>
    public class ServicioKNmAgter : IKNmAgterWCF
    {
        static readonly SqliteConnection BaseDatos = AbrirBaseDatos();

        // Datos de la sesión
        public bool Ingreso;
        object usuario;
        object empresa;

        static SqliteConnection AbrirBaseDatos()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        /// <summary>
        /// Ejecuta la sentencia con @p0, @p1, … y @empresa; retorna las filas leídas.
        /// </summary>
        object[] Consultar(string sql, params object[] valores)
        {
            using (SqliteCommand comando = new SqliteCommand(sql, BaseDatos))
            {
                for (int i = 0; i < valores.Length; i++)
                {
                    comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
                }
                comando.Parameters.AddWithValue("@empresa", this.empresa ?? DBNull.Value);
                List<object> filas = new List<object>();
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    do
                    {
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(Array.ConvertAll(fila, valor => (valor is DBNull) ? null : valor));
                        }
                    } while (lector.NextResult());
                }
                return filas.ToArray();
            }
        }

        /// <summary>
        /// Filas de la tabla cuya primera columna es igual al valor.
        /// </summary>
        object[] Filas(string tabla, object valor)
        {
            return Array.FindAll(Consultar("SELECT * FROM " + tabla), fila => Convert.ToString(((object[])fila)[0], CultureInfo.InvariantCulture) == Convert.ToString(valor, CultureInfo.InvariantCulture));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Consultar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", fila.Select((valor, i) => "@p" + i)) + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return (errores.Count == 0) ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Consultar((CommandText == "") ? "SELECT * FROM " + ProviderName : CommandText, Params);
            filas = filas.Take((Count == -1) ? filas.Length : Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Equals(Data[0], "") ? Consultar("SELECT * FROM " + ProviderName) : Filas(ProviderName, Data[0]);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(fila => ((object[])fila)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Array.ConvertAll(Consultar("SELECT name FROM pragma_table_info(@p0)", ProviderName), fila => ((object[])fila)[0]);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Filas(ProviderName, ((object[])Row)[0]).FirstOrDefault();
        }

        /// <summary>
        /// Carga masiva: ejecuta CommandText por cada fila de Params en una transacción.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] filas = (object[])Params;
            Consultar("BEGIN");
            try
            {
                foreach (object[] fila in filas)
                {
                    Consultar(CommandText, fila);
                }
                Consultar("COMMIT");
            }
            catch
            {
                Consultar("ROLLBACK");
                throw;
            }
            Params = filas.Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = new object[0];
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            this.Ingreso = true;
            this.usuario = pDataIN[0];
            pDataOUT = new object[] { pDataIN[0], DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = (object[])AS_DataRequest((string)pDataIN[0], pDataIN.Skip(1).ToArray());
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("CREATE TABLE IF NOT EXISTS SALIDAS (PROGRAMA, USUARIO, FECHA); INSERT INTO SALIDAS VALUES (@p0, @p1, @p2)", pStCodProg, this.usuario, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, codigo => (object)(codigo + ".exe " + pStParams));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray()).Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
