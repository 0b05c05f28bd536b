namespace KRlPuremBD.ServiceReference {
    using System;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKRlPuremWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKRlPuremWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKRlPuremWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/AS_GetRecords", ReplyAction="http://kactus/IKRlPuremWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/AS_DataRequest", ReplyAction="http://kactus/IKRlPuremWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKRlPuremWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/AS_GetParams", ReplyAction="http://kactus/IKRlPuremWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/AS_RowRequest", ReplyAction="http://kactus/IKRlPuremWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/AS_Execute", ReplyAction="http://kactus/IKRlPuremWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/ProgramLogin", ReplyAction="http://kactus/IKRlPuremWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/Generic", ReplyAction="http://kactus/IKRlPuremWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKRlPuremWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/ActualizarSalidas", ReplyAction="http://kactus/IKRlPuremWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKRlPuremWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/GenerarRMT", ReplyAction="http://kactus/IKRlPuremWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/AsignaEmpresa", ReplyAction="http://kactus/IKRlPuremWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKRlPuremWCF/EjecutarSQL", ReplyAction="http://kactus/IKRlPuremWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[] ))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
