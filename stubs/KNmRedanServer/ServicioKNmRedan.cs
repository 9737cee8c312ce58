// Stand-in for the application server behind IKNmRedanWCF. Each answer is computed from the
// call's input; a session must log in before any call but BuscarFechaServidor.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRedanBD.ServiceReference;

namespace KNmRedanServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioKNmRedan : IKNmRedanWCF
    {
        private static string[] Proveedores = new string[0];
        private static int loginsAceptados;
        private string usuario;
        private string empresa = "";

        /// <summary>
        /// Logins accepted by this process so far, across sessions and hosts.
        /// </summary>
        public static int LoginsAceptados
        {
            get { return loginsAceptados; }
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:{puerto}/IKNmRedanWCF serving the given providers.
        /// </summary>
        public static ServiceHost Abrir(int puerto, string[] proveedores)
        {
            Proveedores = proveedores;
            ServiceHost host = new ServiceHost(typeof(ServicioKNmRedan), new Uri("net.tcp://localhost:" + puerto + "/"));
            host.AddServiceEndpoint(typeof(IKNmRedanWCF), new NetTcpBinding(SecurityMode.None), "IKNmRedanWCF");
            host.Open();
            return host;
        }

        private static string Texto(object valor)
        {
            if (valor == null)
                return "null";
            if (valor is byte[])
                return BitConverter.ToString((byte[])valor);
            if (valor is Array)
                return "[" + string.Join(",", ((Array)valor).Cast<object>().Select(Texto)) + "]";
            return Convert.ToString(valor);
        }

        /// <summary>
        /// The item at indice as text, or "" when the array is missing or shorter.
        /// </summary>
        private static string Elemento(object[] datos, int indice)
        {
            return datos != null && datos.Length > indice ? Convert.ToString(datos[indice]) : "";
        }

        private static void Registrar(string operacion, params object[] entradas)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", entradas.Select(Texto)) + ")");
        }

        private void ExigirSesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        private void ExigirProveedor(string ProviderName)
        {
            ExigirSesion();
            if (!Proveedores.Contains(ProviderName))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", pDataIN);
            string nombre = Elemento(pDataIN, 0);
            if (nombre == "" || Elemento(pDataIN, 1) == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { usuario, Interlocked.Increment(ref loginsAceptados) };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
            ExigirSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            ExigirSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
            ExigirSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
            ExigirSesion();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Código de programa vacío");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            ExigirSesion();
            pDataOUT = pArrPrograma.Select(p => (object)string.Join("/", Texto(p), pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN);
            ExigirSesion();
            string sql = Elemento(pDataIN, 0);
            if (sql == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { sql, usuario, empresa };
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            ExigirSesion();
            return string.Join(";", Proveedores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            ExigirProveedor(ProviderName);
            RecsOut = Count;
            return ProviderName + ": " + Texto(CommandText) + " " + Texto(Params);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName, OwnerData);
            ExigirProveedor(ProviderName);
            return ProviderName + ": " + Texto(OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            ExigirProveedor(ProviderName);
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            ExigirProveedor(ProviderName);
            return Texto(Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            ExigirProveedor(ProviderName);
            Params = ProviderName + ": " + CommandText;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ExigirProveedor(ProviderName);
            if (Delta == null || Texto(Delta) == "")
            {
                ErrorCount = 1;
                return "Delta vacío";
            }
            ErrorCount = 0;
            return null;
        }
    }
}
