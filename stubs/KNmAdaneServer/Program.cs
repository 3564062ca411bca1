// Stand-in for the application server that KNmAdane calls, which is not in this repo. It answers
// the IKNmAdaneWCF contract at net.tcp://localhost:PORT/IKNmAdaneWCF, one instance per session,
// computing each result from the call's own input. Run with Mono: mono KNmAdaneServer.exe PORT.
// It works on messages, because Mono's typed dispatcher loses [ServiceKnownType] (object[] inside
// object parts) and breaks the client's session on a fault.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Xml;
using KNmAdaneBD.ServiceReference;

namespace KNmAdaneServer
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IMensajes
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servidor : IMensajes, IKNmAdaneWCF
    {
        const String Ns = "http://kactus";
        static readonly Type[] Conocidos = { typeof(Object[]) };
        // Deltas kept by provider name, shared by all sessions.
        static readonly Dictionary<String, Object> Proveedores = new Dictionary<String, Object>();

        Object[] usuario;
        Object empresa;

        static void Main(String[] args)
        {
            ServiceHost host = new ServiceHost(typeof(Servidor));
            // Mono holds no more open sessions than the throttle and ListenBacklog allow (ten by
            // default): a session for each KNmAdane that a host keeps.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000 });
            host.AddServiceEndpoint(typeof(IMensajes), new NetTcpBinding(SecurityMode.None) { ListenBacklog = 1000 }, "net.tcp://localhost:" + args[0] + "/IKNmAdaneWCF");
            host.Open();
            Console.WriteLine("KNmAdaneServer escuchando en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Reads the operation's parameters by name, calls this class's own IKNmAdaneWCF member, and
        /// writes its result and ref/out parameters back; every error goes back as a fault.
        /// </summary>
        public Message Process(Message request)
        {
            String action = request.Headers.Action;
            String op = action.Substring(action.LastIndexOf('/') + 1);
            try
            {
                MethodInfo metodo = typeof(IKNmAdaneWCF).GetMethod(op);
                ParameterInfo[] parametros = metodo.GetParameters();
                Object[] args = new Object[parametros.Length];
                XmlDictionaryReader lector = request.GetReaderAtBodyContents();
                if (!lector.IsEmptyElement)
                {
                    lector.ReadStartElement();
                    while (lector.IsStartElement())
                    {
                        Int32 i = Array.FindIndex(parametros, p => p.Name == lector.LocalName);
                        args[i] = new DataContractSerializer(Tipo(parametros[i]), Conocidos).ReadObject(lector, false);
                    }
                }
                Console.WriteLine(op + "(" + String.Join(", ", parametros.Where(p => !p.IsOut).Select(p => Texto(args[p.Position]))) + ")");
                if (usuario == null && op != "ProgramLogin")
                {
                    throw new FaultException("Debe iniciar sesion con ProgramLogin en este canal antes de " + op);
                }
                Object resultado = metodo.Invoke(this, args);
                return Message.CreateMessage(request.Version, action + "Response", new Respuesta(op, metodo, resultado, args));
            }
            catch (Exception ex)
            {
                Exception causa = ex is TargetInvocationException ? ex.InnerException : ex;
                Console.WriteLine(op + ": " + causa.Message);
                return Message.CreateMessage(request.Version, MessageFault.CreateFault(new FaultCode("Sender"), causa.Message), action);
            }
        }

        static Type Tipo(ParameterInfo parametro)
        {
            return parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
        }

        static String Texto(Object valor)
        {
            Object[] arreglo = valor as Object[];
            return arreglo != null ? "{" + String.Join(", ", arreglo.Select(Texto)) + "}" : valor == null ? "null" : valor.ToString();
        }

        /// <summary>
        /// Writes {op}Response holding {op}Result and then each ref/out parameter by name.
        /// </summary>
        class Respuesta : BodyWriter
        {
            String op;
            MethodInfo metodo;
            Object resultado;
            Object[] args;

            public Respuesta(String op, MethodInfo metodo, Object resultado, Object[] args) : base(true)
            {
                this.op = op;
                this.metodo = metodo;
                this.resultado = resultado;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(op + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                {
                    new DataContractSerializer(metodo.ReturnType, op + "Result", Ns, Conocidos).WriteObject(writer, resultado);
                }
                foreach (ParameterInfo parametro in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    new DataContractSerializer(Tipo(parametro), parametro.Name, Ns, Conocidos).WriteObject(writer, args[parametro.Position]);
                }
                writer.WriteEndElement();
            }
        }

        public Int32 ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            String usuarioIN = Convert.ToString(pDataIN[0]);
            if (usuarioIN == "")
            {
                pDataOUT = new Object[0];
                pStError = "El usuario esta vacio";
                return 1;
            }
            usuario = pDataIN;
            pDataOUT = new Object[] { usuarioIN };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public Int32 Generic(Object[] pDataIN, out Object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            lock (Proveedores)
            {
                Proveedores[ProviderName] = Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object[] Params, ref Object OwnerData)
        {
            Object delta = null;
            lock (Proveedores)
            {
                Proveedores.TryGetValue(ProviderName, out delta);
            }
            Object[] registros = delta == null ? new Object[0] : delta as Object[] ?? new Object[] { delta };
            if (Count > 0)
            {
                registros = registros.Take(Count).ToArray();
            }
            RecsOut = registros.Length;
            return registros;
        }

        public Object AS_GetProviderNames()
        {
            lock (Proveedores)
            {
                return String.Join(",", Proveedores.Keys);
            }
        }

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            return new Object[] { ProviderName, OwnerData };
        }

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            return new Object[] { ProviderName, Row, RequestType, OwnerData };
        }

        public Object AS_DataRequest(String ProviderName, Object[] Data)
        {
            return new Object[] { ProviderName, Data };
        }

        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            Params = new Object[] { CommandText }.Concat(Params as Object[] ?? new Object[] { Params }).ToArray();
        }

        public Int32 EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            pDataOUT = pDataIN.Skip(1).ToArray();
            if (Convert.ToString(pDataIN[0]) == "")
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pStError = "";
            return 0;
        }

        public Int32 GenerarRMT(Object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(Object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(String pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(Object[] pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => (Object)(pStCodUsua + "/" + programa)).ToArray();
        }
    }
}
