using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;


namespace KNmAgterBD.Tests
{
    /// <summary>
    /// Un test por trabajo de KNmAgter, llamado como lo llama el cliente de escritorio, contra el servidor stand-in.
    /// </summary>
    public class KNmAgterTests : IClassFixture<Servidor>
    {
        /// <summary>
        /// One server process serves every test in the class, so data written by one test is
        /// visible to the others.
        /// </summary>
        Servidor servidor;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this null OwnerData starts
        /// fresh every time; it is passed by ref to every provider call.
        /// </summary>
        object propietario = null;

        public KNmAgterTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Static and taking the server as an argument so the session-expiry test can connect to
        /// its own short-lived server; fails the test unless login returns 0.
        /// </summary>
        static KNmAgter Conectar(Servidor servidor)
        {
            KNmAgter agente = new KNmAgter();
            agente.Set_Appserver("localhost", servidor.Puerto);
            object datos;
            string error;
            Assert.Equal(0, agente.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
            return agente;
        }

        static object[] Sql(KNmAgter agente, params object[] sentencia)
        {
            object datos;
            string error;
            Assert.Equal(0, agente.EjecutarSQL(sentencia, out datos, out error));
            return (object[])datos;
        }

        /// <summary>
        /// Crea la tabla con un trigger que demora cada INSERT y deja que el canal del agente espere la respuesta medio segundo.
        /// </summary>
        static void Demorar(KNmAgter agente, string tabla)
        {
            // NUMEROS is refilled with 6000 rows, so the trigger's cross join sums 6000 × 6000 =
            // 36 million products after each insert into the new table, making a single INSERT
            // slow. The new table has no IF NOT EXISTS, so each name works once per server
            // process.
            Sql(agente, "CREATE TABLE IF NOT EXISTS NUMEROS (X); DELETE FROM NUMEROS; WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 6000) INSERT INTO NUMEROS SELECT x FROM c; "
                + "CREATE TABLE " + tabla + " (ID); CREATE TRIGGER DEMORA_" + tabla + " AFTER INSERT ON " + tabla + " BEGIN SELECT SUM(a.X * b.X) FROM NUMEROS a, NUMEROS b; END");
            ((IContextChannel)typeof(KNmAgter).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(agente)).OperationTimeout = TimeSpan.FromSeconds(0.5);
        }

        [Fact]
        public void ProgramLogin_IngresaYRechazaSinClave()
        {
            KNmAgter agente = new KNmAgter();
            agente.Set_Appserver("localhost", servidor.Puerto);
            object datos;
            string error;
            Assert.Equal(0, agente.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
            Assert.Equal("admin", ((object[])datos)[0]);
            Assert.IsType<DateTime>(((object[])datos)[1]);

            // An empty password gives return code 1 with the server's message and an empty output
            // array rather than an exception.
            Assert.Equal(1, agente.ProgramLogin(new object[] { "admin", "" }, out datos, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
            Assert.Empty((object[])datos);
        }

        [Fact]
        public void AS_GetRecords_EnviaParamsYLimitaCount()
        {
            KNmAgter agente = Conectar(servidor);
            Sql(agente, "CREATE TABLE REGISTROS (ID, NOMBRE); INSERT INTO REGISTROS VALUES (1, 'a'), (2, 'b'), (3, 'c')");
            int registros;

            object parametros = DBNull.Value;
            // A null CommandText and DBNull Params must read the whole table, and Params must come
            // back as an empty string.
            Assert.Equal(3, ((object[])agente.AS_GetRecords("REGISTROS", -1, out registros, 0, null, ref parametros, ref propietario)).Length);
            Assert.Equal(3, registros);
            Assert.Equal("", parametros);

            parametros = 1;
            // A single scalar Params binds to @p0: IDs above 1 are 2 and 3, and Count 1 keeps only
            // the first; SQLite returns integers as Int64, hence 2L.
            object[] filas = (object[])agente.AS_GetRecords("REGISTROS", 1, out registros, 0, "SELECT * FROM REGISTROS WHERE ID > @p0", ref parametros, ref propietario);
            Assert.Equal(1, registros);
            Assert.Equal(new object[] { 2L, "b" }, (object[])filas[0]);

            parametros = new object[] { 1, "c" };
            // An array Params binds element by element: ID 1 or NOMBRE 'c' matches rows 1 and 3.
            filas = (object[])agente.AS_GetRecords("REGISTROS", -1, out registros, 0, "SELECT * FROM REGISTROS WHERE ID = @p0 OR NOMBRE = @p1", ref parametros, ref propietario);
            Assert.Equal(2, registros);
            Assert.Equal(2, filas.Length);
        }

        [Fact]
        public void AS_ApplyUpdates_RetornaDBNullOLosErrores()
        {
            KNmAgter agente = Conectar(servidor);
            Sql(agente, "CREATE TABLE ACTUALIZA (ID PRIMARY KEY, NOMBRE)");
            int errores;

            object delta = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } };
            // The stub returns null when no row failed; the caller must see DBNull.Value instead.
            Assert.Equal(DBNull.Value, agente.AS_ApplyUpdates("ACTUALIZA", delta, 0, out errores, ref propietario));
            Assert.Equal(0, errores);

            delta = new object[] { new object[] { 3, "c" }, new object[] { 1, "repetido" } };
            // Row 3 is inserted and the repeated key 1 breaks the primary key, so one error comes
            // back with SQLite's UNIQUE constraint text; row 3 stays inserted.
            object[] mensajes = (object[])agente.AS_ApplyUpdates("ACTUALIZA", delta, 0, out errores, ref propietario);
            Assert.Equal(1, errores);
            Assert.Contains("UNIQUE", (string)mensajes[0]);

            // Si se agota el plazo después de aplicarse, el delta no se envía otra vez.
            Demorar(agente, "ACTUALIZA_UNA_VEZ");
            // The client gives up after half a second while the server keeps working on the
            // insert; the timeout must surface as a COMException.
            Assert.Throws<COMException>(() => agente.AS_ApplyUpdates("ACTUALIZA_UNA_VEZ", new object[] { new object[] { 1 } }, 0, out errores, ref propietario));
            // The server runs every request under one static lock, so this count waits for the
            // slow insert to finish; a count of 1 shows the delta was not sent a second time.
            Assert.Equal(1L, ((object[])Sql(agente, "SELECT COUNT(*) FROM ACTUALIZA_UNA_VEZ")[0])[0]);
        }

        [Fact]
        public void Proveedor_NombresParametrosFilasYGeneric()
        {
            KNmAgter agente = Conectar(servidor);
            Sql(agente, "CREATE TABLE PROVEEDOR (ID, NOMBRE); INSERT INTO PROVEEDOR VALUES (1, 'uno'), (2, 'dos')");

            Assert.Contains("PROVEEDOR", ((string)agente.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "ID", "NOMBRE" }, (object[])agente.AS_GetParams("PROVEEDOR", ref propietario));
            // The first element of Row is matched against the first column as invariant text, so
            // the int 2 finds the Int64 2 stored by SQLite.
            Assert.Equal(new object[] { 2L, "dos" }, (object[])agente.AS_RowRequest("PROVEEDOR", new object[] { 2 }, 0, ref propietario));
            Assert.Single((object[])agente.AS_DataRequest("PROVEEDOR", new object[] { 1 }));
            // DBNull.Value must return the whole table, which the stub does only when the first
            // element of Data is an empty string.
            Assert.Equal(2, ((object[])agente.AS_DataRequest("PROVEEDOR", DBNull.Value)).Length);

            object datos;
            // Element 0 names the table and the rest becomes the filter, so 2 selects the row (2,
            // 'dos') as datos[0].
            Assert.Equal(0, agente.Generic(new object[] { "PROVEEDOR", 2 }, out datos));
            Assert.Equal(new object[] { 2L, "dos" }, (object[])((object[])datos)[0]);
        }

        [Fact]
        public void AS_Execute_CargaMasiva()
        {
            KNmAgter agente = Conectar(servidor);
            Sql(agente, "CREATE TABLE CARGA (ID, NOMBRE)");

            object parametros = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" }, new object[] { 3, "c" } };
            // All three rows run in one server transaction; on success Params is replaced by the
            // number of rows, 3.
            agente.AS_Execute("CARGA", "INSERT INTO CARGA VALUES (@p0, @p1)", ref parametros, ref propietario);
            Assert.Equal(3, parametros);
            Assert.Equal(3L, ((object[])Sql(agente, "SELECT COUNT(*) FROM CARGA")[0])[0]);
        }

        [Fact]
        public void EjecutarSQL_ValoresEmpresaYError()
        {
            KNmAgter agente = Conectar(servidor);
            // 2 + 3 comes back as 5L; @empresa is null because no company has been assigned in
            // this session yet.
            Assert.Equal(new object[] { 5L, null }, (object[])Sql(agente, "SELECT @p0 + @p1, @empresa", 2, 3)[0]);

            // The company is kept per server session and bound as @empresa in every later
            // statement.
            agente.AsignaEmpresa(new object[] { "K01" });
            Assert.Equal("K01", ((object[])Sql(agente, "SELECT @empresa")[0])[0]);

            object datos;
            string error;
            // A syntax error is reported through return code 1 and the error text with an empty
            // array, not by throwing.
            Assert.Equal(1, agente.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
            Assert.Empty((object[])datos);

            // Si se agota el plazo después de ejecutarse, la sentencia no se envía otra vez.
            Demorar(agente, "EJECUTA_UNA_VEZ");
            // As in the ApplyUpdates test, the timeout must surface as a COMException, and the
            // count below waits on the server's lock until the insert finishes, so 1 means the
            // statement ran once.
            Assert.Throws<COMException>(() => agente.EjecutarSQL(new object[] { "INSERT INTO EJECUTA_UNA_VEZ VALUES (1)" }, out datos, out error));
            Assert.Equal(1L, ((object[])Sql(agente, "SELECT COUNT(*) FROM EJECUTA_UNA_VEZ")[0])[0]);
        }

        [Fact]
        public void Servicios_FechaSalidasPathYRMT()
        {
            KNmAgter agente = Conectar(servidor);
            // Client and server share the machine, so the server time is only checked to lie
            // within a minute of local time.
            Assert.InRange(agente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            agente.ActualizarSalidas("NMPROG");
            // Only PROGRAMA and USUARIO are selected so the row can be compared without the date;
            // the user is the one given at login.
            Assert.Contains(new object[] { "NMPROG", "admin" }, Sql(agente, "SELECT PROGRAMA, USUARIO FROM SALIDAS"));

            object datos;
            agente.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-p", "A", "admin", out datos);
            // Each code gets .exe and the parameter string appended; the user type and user code
            // do not appear in the expected result.
            Assert.Equal(new object[] { "NM01.exe -p", "NM02.exe -p" }, (object[])datos);

            // The statement yields one row for 1 and one for @p0 = 2, so the count is 2; with @p0
            // = 1 the UNION would merge them into one row.
            Assert.Equal(2, agente.GenerarRMT(new object[] { "SELECT 1 UNION SELECT @p0", 2 }));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            KNmAgter agente = Conectar(servidor);
            object parametros = DBNull.Value;
            int registros;
            // SQLite throws inside the server, which sends its message as a SOAP fault; the agent
            // must raise it as a COMException keeping that text.
            COMException ex = Assert.Throws<COMException>(() => agente.AS_GetRecords("NO_EXISTE", -1, out registros, 0, "", ref parametros, ref propietario));
            Assert.Contains("no such table: NO_EXISTE", ex.Message);
        }

        [Fact]
        public void SesionVencida_SeRenuevaConElMismoIngreso()
        {
            KNmAgter agente;
            // This server closes a connection after 1 second without a request, so each 2-second
            // sleep lets the session expire; RENUEVA outlives the connection because the database
            // belongs to the server process.
            using (Servidor breve = new Servidor("1"))
            {
                agente = Conectar(breve);
                Sql(agente, "CREATE TABLE RENUEVA (ID); INSERT INTO RENUEVA VALUES (1)");
                Thread.Sleep(2000);
                object parametros = DBNull.Value;
                int registros;
                // The first call after expiry must still succeed, on a renewed session with the
                // same login.
                Assert.Single((object[])agente.AS_GetRecords("RENUEVA", -1, out registros, 0, "", ref parametros, ref propietario));

                Thread.Sleep(2000);
                // After a second expiry the call must fail with this message instead.
                COMException ex = Assert.Throws<COMException>(() => agente.BuscarFechaServidor());
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            }

            // Con el servidor caído el ingreso falla y la renovación lo informa.
            object datos;
            string error;
            // With the server stopped, login reports failure through return code 1, not an
            // exception.
            Assert.Equal(1, agente.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
            // Because Sql asserts a 0 return, this COMException must be thrown by EjecutarSQL
            // itself.
            Assert.Throws<COMException>(() => Sql(agente, "SELECT 1"));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmAgter agente = Conectar(servidor);
            agente.Dispose();
            // Once disposed, any call must fail with a COMException.
            Assert.Throws<COMException>(() => agente.BuscarFechaServidor());
        }
    }
}
