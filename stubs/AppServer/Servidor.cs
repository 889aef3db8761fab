// Stand-in for the application server that KNmPapar calls: it speaks net.tcp (.NET Message
// Framing, duplex session mode, binary session encoder) on 127.0.0.1 and runs each operation of
// IKNmPaparWCF on one Sesion per connection, over a SQLite in-memory database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmPaparBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servidor : IDisposable
    {
        public const string Ns = "http://kactus";
        private static readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        private static readonly Dictionary<string, MethodInfo> operaciones = typeof(IKNmPaparWCF).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);
        private TcpListener listener;
        private int idleSeconds;
        internal TextWriter Log;
        internal SqliteConnection Db;
        internal Dictionary<string, string> Usuarios = new Dictionary<string, string>();
        public int Puerto { get; private set; }

        public static void Main(string[] args)
        {
            Servidor servidor = Iniciar(int.Parse(args[0]), int.Parse(args[1]), Console.Out, args.Skip(2).ToArray());
            Console.WriteLine("Escuchando en 127.0.0.1:" + servidor.Puerto);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 takes a free port, read it from Puerto). Each user is
        /// "user:password"; a session idle longer than idleSeconds is closed.
        /// </summary>
        public static Servidor Iniciar(int port, int idleSeconds, TextWriter log, params string[] usuarios)
        {
            Servidor s = new Servidor();
            s.idleSeconds = idleSeconds;
            s.Log = TextWriter.Synchronized(log);
            foreach (string u in usuarios)
                s.Usuarios[u.Substring(0, u.IndexOf(':'))] = u.Substring(u.IndexOf(':') + 1);
            s.Db = new SqliteConnection("Data Source=:memory:");
            s.Db.Open();
            s.listener = new TcpListener(IPAddress.Loopback, port);
            s.listener.Start();
            s.Puerto = ((IPEndPoint)s.listener.LocalEndpoint).Port;
            new Thread(s.Aceptar) { IsBackground = true }.Start();
            return s;
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Atender(TcpClient cliente)
        {
            using (cliente)
            {
                try
                {
                    cliente.ReceiveTimeout = idleSeconds * 1000;
                    NetworkStream red = cliente.GetStream();
                    MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    Sesion sesion = new Sesion(this);
                    // Preamble: version, mode, via, encoding, then its end, which is acknowledged.
                    for (int tipo = LeerByte(red); tipo != 0x0C; tipo = LeerByte(red))
                    {
                        // The via record's text is read and dropped, so any path on this port
                        // reaches the same operations; a WCF net.tcp listener instead answers a
                        // via it has no endpoint for with a framing fault.
                        if (tipo == 0x00) Leer(red, 2);
                        else if (tipo == 0x02) Leer(red, LeerTamano(red));
                        else Leer(red, 1);
                    }
                    red.WriteByte(0x0B);
                    for (int tipo = LeerByte(red); tipo == 0x06; tipo = LeerByte(red))
                    {
                        Message pedido = encoder.ReadMessage(new ArraySegment<byte>(Leer(red, LeerTamano(red))), buffers);
                        ArraySegment<byte> salida;
                        try
                        {
                            salida = encoder.WriteMessage(Despachar(sesion, pedido), int.MaxValue, buffers);
                        }
                        catch (Exception ex)
                        {
                            // Any exception's own message becomes the fault reason here, whereas a
                            // WCF service with default settings sends a generic reason for
                            // exceptions that are not FaultException.
                            salida = encoder.WriteMessage(Falla(pedido, ex.Message), int.MaxValue, buffers);
                        }
                        Escribir(red, salida);
                    }
                    // An end record (07) is answered with one.
                    red.WriteByte(0x07);
                }
                catch (IOException)
                {
                    // Idle longer than idleSeconds, or the client went away: the session ends.
                }
            }
        }

        private Message Despachar(Sesion sesion, Message pedido)
        {
            MethodInfo op = operaciones[pedido.Headers.Action];
            Type[] conocidos = op.GetCustomAttributes<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
            ParameterInfo[] parametros = op.GetParameters();
            Object[] args = new Object[parametros.Length];
            List<string> texto = new List<string>();
            XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
            lector.ReadStartElement(op.Name, Ns);
            for (int i = 0; i < parametros.Length; i++)
            {
                if (parametros[i].IsOut) continue;
                args[i] = Serializador(Tipo(parametros[i]), parametros[i].Name, conocidos).ReadObject(lector);
                texto.Add(Texto(args[i]));
            }
            Log.WriteLine(sesion.Nombre() + " " + op.Name + "(" + string.Join(", ", texto) + ")");
            // An exception thrown here goes back as a fault from Atender.
            if (sesion.Usuario == null && op.Name != "ProgramLogin")
                throw new FaultException("Sesión no iniciada");
            Object resultado;
            lock (Db)
            {
                resultado = op.Invoke(sesion, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            List<Tuple<string, Type, Object>> partes = new List<Tuple<string, Type, Object>>();
            if (op.ReturnType != typeof(void))
                partes.Add(Tuple.Create(op.Name + "Result", op.ReturnType, resultado));
            for (int i = 0; i < parametros.Length; i++)
                if (parametros[i].ParameterType.IsByRef)
                    partes.Add(Tuple.Create(parametros[i].Name, Tipo(parametros[i]), args[i]));
            Message respuesta = Message.CreateMessage(pedido.Version, op.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                new Cuerpo(op.Name + "Response", partes, conocidos));
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static Message Falla(Message pedido, string razon)
        {
            Message falla = Message.CreateMessage(pedido.Version, new FaultCode("Receiver"), razon, "http://www.w3.org/2005/08/addressing/soap/fault");
            falla.Headers.RelatesTo = pedido.Headers.MessageId;
            return falla;
        }

        private static Type Tipo(ParameterInfo p)
        {
            return p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre, Type[] conocidos)
        {
            return new DataContractSerializer(tipo, nombre, Ns, conocidos);
        }

        private static string Texto(Object valor)
        {
            if (valor is Object[])
                return "{" + string.Join(", ", ((Object[])valor).Select(Texto)) + "}";
            return valor == null ? "null" : valor.ToString();
        }

        private class Cuerpo : BodyWriter
        {
            private string nombre;
            private List<Tuple<string, Type, Object>> partes;
            private Type[] conocidos;

            public Cuerpo(string nombre, List<Tuple<string, Type, Object>> partes, Type[] conocidos) : base(false)
            {
                this.nombre = nombre;
                this.partes = partes;
                this.conocidos = conocidos;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(nombre, Ns);
                foreach (Tuple<string, Type, Object> parte in partes)
                    Serializador(parte.Item2, parte.Item1, conocidos).WriteObject(escritor, parte.Item3);
                escritor.WriteEndElement();
            }
        }

        private static int LeerByte(Stream red)
        {
            return Leer(red, 1)[0];
        }

        private static byte[] Leer(Stream red, int n)
        {
            byte[] datos = new byte[n];
            red.ReadExactly(datos, 0, n);
            return datos;
        }

        // Sizes are 7 bits a byte, low bits first; the high bit marks that another byte follows.
        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = LeerByte(red);
                tamano |= (b & 0x7F) << corrimiento;
                if (b < 0x80) return tamano;
            }
        }

        private static void Escribir(Stream red, ArraySegment<byte> mensaje)
        {
            MemoryStream registro = new MemoryStream();
            registro.WriteByte(0x06);
            for (uint n = (uint)mensaje.Count; ; n >>= 7)
            {
                registro.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                if (n < 0x80) break;
            }
            registro.Write(mensaje.Array, mensaje.Offset, mensaje.Count);
            red.Write(registro.ToArray());
        }
    }
}
