// Stand-in for the application server, which can't be had here: it keeps the rows it is given
// per provider in memory and answers each call from what was sent. No SQL engine, no files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KNmCaPreBD.ServiceReference;

namespace AppServer
{
    // Mono's dispatcher sends a fault's own text only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmCaPreService : IKNmCaPreWCF
    {
        /// <summary>Rows per provider name, shared by all sessions of the process.</summary>
        private static readonly Dictionary<string, List<object>> Proveedores = new Dictionary<string, List<object>>();

        /// <summary>User who logged in on this session; null until ProgramLogin succeeds.</summary>
        private string usuario;

        /// <summary>Hosts the service at net.tcp://{address}/{service}, address being host:port.</summary>
        public static ServiceHost Abrir(string address, string service)
        {
            ServiceHost host = new ServiceHost(typeof(KNmCaPreService));
            ServiceWrapper<IKNmCaPreWCF>.AddKnownTypes(host.AddServiceEndpoint(typeof(IKNmCaPreWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://" + address + "/" + service));
            host.Open();
            return host;
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("No hay una sesión iniciada, ingrese nuevamente");
        }

        private static object[] Filas(string proveedor)
        {
            lock (Proveedores)
                return Proveedores.TryGetValue(proveedor, out List<object> filas) ? filas.ToArray() : new object[0];
        }

        private static int Agregar(string proveedor, object fila)
        {
            lock (Proveedores)
            {
                if (!Proveedores.ContainsKey(proveedor))
                    Proveedores[proveedor] = new List<object>();
                Proveedores[proveedor].Add(fila);
                return Proveedores[proveedor].Count;
            }
        }

        private static string Texto(object[] datos, int i)
        {
            return datos != null && datos.Length > i ? Convert.ToString(datos[i]) : "";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            foreach (object fila in (object[])Delta)
                Agregar(ProviderName, fila);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            object[] filas = Filas(ProviderName);
            if (Count != -1)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            lock (Proveedores)
                return Proveedores.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return new object[] { ProviderName, Filas(ProviderName).Length };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            object clave = ((object[])Row)[0];
            return Filas(ProviderName).OfType<object[]>().FirstOrDefault(fila => fila.Length > 0 && Equals(fila[0], clave));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Agregar(ProviderName, new object[] { CommandText });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = Texto(pDataIN, 0) == "" ? "Falta el usuario" : Texto(pDataIN, 1) == "" ? "Falta la clave" : "";
            if (pStError != "")
                return 1;
            usuario = Texto(pDataIN, 0);
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Agregar("ActualizarSalidas", new object[] { pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return Agregar("GenerarRMT", pDataIN);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            Agregar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = new object[0];
            pStError = Texto(pDataIN, 0) == "" ? "La sentencia SQL está vacía" : "";
            if (pStError != "")
                return 1;
            Agregar("EjecutarSQL", new object[] { Texto(pDataIN, 0) });
            pDataOUT = pDataIN;
            return 0;
        }
    }
}
