namespace KNmPaparBD.ServiceReference {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPaparWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmPaparWCF {

    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPaparWCF/AS_ApplyUpdatesResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPaparWCF/AS_GetRecordsResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPaparWCF/AS_DataRequestResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	object AS_DataRequest(string ProviderName, object[] Data);

    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPaparWCF/AS_GetProviderNamesResponse")]
    	object AS_GetProviderNames();
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPaparWCF/AS_GetParamsResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	object AS_GetParams(string ProviderName, ref object OwnerData);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPaparWCF/AS_RowRequestResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/AS_Execute", ReplyAction="http://kactus/IKNmPaparWCF/AS_ExecuteResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPaparWCF/ProgramLoginResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/Generic", ReplyAction="http://kactus/IKNmPaparWCF/GenericResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	int Generic(object[] pDataIN, out object[] pDataOUT);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPaparWCF/BuscarFechaServidorResponse")]
    	System.DateTime BuscarFechaServidor();
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPaparWCF/ActualizarSalidasResponse")]
    	void ActualizarSalidas(string pStCodProg);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPaparWCF/BuscarPathProgramaArregloResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPaparWCF/GenerarRMTResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	int GenerarRMT(object[] pDataIN);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPaparWCF/AsignaEmpresaResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	void AsignaEmpresa(object[] pDataIN);
    	
    	[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaparWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPaparWCF/EjecutarSQLResponse")]
    	[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    	int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
