using System;
using System.ServiceModel;

namespace KNmParfsBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmParfsWCF", SessionMode = SessionMode.Required)]
    public interface IKNmParfsWCF
    {
        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmParfsWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmParfsWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmParfsWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmParfsWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmParfsWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmParfsWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/AS_Execute", ReplyAction = "http://kactus/IKNmParfsWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmParfsWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/Generic", ReplyAction = "http://kactus/IKNmParfsWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmParfsWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmParfsWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmParfsWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmParfsWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmParfsWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContractAttribute(Action = "http://kactus/IKNmParfsWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmParfsWCF/EjecutarSQLResponse"), ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }
}
