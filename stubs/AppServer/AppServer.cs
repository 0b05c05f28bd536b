// Stand-in for the application server, which can't be had here: it serves the contract
// IKRlPuremWCF over net.tcp on this machine, one service instance per client session, and
// answers each call with values computed from what it was sent. It holds no data of its own.
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KRlPuremBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKRlPuremWCF
    {
        static readonly string[] Providers = { "dspEmpresas", "dspEmpleados" };

        /// <summary>The user logged in on this session; every call but ProgramLogin needs one.</summary>
        string user;

        public static void Main(string[] args)
        {
            Open(Int32.Parse(args[0]));
            Console.WriteLine("AppServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the service at net.tcp://127.0.0.1:port/IKRlPuremWCF, on loopback only.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKRlPuremWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/IKRlPuremWCF");
            host.Open();
            return host;
        }

        /// <summary>Prints the call, and faults when nobody is logged in on this session.</summary>
        void Serve(string call)
        {
            Console.WriteLine(call + " (" + user + ")");
            if (user == null)
                throw new FaultException("Not logged in");
        }

        /// <summary>Prints the call, and faults when nobody is logged in or the provider is unknown.</summary>
        void Serve(string call, string provider)
        {
            Serve(call + " " + provider);
            if (!Providers.Contains(provider))
                throw new FaultException("Unknown provider: " + provider);
        }

        static string Text(object value)
        {
            if (value is byte[])
                return Encoding.UTF8.GetString((byte[])value);
            if (value is object[])
                return String.Join(",", ((object[])value).Select(Text));
            return Convert.ToString(value);
        }

        /// <summary>A data packet: the parts as text, as bytes.</summary>
        static byte[] Packet(params object[] parts)
        {
            return Encoding.UTF8.GetBytes(Text(parts));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Text(pDataIN[0]), password = Text(pDataIN[1]);
            Console.WriteLine("ProgramLogin " + name);
            if (name == "" || password == "")
            {
                pDataOUT = new object[0];
                pStError = "Login failed for '" + name + "': empty user or password";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { "Welcome " + name };
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Serve("AS_GetProviderNames");
            return String.Join(",", Providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Serve("AS_GetParams", ProviderName);
            return Packet(ProviderName, "params");
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Serve("AS_GetRecords", ProviderName);
            // One record for each parameter sent, no more than Count unless Count is -1 (all).
            RecsOut = Count < 0 ? Params.Length : Math.Min(Count, Params.Length);
            return Packet(ProviderName, CommandText, Params, user);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Serve("AS_DataRequest", ProviderName);
            return Packet(ProviderName, Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Serve("AS_RowRequest", ProviderName);
            return Packet(ProviderName, Row, RequestType);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Serve("AS_ApplyUpdates", ProviderName);
            ErrorCount = 0;
            OwnerData = "applied " + Text(Delta);
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Serve("AS_Execute", ProviderName);
            OwnerData = "executed " + CommandText + " with " + Text(Params);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Serve("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Serve("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Serve("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Serve("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(p => (object)("programs/" + pStTipUsua + "/" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Serve("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Serve("AsignaEmpresa " + Text(pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("EjecutarSQL");
            pDataOUT = new object[] { user, Text(pDataIN) };
            pStError = "";
            return 0;
        }
    }
}
