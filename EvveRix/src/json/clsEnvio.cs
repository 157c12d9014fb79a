/*
 * Sale request parsed from the caller's JSON by Venta and Venta_. The string constructor
 * deserializes into a temporary instance and copies its six properties, and an empty string leaves
 * the defaults (0 amounts, null strings).
 */
using Newtonsoft.Json;

namespace EvveRix.json
{
    class clsEnvio
    {
        public clsEnvio(){}
        public clsEnvio(string json){
            if (json != ""){
                clsEnvio data= JsonConvert.DeserializeObject<clsEnvio>(json);
                Total = data.Total;
                Propina = data.Propina;
                Folio = data.Folio;
                idCliente = data.idCliente;
                MesesSin = data.MesesSin;
                Ruta = data.Ruta;
            }
        }
        public double Total { get; set; }
        public double Propina { get; set; }
        public string Folio { get; set; }
        public string idCliente { get; set; }
        public int MesesSin { get; set; }
        public string Ruta { get; set; }
    }
}
