using KactusDiscovery;
using Midas;
using KNmAgterBD.ServiceReference;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KNmAgterBD
{
    /// <summary>
    /// COM clients bind to this GUID, so it must stay unchanged for clients that are already
    /// registered.
    /// </summary>
    [Guid("AA30A116-D500-4BCA-AF44-0CAC9E55FB8F")]
    [ComVisible(true)]
    public interface IKNmAgter
    {
        void Set_Appserver(string servidor, string puerto);

        int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// With AutoDual, the order of the public members is part of the dual interface layout.
    /// Reordering or inserting members breaks clients that are bound early.
    /// </summary>
    [Guid("57A34A69-0074-4741-A1F3-2B6206685773")]
    [ProgId("KNmAgterBD.KNmAgter")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmAgter : IKNmAgter, IAppServer, IDisposable
    {
        /// <summary>
        /// This stays null until Set_Appserver runs. Calls made before that fail with a
        /// NullReferenceException, which the general catch wraps as a COMException.
        /// </summary>
        IKNmAgterWCF com;
        // Datos del login
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        // Datos de instancia 
        string g_servidor;
        string g_puerto;

        /// Disponibilidad
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor. All setup
        /// happens later, in Set_Appserver.
        /// </summary>
        public KNmAgter()
        {
        }
        /// <summary>
        /// Metodo que inicializa el server y ejecuta el login.
        /// </summary>
        private void InicializaServer()
        {
            // This reuses the server, port and login data kept from earlier calls, so
            // Set_Appserver and ProgramLogin must both have run on this instance first. The
            // rebuilt channel starts a new session, so the login is replayed on it.
            Set_Appserver(this.g_servidor, this.g_puerto);

            // ProgramLogin turns communication and timeout errors into a return of 1 with the text
            // in g_Txterror, so a failed reconnect surfaces here as a COMException carrying that
            // text.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                // This exception leaves from inside the caller's catch block, so a failed
                // reconnect replaces the original communication error with the login error.
                throw new COMException(this.g_Txterror);
            }
        }
        #region IAppServer Members

        /// <summary>
        /// Envía los datos entregados por el cliente a la base de datos a través de la clase proveedora de datos del servidor.
        /// </summary>
        /// <param name="ProviderName">string que representa el nombre del proveedor de datos</param>
        /// <param name="Delta">Datos a aplicar</param>
        /// <param name="MaxErrors">Maximo de errores</param>
        /// <param name="ErrorCount">Cantidad de errores producidos</param>
        /// 
        /// <param name="OwnerData">
        /// Información de propietario que se pasa directamente desde un cliente a un servidor. 
        /// Se usa para implementar comunicación especializada entre un cliente y su servidor 
        /// dedicado sin usar clases proveedoras de datos o clases de negocio </param>
        /// <returns>Datos actualizados</returns>
        /// <remarks>
        /// Envía los datos entregados por el cliente a la base de datos a través de la clase proveedora de datos del servidor. 
        /// Envía solo los datos modificados (datos delta) ApplyUpdates se invoca como respuesta a la llamada de un usuario a 
        /// RDataSetClient. ApplyUpdates (normalmente después de ver los datos y aplicar los cambios localmente). 
        /// </remarks>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is sent to the COM caller as DBNull.Value, which COM interop
                // marshals as a null variant instead of an empty object.
                return (data == null) ? DBNull.Value : data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs only once and sits outside the try, so if the second call fails
                // its WCF exception reaches the COM caller without being wrapped.
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (data == null) ? DBNull.Value : data;
            }
            catch (TimeoutException ex)
            {
                // This reconnects so the next call gets a fresh channel, but it does not repeat
                // the update. The caller still gets the timeout reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Uncation que retorna un arreglo con datos a partir de una consulta.
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor de datos</param>
        /// <param name="Count">Cantidad</param>
        /// <param name="RecsOut">Grado</param>
        /// <param name="Options">Opciones</param>
        /// <param name="CommandText">Texto del comando</param>
        /// 
        /// <param name="Params">
        /// Array de parámetros adicionales con valores predeterminados opcionales. 
        /// Pueden contener parámetros de una consulta, parámetros de llamadas a procedimientos, 
        /// o información opcional dependiendo del valor de Options.
        /// </param>
        /// 
        /// <param name="OwnerData">
        /// Información de propietario que se pasa directamente desde un cliente a un servidor. 
        /// Se usa para implementar comunicación especializada entre un cliente y su servidor 
        /// dedicado sin usar clases proveedoras de datos o clases de negocio </param>
        /// <returns>Arreglo de datos</returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull Params becomes "" and is then wrapped below, so the service gets the
            // one-element array { "" } rather than a null.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] tParams;

            // Any non-array value, including "", is wrapped in a one-element array, because the
            // service contract only takes object[].
            if ((Params is object[]) && (!(Params is DBNull)))
                tParams = (object[])Params;
            else
            {
                tParams = new object[1];
                tParams[0] = Params;
            }
            try
            {
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tParams, ref OwnerData);
                // The caller always gets "" back in Params, so any changes the service makes to
                // tParams through the ref argument are dropped.
                Params = "";


                return data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tParams, ref OwnerData);
                Params = "";
                return data;
            }
            catch (TimeoutException)
            {
                // Unlike the other IAppServer methods, AS_GetRecords reconnects and retries on a
                // timeout as well as on a communication error.
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tParams, ref OwnerData);
                Params = "";
                return data;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Método para llamar a procedimientos específicos del proveedor del lado del servidor con el fin de obtener ciertos datos específicos.
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor.</param>
        /// 
        /// <param name="Data">
        /// Array de parámetros adicionales con valores predeterminados opcionales. 
        /// Pueden contener parámetros de una consulta, parámetros de llamadas a procedimientos, 
        /// o información opcional dependiendo del valor de Options.
        /// </param>
        /// <returns>Arreglo de datos</returns>
        /// <remarks>
        /// Las aplicaciones personalizadas usan este método para llamar a los métodos internos del servidor y obtener ciertos datos o propiedades específicas. 
        /// AS_DataRequest llama a un método denominado DataRequest del lado del servidor en el objeto administrado por el proveedor de datos. 
        /// Para más información, vea DataRequest y Métodos personalizados. Vea también Interfaces IAppServer y IPPDataServer. 
        /// </remarks>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] _Data;
            // Only DBNull is replaced. Any other value must already be an object[]. The cast sits
            // before the try, so a value of another type surfaces as InvalidCastException rather
            // than COMException.
            if ((!(Data is DBNull)))
                _Data = (object[])Data;
            else
            {
                _Data = new object[1];
                _Data[0] = "";

            }
            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Se utiliza para obtener un arreglo de cadenas que contiene los nombres de todas las clases proveedoras de datos a las que el Appserver
        /// tiene acceso en un servidor remotel.
        /// </summary>
        /// <returns>Arreglo de cadenas con los nombres de las clases proveedoras de datos</returns>
        /// <remarks>
        ///  Se utiliza para obtener un arreglo de cadenas que contiene los nombres de todos las clases proveedoras de datos a las que el Appserver 
        ///  tiene acceso en un servidor remoto. Al llamarse en un cliente remoto, AS_GetProviderNames envía una solicitud al correspondiente Appserver remoto. 
        /// </remarks>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Método que retorna una arreglo de datos con la definción de los parámetros desde la clase proveedora de datos.
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor.</param>
        /// <param name="OwnerData">
        /// Información de propietario que se pasa directamente desde un cliente a un servidor. 
        /// Se usa para implementar comunicación especializada entre un cliente y su servidor 
        /// dedicado sin usar clases proveedoras de datos o clases de negocio </param>
        /// <returns>Arreglo de datos</returns>
        /// <remarks>
        ///  Retorna una arreglo de datos con la definción de los parámetros desde la clase proveedora de datos.
        /// </remarks>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Método que obtiene los datos de la base de datos.
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor.</param>
        /// <param name="Row">Datos a analizar</param>
        /// <param name="RequestType">Tipo de solicitud</param>
        /// <param name="OwnerData">
        /// Información de propietario que se pasa directamente desde un cliente a un servidor. 
        /// Se usa para implementar comunicación especializada entre un cliente y su servidor 
        /// dedicado sin usar clases proveedoras de datos o clases de negocio </param>
        /// <returns>Arreglo de datos</returns>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Método para ejecutar sentencias SQL.
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor</param>
        /// <param name="CommandText">Texto del comando</param>
        /// 
        /// <param name="Params">
        /// Array de parámetros adicionales con valores predeterminados opcionales. 
        /// Pueden contener parámetros de una consulta, parámetros de llamadas a procedimientos, 
        /// o información opcional dependiendo del valor de Options.
        /// </param>
        /// 
        /// <param name="OwnerData">
        /// Información de propietario que se pasa directamente desde un cliente a un servidor. 
        /// Se usa para implementar comunicación especializada entre un cliente y su servidor 
        /// dedicado sin usar clases proveedoras de datos o clases de negocio </param>
        /// <remarks>
        /// <para>
        /// Solo aplicado a cargas masivas
        /// </para>
        /// </remarks>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region IKNmAgter Members
        /// <summary>
        /// Método que establece el servidor y el puerto de instancia.
        /// </summary>
        /// <param name="servidor">Servidor</param>
        /// <param name="puerto">Puerto</param>
        public void Set_Appserver(string servidor, string puerto)
        {
            this.g_servidor = servidor;
            this.g_puerto = puerto;

            // This replaces the channel that later calls use. It holds no login state, so
            // ProgramLogin must follow it before any data call.
            this.com = new ServiceWrapper<IKNmAgterWCF>(servidor, puerto).Channel;
        }

        /// <summary>
        /// Método que realiza el login del programa.
        /// </summary>
        /// <param name="p_data_in">Datos de entrada</param>
        /// <param name="p_data_out">Datos de salida</param>
        /// <param name="p_txtError">texto de salida en caso de error</param>
        /// <returns>Retorna 0 cuando el login es correcto</returns>
        public int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // This is stored before the call so that InicializaServer can replay the same
                // login after a reconnect, even if this attempt fails.
                this.g_data_in = p_data_in;
                object[] _data_in;
                _data_in = (object[])p_data_in;
                object[] _data_out;
                // Per the summary above, 0 means a successful login. The service's error text goes
                // straight back through p_txtError.
                int retorno = com.ProgramLogin(_data_in, out _data_out, out p_txtError);
                p_data_out = _data_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // On failure the out value is the boxed integer 0, not an array, and the method
                // returns 1. InicializaServer relies on that 1.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Método composición del llamado AS_DataRequest que obtiene datos desde la base de datos.
        /// </summary>
        /// <param name="pDataIN">Array de datos</param>
        /// <param name="pDataOUT">Array de datos de salida</param>
        /// <returns>Código de retorno del servicio</returns>
        public int Generic(object pDataIN, out Object pDataOUT)
        {
            object[] _Data;
            if (pDataIN is DBNull)
            {
                _Data = new object[1];
                _Data[0] = "";
            }
            else
            {
                // Like AS_DataRequest, the cast is outside the try, so a value that is not an
                // object[] is not wrapped in a COMException.
                _Data = (object[])pDataIN;
            }
            try
            {
                object[] _data_out;
                int retorno = com.Generic(_Data, out _data_out);
                pDataOUT = _data_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Método que obtiene la fecha desde la base de datos.
        /// </summary>
        /// <returns></returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        /// <summary>
        /// This passes pStCodProg to the service unchanged. Communication errors and timeouts are
        /// reported with the inactivity message, and no reconnect is attempted.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _pDataOUT;
                // The cast is inside the try, so a value that is not an object[] comes back as a
                // COMException through the general catch.
                object[] _pArrPrograma = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);
                pDataOUT = _pDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // This cast is inside the try, so a value that is not an array is reported as a
                // COMException through the general catch.
                object[] _Data = (object[])pDataIN;
                return com.GenerarRMT(_Data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] _Data = (object[])pDataIN;
                com.AsignaEmpresa(_Data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);


            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                object[] _Data = (object[])pDataIN;
                object[] pDataOUT2;
                int retorno = com.EjecutarSQL(_Data, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // EjecutarSQL reconnects and repeats the statement once on a communication error.
                // On a timeout it only reconnects and reports the timeout, so the statement is not
                // sent a second time.
                InicializaServer();
                object[] _Data = (object[])pDataIN;
                object[] pDataOUT2;
                int retorno = com.EjecutarSQL(_Data, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return retorno;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }

        #endregion
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        public void Dispose()
        {
            if (this.com != null)
            {
                // The cast assumes the channel proxy implements IClientChannel. Calling Close on a
                // faulted channel throws, so a faulted channel is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
