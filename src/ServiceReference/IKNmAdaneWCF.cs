/*
 * Declares the WCF service contract that KNmAdane's channel calls, one operation per forwarded
 * method. The operations use object and object-array parameters so that variant data from COM
 * clients can cross the wire. Ref and out parameters travel back in the reply message, which is
 * how ErrorCount, RecsOut, OwnerData and the pDataOUT arrays reach the caller.
 */
namespace KNmAdaneBD.ServiceReference {
    using System;

    /// <summary>
    /// SessionMode.Required demands a sessionful binding. Each channel therefore has its own
    /// session, and a channel rebuilt after a failure does not carry over the previous session.
    /// ConfigurationName is the contract name that an endpoint in configuration refers to.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmAdaneWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IKNmAdaneWCF {
        
        /// <summary>
        /// Each Action is the contract namespace, interface name and operation name, and each
        /// ReplyAction adds Response. Both must match the service's contract, or messages are not
        /// dispatched to the operation. ServiceKnownType for object arrays lets parameters and
        /// results typed as object carry object arrays through the serializer.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmAdaneWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is an object array by ref here, while the COM side takes a single object;
        /// KNmAdane.AS_GetRecords wraps non-array values into an array before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmAdaneWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmAdaneWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmAdaneWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/AS_GetParams", ReplyAction="http://kactus/IKNmAdaneWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmAdaneWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/AS_Execute", ReplyAction="http://kactus/IKNmAdaneWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Returns an integer result, which KNmAdane.InicializaServer treats as a failed login when
        /// it is 1.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/ProgramLogin", ReplyAction="http://kactus/IKNmAdaneWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/Generic", ReplyAction="http://kactus/IKNmAdaneWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// Returns a DateTime, a type the serializer handles without known-type hints.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmAdaneWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmAdaneWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// pDataOUT is an out array, filled only from the service reply.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmAdaneWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/GenerarRMT", ReplyAction="http://kactus/IKNmAdaneWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmAdaneWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Like ProgramLogin, returns an integer and puts output data and an error text in out
        /// parameters; KNmAdane passes the integer to its caller unchanged.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmAdaneWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmAdaneWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
