/*
 * Movement record that NetPay fills from a terminal response and serializes with Newtonsoft.Json
 * into the text sent to GuardaMovimientos. All 22 properties are strings, so amounts, dates and
 * codes travel as text, and their names become the JSON keys as written.
 */
using Newtonsoft.Json;

namespace EvveRix.json
{
    class clsGuarda
    {
        public clsGuarda() { }
        /// <summary>
        /// Rebuilds a record from JSON by deserializing into a temporary instance and copying every
        /// property; an empty string leaves them all null. NetPay builds its records with the
        /// parameterless constructor instead.
        /// </summary>
        public clsGuarda(string json)
        {
            if (json != "")
            {
                clsGuarda data = JsonConvert.DeserializeObject<clsGuarda>(json);
                this.TIPO_MOVTC = data.TIPO_MOVTC;
                this.TIPO_TARJETA = data.TIPO_TARJETA;
                this.TIPO_ENTRADA = data.TIPO_ENTRADA;
                this.CODIGO_CAJA = data.CODIGO_CAJA;
                this.NUM_TARJETA = data.NUM_TARJETA;
                this.REFER_MOVT = data.REFER_MOVT;
                this.FECHAHORA_TC = data.FECHAHORA_TC;
                this.FECHA_MOVTC = data.FECHA_MOVTC;
                this.HORA_MOVTC = data.HORA_MOVTC;
                this.AUTORIZ_MOVTC = data.AUTORIZ_MOVTC;                
                this.REFER_PS = data.REFER_PS;
                this.IMPORTE_MOVTC = data.IMPORTE_MOVTC;
                this.CARGO_MOVTC = data.CARGO_MOVTC;
                this.RENGLON_MOVCAJ = data.RENGLON_MOVCAJ;
                this.ID_CLIENTE = data.ID_CLIENTE;
                this.COD_TCPROMO = data.COD_TCPROMO;
                this.APROBACION_MOV = data.APROBACION_MOV;
                this.PROPINA_MOVTC = data.PROPINA_MOVTC;
                this.NUM_TERMINAL = data.NUM_TERMINAL;
                this.ID_PROVEEDOR = data.ID_PROVEEDOR;
                this.NUM_TRANSAC = data.NUM_TRANSAC;                
                this.DETALLES_MOVTC = data.DETALLES_MOVTC;            
            }
        }
        /// <summary>
        /// Receives NetPay's tipo, "1" for a sale and "2" for a cancellation.
        /// </summary>
        public string TIPO_MOVTC { set; get; }        
        /// <summary>
        /// "2" when the terminal's card type is "D", "1" for "C" (and, in GuardarMovimiento, for
        /// any other value).
        /// </summary>
        public string TIPO_TARJETA { set; get; }        
        public string TIPO_ENTRADA { set; get; }        
        public string CODIGO_CAJA { set; get; }        
        public string NUM_TARJETA { set; get; }       
        public string REFER_MOVT { set; get; }        
        /// <summary>
        /// The terminal's date trimmed at the first dot, unlike FECHA_MOVTC and HORA_MOVTC, which
        /// come from the local clock.
        /// </summary>
        public string FECHAHORA_TC { set; get; }        
        public string FECHA_MOVTC { set; get; }        
        public string HORA_MOVTC { set; get; }        
        public string AUTORIZ_MOVTC { set; get; }        
        public string REFER_PS { set; get; }        
        /// <summary>
        /// The tip-less amount when approved, or the full amount when declined.
        /// </summary>
        public string IMPORTE_MOVTC { set; get; }        
        /// <summary>
        /// Sent as "0" by getResponseData and as "0.0000" by GuardarMovimiento.
        /// </summary>
        public string CARGO_MOVTC { set; get; }        
        public string RENGLON_MOVCAJ { set; get; }        
        public string ID_CLIENTE { set; get; }        
        public string COD_TCPROMO { set; get; }       
        /// <summary>
        /// The terminal's authorization code, or "DENEGADO" when the response code is neither "00"
        /// nor "13".
        /// </summary>
        public string APROBACION_MOV { set; get; }        
        public string PROPINA_MOVTC { set; get; }        
        public string NUM_TERMINAL { set; get; }        
        public string ID_PROVEEDOR { set; get; }        
        public string NUM_TRANSAC { set; get; }        
        public string DETALLES_MOVTC { set; get; }        
    }
}
