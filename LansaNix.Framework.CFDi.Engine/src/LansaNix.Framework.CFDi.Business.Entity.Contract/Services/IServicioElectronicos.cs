using System.ServiceModel;
using LansaNix.Framework.CFDi.Business.Entity.Contract.Generales;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract.Services
{
    /// <summary>
    /// The broker's one operation: the header says which job (Action) and which request schema (Version);
    /// RequestData and Result carry the job's own types (their known types are listed on OperationRequest and OperationResult).
    /// </summary>
    [ServiceContract(Namespace = EspaciosDeNombres.Servicios)]
    public interface IServicioElectronicos
    {
        [OperationContract]
        OperationResponse InvokeProcess(OperationRequest request);
    }
}
