using System;
using System.ServiceModel;

namespace KBiCarpeBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://valrevia", ConfigurationName = "ServiceReference.IKBiCarpeWCF", SessionMode = SessionMode.Required)]    
    public interface IKBiCarpeWCF
    {
        #region DataSnap
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/AS_ApplyUpdates", ReplyAction = "http://valrevia/IKBiCarpeWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/AS_GetRecords", ReplyAction = "http://valrevia/IKBiCarpeWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/AS_DataRequest", ReplyAction = "http://valrevia/IKBiCarpeWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);                 
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/AS_GetProviderNames", ReplyAction = "http://valrevia/IKBiCarpeWCF/AS_GetProviderNamesResponse")]        
        object AS_GetProviderNames();
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/AS_GetParams", ReplyAction = "http://valrevia/IKBiCarpeWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/AS_RowRequest", ReplyAction = "http://valrevia/IKBiCarpeWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/AS_Execute", ReplyAction = "http://valrevia/IKBiCarpeWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        #endregion
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/ProgramLogin", ReplyAction = "http://valrevia/IKBiCarpeWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/Generic", ReplyAction = "http://valrevia/IKBiCarpeWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/BuscarFechaServidor", ReplyAction = "http://valrevia/IKBiCarpeWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/ActualizarSalidas", ReplyAction = "http://valrevia/IKBiCarpeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/BuscarPathProgramaArreglo", ReplyAction = "http://valrevia/IKBiCarpeWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/GenerarRMT", ReplyAction = "http://valrevia/IKBiCarpeWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/AsignaEmpresa", ReplyAction = "http://valrevia/IKBiCarpeWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [OperationContract(Action = "http://valrevia/IKBiCarpeWCF/EjecutarSQL", ReplyAction = "http://valrevia/IKBiCarpeWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }

}
