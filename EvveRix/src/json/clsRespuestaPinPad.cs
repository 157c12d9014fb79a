/*
 * Holder for two strings read from JSON: the string constructor copies data and idReport from a
 * temporary deserialized instance, and an empty string leaves both null.
 */
using Newtonsoft.Json;

namespace EvveRix.json
{
    class clsRespuestaPinPad
    {
        public clsRespuestaPinPad(){}
        public clsRespuestaPinPad(string json){
            if (json != ""){
                clsRespuestaPinPad data= JsonConvert.DeserializeObject<clsRespuestaPinPad>(json);
                this.data = data.data;
                this.idReport = data.idReport;
            }
        }
        public string data { get; set; }
        public string idReport { get; set; }
    }
}
