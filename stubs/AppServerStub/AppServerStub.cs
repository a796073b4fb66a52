// A plain stand-in for the WCF application server, not the server: it answers each operation of
// IAppServerContract from its arguments and a little state, so that the bridge has a peer to call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ComBridge.ServiceReference;

namespace ComBridge.Stubs
{
    // Mono's WCF sends a FaultException's own text only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStub : IAppServerContract
    {
        /// <summary>Data packets by provider name, kept for the whole server.</summary>
        static readonly SortedDictionary<string, byte[]> Packets = new SortedDictionary<string, byte[]>();

        /// <summary>One line for each operation served.</summary>
        public static readonly List<string> Log = new List<string>();

        string user;
        string company;

        public static void Main(string[] args)
        {
            Open(args[0], int.Parse(args[1]));
            Console.WriteLine("Listening at net.tcp://" + args[0] + ":" + args[1] + "/AppServer");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the stand-in at the address that ServiceWrapper builds.</summary>
        public static ServiceHost Open(string host, int port)
        {
            var serviceHost = new ServiceHost(typeof(AppServerStub));
            serviceHost.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + host + ":" + port + "/AppServer");
            serviceHost.Open();
            return serviceHost;
        }

        void Served(string operation, object argument, bool needsLogin = true)
        {
            if (needsLogin && user == null)
            {
                throw new FaultException("login required");
            }
            string line = operation + " " + argument;
            Console.WriteLine(line);
            lock (Log)
            {
                Log.Add(line);
            }
        }

        static byte[] Packet(string provider)
        {
            lock (Packets)
            {
                byte[] packet;
                if (!Packets.TryGetValue(provider, out packet))
                {
                    throw new FaultException("unknown provider " + provider);
                }
                return packet;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Served("ProgramLogin", pDataIN[0], false);
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "user and password are required";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Served("BuscarFechaServidor", user);
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Served("Generic", pDataIN[0]);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Served("AsignaEmpresa", pDataIN[0]);
            company = (string)pDataIN[0];
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Served("BuscarPathProgramaArreglo", pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(company + "/" + p + "?" + pStParams)).ToArray();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Served("ActualizarSalidas", pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Served("GenerarRMT", pDataIN[0]);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Served("EjecutarSQL", pDataIN[0]);
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "empty statement";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Served("AS_ApplyUpdates", ProviderName);
            lock (Packets)
            {
                Packets[ProviderName] = (byte[])Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Served("AS_GetRecords", ProviderName);
            if (CommandText == null)
            {
                throw new FaultException("CommandText is required");
            }
            RecsOut = 1;
            OwnerData = CommandText + ":" + string.Join(",", Params);
            return Packet(ProviderName);
        }

        public object AS_GetProviderNames()
        {
            Served("AS_GetProviderNames", user);
            lock (Packets)
            {
                return string.Join(",", Packets.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Served("AS_GetParams", ProviderName);
            return Packet(ProviderName).Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Served("AS_RowRequest", ProviderName);
            OwnerData = RequestType;
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Served("AS_DataRequest", ProviderName);
            return string.Join(",", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Served("AS_Execute", ProviderName + " " + CommandText);
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("empty command");
            }
        }
    }
}
