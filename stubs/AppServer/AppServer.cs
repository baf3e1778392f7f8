// A plain stand-in for the application server, not the real one: it hosts IKNmDbconWCF over
// net.tcp on localhost with one service instance per session. It checks the login against the one
// user and password it was started with, and computes every other answer from the request (counts,
// echoed data, its clock), with no database and no real providers. Mono's WCF can't carry an
// array inside an object-typed value, so object results are scalars or texts.
using KNmDbconBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace AppServer
{
    public class AppServerHost : ServiceHost
    {
        public string User { get; private set; }
        public string Password { get; private set; }

        AppServerHost(string user, string password) : base(typeof(AppServerSession))
        {
            User = user;
            Password = password;
        }

        /// <summary>Opens the service at net.tcp://localhost:{port}/IKNmDbconWCF.</summary>
        public static AppServerHost Start(int port, string user, string password)
        {
            var host = new AppServerHost(user, password);
            host.AddServiceEndpoint(typeof(IKNmDbconWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + typeof(IKNmDbconWCF).Name);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: AppServer.exe PORT USER PASSWORD");
                Environment.Exit(2);
            }
            Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("AppServer listening on port " + args[0]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }

    // Mono's dispatcher sends a thrown FaultException's text only with exception details on.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerSession : IKNmDbconWCF
    {
        bool loggedIn;
        readonly List<string> providers = new List<string>();

        void Check()
        {
            if (!loggedIn)
                throw new FaultException("No ha iniciado sesión en el servidor de aplicaciones");
        }

        void Use(string providerName)
        {
            Check();
            if (!providers.Contains(providerName))
                providers.Add(providerName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var host = (AppServerHost)OperationContext.Current.Host;
            loggedIn = pDataIN.Length == 2 && host.User.Equals(pDataIN[0]) && host.Password.Equals(pDataIN[1]);
            pDataOUT = loggedIn ? new object[] { host.User } : new object[0];
            pStError = loggedIn ? "" : "Usuario o clave incorrectos";
            return loggedIn ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Use(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Use(ProviderName);
            RecsOut = Params.Length;
            return CommandText;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Use(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Check();
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Use(ProviderName);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Use(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Use(ProviderName);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            Console.WriteLine("AsignaEmpresa: " + string.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
