using System;
using System.ServiceModel;

namespace KNmCaPreBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmCaPreWCF", SessionMode = SessionMode.Required)]
    public interface IKNmCaPreWCF // hay 2 interfaces, esta y la otra de arriba
    {
        #region Metodos para IAppserver
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmCaPreWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmCaPreWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref Object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmCaPreWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmCaPreWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmCaPreWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref Object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmCaPreWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/AS_Execute", ReplyAction = "http://kactus/IKNmCaPreWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmCaPreWCF/ProgramLoginResponse")]
        Int32 ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/Generic", ReplyAction = "http://kactus/IKNmCaPreWCF/GenericResponse")]
        Int32 Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmCaPreWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmCaPreWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmCaPreWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmCaPreWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmCaPreWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmCaPreWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmCaPreWCF/EjecutarSQLResponse")]
        Int32 EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion Metodos para IAppserver
    }

}
