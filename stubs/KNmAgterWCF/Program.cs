// Stand-in del servidor de aplicaciones Kactus: un host net.tcp mínimo (.NET Message Framing y el
// codificador binario de WCF) que despacha cada mensaje a ServicioKNmAgter por la Action de IKNmAgterWCF.
using KNmAgterBD.ServiceReference;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;


namespace KNmAgterWCF
{
    public class Program
    {
        const string Espacio = "http://kactus";
        static readonly object Bloqueo = new object();

        /// <summary>
        /// Uso: KNmAgterWCF puerto [segundos de inactividad]
        /// </summary>
        public static void Main(string[] args)
        {
            int inactividad = (args.Length > 1) ? int.Parse(args[1]) : 600;
            TcpListener escucha = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            escucha.Start();
            Console.WriteLine("Escuchando en net.tcp://127.0.0.1:" + args[0] + "/IKNmAgterWCF");
            while (true)
            {
                TcpClient cliente = escucha.AcceptTcpClient();
                cliente.ReceiveTimeout = inactividad * 1000;
                new Thread(() => Atender(cliente)).Start();
            }
        }

        /// <summary>
        /// Atiende una conexión (una sesión): preámbulo, sobres con tamaño y fin; la cierra al superar la inactividad.
        /// </summary>
        static void Atender(TcpClient cliente)
        {
            using (cliente)
            {
                try
                {
                    NetworkStream flujo = cliente.GetStream();
                    int registro;
                    for (registro = flujo.ReadByte(); registro != 0x0C; registro = flujo.ReadByte())
                    {
                        if (registro == 0x00 || registro == 0x01 || registro == 0x03)
                        {
                            flujo.ReadExactly(new byte[(registro == 0x00) ? 2 : 1]);
                        }
                        else if (registro == 0x02)
                        {
                            flujo.ReadExactly(new byte[LeerTamano(flujo)]);
                        }
                        else
                        {
                            return;
                        }
                    }
                    flujo.WriteByte(0x0B);

                    MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                    ServicioKNmAgter servicio = new ServicioKNmAgter();
                    for (registro = flujo.ReadByte(); registro == 0x06; registro = flujo.ReadByte())
                    {
                        byte[] sobre = new byte[LeerTamano(flujo)];
                        flujo.ReadExactly(sobre);
                        Message respuesta = Despachar(servicio, codificador.ReadMessage(new ArraySegment<byte>(sobre), buffers));
                        ArraySegment<byte> salida = codificador.WriteMessage(respuesta, int.MaxValue, buffers);
                        flujo.WriteByte(0x06);
                        uint tamano;
                        for (tamano = (uint)salida.Count; tamano >= 0x80; tamano >>= 7)
                        {
                            flujo.WriteByte((byte)(tamano | 0x80));
                        }
                        flujo.WriteByte((byte)tamano);
                        flujo.Write(salida);
                    }
                    if (registro == 0x07)
                    {
                        flujo.WriteByte(0x07);
                    }
                }
                catch (IOException)
                {
                    // Inactividad superada o conexión cerrada por el cliente.
                }
            }
        }

        static int LeerTamano(Stream flujo)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int valor = flujo.ReadByte();
                tamano |= (valor & 0x7F) << corrimiento;
                if ((valor & 0x80) == 0)
                {
                    return tamano;
                }
            }
        }

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Espacio, new Type[] { typeof(object[]) });
        }

        /// <summary>
        /// Lee los parámetros in y ref del pedido, invoca la operación y arma la respuesta o la falla.
        /// </summary>
        static Message Despachar(ServicioKNmAgter servicio, Message pedido)
        {
            Message respuesta;
            try
            {
                // An Action that matches no operation ends in a Receiver fault carrying the
                // exception text, where a WCF service host answers with an ActionNotSupported
                // fault.
                MethodInfo metodo = Array.Find(typeof(IKNmAgterWCF).GetMethods(), m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
                ParameterInfo[] parametros = metodo.GetParameters();
                object[] valores = new object[parametros.Length];
                XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
                lector.ReadStartElement(metodo.Name, Espacio);
                foreach (ParameterInfo parametro in parametros)
                {
                    if (!parametro.IsOut)
                    {
                        valores[parametro.Position] = Serializador(parametro.ParameterType, parametro.Name).ReadObject(lector, true);
                    }
                }
                object resultado;
                lock (Bloqueo)
                {
                    if (!servicio.Ingreso && metodo.Name != "ProgramLogin")
                    {
                        throw new Exception("Sesión sin ingreso al programa");
                    }
                    resultado = metodo.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, valores, null);
                }
                respuesta = Message.CreateMessage(pedido.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(metodo, resultado, valores));
            }
            catch (Exception ex)
            {
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Receiver"), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        /// <summary>
        /// Cuerpo de la respuesta: MetodoResponse con MetodoResult y luego cada parámetro ref y out.
        /// </summary>
        class Cuerpo : BodyWriter
        {
            MethodInfo metodo;
            object resultado;
            object[] valores;

            public Cuerpo(MethodInfo metodo, object resultado, object[] valores) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.valores = valores;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Espacio);
                if (metodo.ReturnType != typeof(void))
                {
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                }
                foreach (ParameterInfo parametro in metodo.GetParameters())
                {
                    if (parametro.ParameterType.IsByRef)
                    {
                        Serializador(parametro.ParameterType, parametro.Name).WriteObject(escritor, valores[parametro.Position]);
                    }
                }
                escritor.WriteEndElement();
            }
        }
    }
}
