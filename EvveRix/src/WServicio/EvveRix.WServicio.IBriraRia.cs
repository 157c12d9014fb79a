#pragma warning disable 1591

namespace EvveRix.WServicio {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Provedores", Namespace="http://schemas.datacontract.org/2004/07/")]
    public enum Provedores : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WordPay = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Prosepago = 9,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WServicio.IBriraRia")]
    public interface IBriraRia {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/ValidaWS", ReplyAction="http://tempuri.org/IBriraRia/ValidaWSResponse")]
        string ValidaWS();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/ValidaWS", ReplyAction="http://tempuri.org/IBriraRia/ValidaWSResponse")]
        System.Threading.Tasks.Task<string> ValidaWSAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaMovimiento", ReplyAction="http://tempuri.org/IBriraRia/GuardaMovimientoResponse")]
        string GuardaMovimiento(int TIPO_MOVTC, string TIPO_TARJETA, int TIPO_ENTRADA, int CODIGO_CAJA, string NUM_TARJETA, string REFER_MOVT, string FECHAHORA_TC, string FECHA_MOVTC, string HORA_MOVTC, string AUTORIZ_MOVTC, string REFER_PS, decimal IMPORTE_MOVTC, decimal CARGO_MOVTC, int RENGLON_MOVCAJ, string ID_CLIENTE, int COD_TCPROMO, string APROBACION_MOV, decimal PROPINA_MOVTC, string NUM_TERMINAL, string ID_PROVEEDO, string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaMovimiento", ReplyAction="http://tempuri.org/IBriraRia/GuardaMovimientoResponse")]
        System.Threading.Tasks.Task<string> GuardaMovimientoAsync(int TIPO_MOVTC, string TIPO_TARJETA, int TIPO_ENTRADA, int CODIGO_CAJA, string NUM_TARJETA, string REFER_MOVT, string FECHAHORA_TC, string FECHA_MOVTC, string HORA_MOVTC, string AUTORIZ_MOVTC, string REFER_PS, decimal IMPORTE_MOVTC, decimal CARGO_MOVTC, int RENGLON_MOVCAJ, string ID_CLIENTE, int COD_TCPROMO, string APROBACION_MOV, decimal PROPINA_MOVTC, string NUM_TERMINAL, string ID_PROVEEDO, string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaIdOperacion", ReplyAction="http://tempuri.org/IBriraRia/GuardaIdOperacionResponse")]
        string GuardaIdOperacion(string Id_Operacion, string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaIdOperacion", ReplyAction="http://tempuri.org/IBriraRia/GuardaIdOperacionResponse")]
        System.Threading.Tasks.Task<string> GuardaIdOperacionAsync(string Id_Operacion, string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaInvalida", ReplyAction="http://tempuri.org/IBriraRia/GuardaInvalidaResponse")]
        string GuardaInvalida(string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaInvalida", ReplyAction="http://tempuri.org/IBriraRia/GuardaInvalidaResponse")]
        System.Threading.Tasks.Task<string> GuardaInvalidaAsync(string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaFolio", ReplyAction="http://tempuri.org/IBriraRia/GuardaFolioResponse")]
        string GuardaFolio(int TIPO_MOVTC, string TIPO_TARJETA, int TIPO_ENTRADA, int CODIGO_CAJA, string NUM_TARJETA, string REFER_MOVT, string FECHAHORA_TC, string FECHA_MOVTC, string HORA_MOVTC, string AUTORIZ_MOVTC, string REFER_PS, decimal IMPORTE_MOVTC, decimal CARGO_MOVTC, int RENGLON_MOVCAJ, string ID_CLIENTE, int COD_TCPROMO, string APROBACION_MOV, decimal PROPINA_MOVTC, string NUM_TERMINAL, string ID_PROVEEDOR, string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaFolio", ReplyAction="http://tempuri.org/IBriraRia/GuardaFolioResponse")]
        System.Threading.Tasks.Task<string> GuardaFolioAsync(int TIPO_MOVTC, string TIPO_TARJETA, int TIPO_ENTRADA, int CODIGO_CAJA, string NUM_TARJETA, string REFER_MOVT, string FECHAHORA_TC, string FECHA_MOVTC, string HORA_MOVTC, string AUTORIZ_MOVTC, string REFER_PS, decimal IMPORTE_MOVTC, decimal CARGO_MOVTC, int RENGLON_MOVCAJ, string ID_CLIENTE, int COD_TCPROMO, string APROBACION_MOV, decimal PROPINA_MOVTC, string NUM_TERMINAL, string ID_PROVEEDOR, string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaMov", ReplyAction="http://tempuri.org/IBriraRia/GuardaMovResponse")]
        string GuardaMov(int TIPO_MOVTC, string TIPO_TARJETA, int TIPO_ENTRADA, int CODIGO_CAJA, string NUM_TARJETA, string REFER_MOVT, string FECHAHORA_TC, string FECHA_MOVTC, string HORA_MOVTC, string AUTORIZ_MOVTC, string REFER_PS, decimal IMPORTE_MOVTC, decimal CARGO_MOVTC, int RENGLON_MOVCAJ, string ID_CLIENTE, int COD_TCPROMO, string APROBACION_MOV, decimal PROPINA_MOVTC, string NUM_TERMINAL, string ID_PROVEEDOR, string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaMov", ReplyAction="http://tempuri.org/IBriraRia/GuardaMovResponse")]
        System.Threading.Tasks.Task<string> GuardaMovAsync(int TIPO_MOVTC, string TIPO_TARJETA, int TIPO_ENTRADA, int CODIGO_CAJA, string NUM_TARJETA, string REFER_MOVT, string FECHAHORA_TC, string FECHA_MOVTC, string HORA_MOVTC, string AUTORIZ_MOVTC, string REFER_PS, decimal IMPORTE_MOVTC, decimal CARGO_MOVTC, int RENGLON_MOVCAJ, string ID_CLIENTE, int COD_TCPROMO, string APROBACION_MOV, decimal PROPINA_MOVTC, string NUM_TERMINAL, string ID_PROVEEDOR, string NUM_TRANSAC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/DatosTerminal", ReplyAction="http://tempuri.org/IBriraRia/DatosTerminalResponse")]
        string DatosTerminal(string terminal);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/DatosTerminal", ReplyAction="http://tempuri.org/IBriraRia/DatosTerminalResponse")]
        System.Threading.Tasks.Task<string> DatosTerminalAsync(string terminal);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/PermiteMediosPago", ReplyAction="http://tempuri.org/IBriraRia/PermiteMediosPagoResponse")]
        string PermiteMediosPago(string usuario, string clave, Provedores lista);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/PermiteMediosPago", ReplyAction="http://tempuri.org/IBriraRia/PermiteMediosPagoResponse")]
        System.Threading.Tasks.Task<string> PermiteMediosPagoAsync(string usuario, string clave, Provedores lista);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/BuscaDatosTransaccion", ReplyAction="http://tempuri.org/IBriraRia/BuscaDatosTransaccionResponse")]
        string BuscaDatosTransaccion(string orderId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/BuscaDatosTransaccion", ReplyAction="http://tempuri.org/IBriraRia/BuscaDatosTransaccionResponse")]
        System.Threading.Tasks.Task<string> BuscaDatosTransaccionAsync(string orderId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/Autenticacion", ReplyAction="http://tempuri.org/IBriraRia/AutenticacionResponse")]
        string Autenticacion(string Usuario, string Password, string ClientId, string SerialPos, string PubKeyModule, string PubKeyExponent, string Stan);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/Autenticacion", ReplyAction="http://tempuri.org/IBriraRia/AutenticacionResponse")]
        System.Threading.Tasks.Task<string> AutenticacionAsync(string Usuario, string Password, string ClientId, string SerialPos, string PubKeyModule, string PubKeyExponent, string Stan);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/CambioPassword", ReplyAction="http://tempuri.org/IBriraRia/CambioPasswordResponse")]
        string CambioPassword(string Usuario, string Password, string ClientId, string SerialPos, string PubKeyModule, string PubKeyExponent, string Stan, string newPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/CambioPassword", ReplyAction="http://tempuri.org/IBriraRia/CambioPasswordResponse")]
        System.Threading.Tasks.Task<string> CambioPasswordAsync(string Usuario, string Password, string ClientId, string SerialPos, string PubKeyModule, string PubKeyExponent, string Stan, string newPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/Venta", ReplyAction="http://tempuri.org/IBriraRia/VentaResponse")]
        string Venta(string Usuario, string Password, string ClientId, string SerialPos, string PubKeyModule, string PubKeyExponent, string Stan, string NumeroCuenta, string NombreTarjetabiente, string FechaExpiracion, string Track1, string Track2, string CVV, string monto, string tipoEntrada, string KSN, string PacketEncryptedTrack, string PAN, string EMVTLVData, string Dato1, string Dato2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/Venta", ReplyAction="http://tempuri.org/IBriraRia/VentaResponse")]
        System.Threading.Tasks.Task<string> VentaAsync(string Usuario, string Password, string ClientId, string SerialPos, string PubKeyModule, string PubKeyExponent, string Stan, string NumeroCuenta, string NombreTarjetabiente, string FechaExpiracion, string Track1, string Track2, string CVV, string monto, string tipoEntrada, string KSN, string PacketEncryptedTrack, string PAN, string EMVTLVData, string Dato1, string Dato2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaMovimientos", ReplyAction="http://tempuri.org/IBriraRia/GuardaMovimientosResponse")]
        string GuardaMovimientos(string terminal);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBriraRia/GuardaMovimientos", ReplyAction="http://tempuri.org/IBriraRia/GuardaMovimientosResponse")]
        System.Threading.Tasks.Task<string> GuardaMovimientosAsync(string terminal);
    }
}

#pragma warning restore 1591
