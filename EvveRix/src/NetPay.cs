/*
 * Drives a card-payment terminal on a serial COM port from a COM-visible class. Each public
 * operation finds the port (from the PuertoNetPay setting or a WMI scan), sets up the shared
 * Operator connector, sends a sale, cancellation or reprint, and then polls the connector until a
 * response with a non-empty response code arrives or a time limit passes. A handled response is
 * written to a text log and copied into the public result fields. Unless the operation type is
 * "4", it is also sent as clsGuarda JSON to a WCF service through BriraRiaClient. The private
 * field tipo carries the operation type to the response handlers, so each operation sets it before
 * polling. Espera and the timer go through getResponseData, while Venta and RecuperacionVenta go
 * through EsperarRespuesta and ProcesarRespuesta.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using NetPayConnect;
using EvveRix.WServicio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using EvveRix.json;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using Timer = System.Timers.Timer;

namespace EvveRix
{
    /// <summary>
    /// AutoDual exposes the public methods and the public fields below to COM clients, which read
    /// the fields as the operation's results.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class NetPay
    {
        #region "Variables"
        #region "Internas"
        /// <summary>
        /// Venta and Venta_ replace this with a new Operator before each sale, while Cancelar,
        /// ReImpresion and RecuperacionVenta reuse whatever instance is current.
        /// </summary>
        private Operator connectorPAX = new Operator();
        /// <summary>
        /// One-second timer whose ticks call getResponseData; only Inicio arms it, and
        /// getResponseData disables it once a response has been handled.
        /// </summary>
        private Timer timer = new Timer(1000);
        private string jsons = "";
        private bool continuar = true;
        /// <summary>
        /// Result fields are not cleared when an operation starts, so after a timeout or an early
        /// error they still hold the previous transaction's values.
        /// </summary>
        public string estatus = "";
        /// <summary>
        /// Holds either the connector's message for the last response or the message of an
        /// exception caught by a public operation.
        /// </summary>
        public string mensajeDelEstatus = "";
        public string Fecha = "";
        public string numeroTarjeta = "";
        public string folioEnvio = "";
        public string tipoTarjeta = "";
        /// <summary>
        /// In getResponseData, "A" gives 1 and "V" gives 2, and other values leave it unchanged; in
        /// ProcesarRespuesta, anything other than "A" gives 2.
        /// </summary>
        public int tipoTransaccion = 0;
        public string tipoTransaccionM = "";
        public string codigoAutorizacion = "";
        public string referencia = "";
        public string idSolicitud = "";
        public string importe_C = "";
        public string terminal = "";
        public string idReferencia = "";
        public string id_cliente = "";
        public string propina = "0";
        public bool transaccionExitosa = false;
        public byte tipoEntrada = 0;
        public bool estatusGuarda = false;
        /// <summary>
        /// Operation code set by each public method before polling: "1" sale, "2" cancellation, "3"
        /// reprint, "4" sale recovery; both response paths branch on it.
        /// </summary>
        private string tipo = "";
        private int i = 0;
        /// <summary>
        /// Set to true when getResponseData handles a response for any type other than "3".
        /// </summary>
        private bool intento = false;
        private int num = 0;
        /// <summary>
        /// Folder path passed in by the caller, or taken from the Ruta property of the sale JSON.
        /// </summary>
        internal string ruta_;
        #endregion
        #endregion
        #region "Privadas"

        /// <summary>
        /// The return value is discarded here, so a timer-driven poll reports only through the
        /// fields.
        /// </summary>
        private void Timer_Tick(Object sender, ElapsedEventArgs e)
        {
            getResponseData();
        }
        /// <summary>
        /// Polls the connector once. It returns "" when nothing with a response code has arrived,
        /// which keeps Espera looping; "1" for a reprint; the posted clsGuarda JSON for types "1"
        /// and "2"; and "" for type "4" even after the fields were filled.
        /// </summary>
        private string getResponseData()
        {
            string regreso = "";
            // Pulls pending device data into the connector before its getters are queried.
            connectorPAX.ReceiveData();
            if (connectorPAX.getResponse() != null && !string.IsNullOrEmpty(connectorPAX.getResponseCode()))
            {
                string jsonresponse = JsonConvert.SerializeObject(connectorPAX.getResponse(), Formatting.Indented);
                CrearTxtUnico(jsonresponse, "Respuesta");
                // A reprint only signals completion; no result field changes and nothing is
                // posted.
                if (tipo == "3")
                {
                    regreso = "1";
                }
                else
                {
                    if(tipo != "3"){
                        intento = true;
                        // Only "D" and "C" are mapped, so any other card type leaves tipoTarjeta
                        // at its earlier value.
                        switch (connectorPAX.getCardType()){
                            case "D":
                                tipoTarjeta = "2";
                                break;
                            case "C":
                                tipoTarjeta = "1";
                                break;
                        }
                        switch (connectorPAX.getTransType()){
                            case "A":
                                tipoTransaccion = 1;
                                break;
                            case "V":
                                tipoTransaccion = 2;
                                break;
                        }
                        tipoEntrada = 1;
                        mensajeDelEstatus = connectorPAX.getMessage();
                        // Codes "00" and "13" both count as approved. Any other code clears the
                        // card, terminal and reference fields, sets DENEGADO, and takes the amount
                        // from getAmount instead of getTipLessAmount.
                        if (connectorPAX.getResponseCode().ToString() == "00" || connectorPAX.getResponseCode().ToString() == "13"){
                            numeroTarjeta = connectorPAX.getCardNumber();
                            Fecha = connectorPAX.getTransDate();
                            // Keeps the text before the first dot, e.g. "10:15:30.250" becomes
                            // "10:15:30"; a dot at position 0 leaves an empty string here, unlike
                            // LimpiarFecha.
                            if (!string.IsNullOrEmpty(Fecha) && Fecha.IndexOf('.') >= 0){
                                Fecha = Fecha.Substring(0, Fecha.IndexOf('.'));
                            }
                            importe_C = connectorPAX.getTipLessAmount();
                            terminal = connectorPAX.getTerminalId();
                            idReferencia = connectorPAX.getOrderId();
                            codigoAutorizacion = connectorPAX.getAuthCode();
                            transaccionExitosa = true;
                        }else{
                            codigoAutorizacion = "DENEGADO";
                            transaccionExitosa = false;
                            numeroTarjeta = "";
                            terminal = "";
                            idReferencia = "";
                            importe_C = connectorPAX.getAmount();
                        }
                        tipoTransaccionM = connectorPAX.getPromotion();                        
                        String resumen =    "Número de Tarjeta: " + numeroTarjeta + "\n" +
                                            "Fecha: " + Fecha + "\n" +
                                            "Importe: " + importe_C + "\n" +
                                            "Terminal: " + terminal + "\n" +
                                            "ID Referencia: " + idReferencia + "\n" +
                                            "Código de Autorización: " + codigoAutorizacion + "\n" +
                                            string.Format("Transacción Exitosa: {0}\n", transaccionExitosa) +
                                            "Tipo de Transacción (Promoción): " + tipoTransaccionM;
                        // Type "4" only fills the fields; no movement is posted.
                        if (tipo != "4"){ 
                            // Three-minute open, close, send and receive timeouts for the service
                            // call.
                            BasicHttpBinding binding = new BasicHttpBinding();
                            binding.OpenTimeout = new TimeSpan(0, 3, 0);
                            binding.CloseTimeout = new TimeSpan(0, 3, 0);
                            binding.SendTimeout = new TimeSpan(0, 3, 0);
                            binding.ReceiveTimeout = new TimeSpan(0, 3, 0);

                            // The endpoint comes from the UrlServicioMP app setting, falling back
                            // to a built-in address when the setting is absent.
                            EndpointAddress endpointAddress = new EndpointAddress(System.Configuration.ConfigurationManager.AppSettings["UrlServicioMP"] ?? "http://movimientos.example/MPTemp/ServicioMP.svc");
                            BriraRiaClient sBriraRiaClient = new BriraRiaClient(binding, endpointAddress);

                            clsGuarda cls = new clsGuarda();
                            // A sale records the terminal's tip amount, or "0" when it is empty; a
                            // cancellation records "0".
                            switch (tipo){
                                case "1":
                                    cls.PROPINA_MOVTC = String.IsNullOrEmpty(connectorPAX.getTipAmount()) ? "0" : connectorPAX.getTipAmount();
                                    break;
                                case "2":
                                    cls.PROPINA_MOVTC = "0";
                                    break;
                                case "3":
                                    cls.PROPINA_MOVTC = "0";
                                    break;
                            }                           
                            cls.TIPO_MOVTC              = tipo;                                            
                            cls.TIPO_TARJETA            = tipoTarjeta;
                            // Fields that the terminal response does not supply are filled with
                            // fixed "0" or "" values.
                            cls.TIPO_ENTRADA            = "0";
                            cls.CODIGO_CAJA              = "0";
                            cls.NUM_TARJETA             = numeroTarjeta;
                            cls.REFER_MOVT              = "0";
                            cls.FECHAHORA_TC            = Fecha;
                            // FECHA_MOVTC and HORA_MOVTC come from the local clock at posting
                            // time, while FECHAHORA_TC is the terminal's trimmed date.
                            cls.FECHA_MOVTC             = DateTime.Now.ToString("yyyy-MM-dd");
                            cls.HORA_MOVTC              = DateTime.Now.ToString("HH:mm:ss");
                            cls.AUTORIZ_MOVTC           = "";
                            cls.REFER_PS                = "";
                            cls.IMPORTE_MOVTC           = importe_C;
                            cls.CARGO_MOVTC             = "0";
                            cls.RENGLON_MOVCAJ          = "0";
                            cls.ID_CLIENTE              = connectorPAX.getStoreId();
                            // A null promotion or folio number is sent as "0".
                            cls.COD_TCPROMO             = connectorPAX.getPromotion() != null ? connectorPAX.getPromotion() : "0";
                            cls.APROBACION_MOV          = codigoAutorizacion;
                            cls.NUM_TERMINAL            = terminal;
                            cls.ID_PROVEEDOR            = "14";
                            cls.NUM_TRANSAC             = connectorPAX.getFolioNumber() != null ? connectorPAX.getFolioNumber() : "0";
                            cls.DETALLES_MOVTC          = idReferencia;

                            String jsonGuardaMovimientos = JsonConvert.SerializeObject(cls, Formatting.Indented);
                            // There is no try here, so a service failure propagates up to the
                            // public operation's catch, which stores only its message; the timer
                            // and continuar lines below are then skipped.
                            sBriraRiaClient.GuardaMovimientos(jsonGuardaMovimientos);
                            regreso = jsonGuardaMovimientos;
                        }
                    }
                }
                // Reached only after a response was handled; while polling finds nothing, the
                // timer keeps running and continuar keeps its value.
                timer.Enabled = false;
                continuar = false;
            }
            return regreso;
        }

        private void iniciaVar()
        {
        }
        /// <summary>
        /// Esta operacion busca el puerto donde esta la PAX
        /// </summary>
        /// <returns>COM(puerto_pax)</returns>
        public string BuscarPuerto()
        {
            // Delegates to the connector's own port search, independently of BuscarDispositivoYCOM
            // and the PuertoNetPay setting.
            return  connectorPAX.findPortByDescription();
        }

        /// <summary>
        /// Esta operacion devuelve la version de la dll
        /// </summary>
        /// <returns>Version dll</returns>
        public string Version()
        {
            return connectorPAX.Version();
        }
        /// <summary>
        /// Esta operacion es para cancelar un proceso que realice previamente
        /// </summary>
        /// <param name="orderId">ID de la transaccion</param>
        /// <param name="ruta">Ruta de la carpeta</param>
        /// <returns>String vacio</returns>
        public string Cancelar(string orderId, string ruta)
        {
            // The log is written before the port lookup and outside the try, so it is created even
            // when no terminal is found, and a logging failure escapes to the caller.
            CrearTxtUnico(orderId, "Cancelacion");
            // An empty result means no port was found; a message box is shown and nothing is sent.
            string puerto = BuscarDispositivoYCOM("A910S");
            if (puerto.Length > 0){
                ruta_ = ruta;
                try
                {
                    tipo = "2";
                    connectorPAX.SetCustomeCOMM(puerto);
                    connectorPAX.setDisablePrintAnimation(false);
                    connectorPAX.sendCancel(orderId);
                    // Blocks the calling thread for up to 45 s; with tipo "2", a response is
                    // posted as a movement.
                    Espera();
                }
                catch (System.Exception ex)
                {
                    mensajeDelEstatus = ex.Message;
                }
            }else{
                escribteLog("Terminal no encontrada.");
            }
            return "";
        }

        /// <summary>
        /// Esta operacion es para hacer una copia del ticket anterior
        /// </summary>
        /// <param name="orderId">ID de la transaccion</param>
        /// <param name="ruta">Ruta de la carpeta</param>
        /// <returns>String vacio</returns>
        public string ReImpresion(string orderId, string ruta, string folio)
        {
            CrearTxtUnico(orderId, "Reimpresion");
            string puerto = BuscarDispositivoYCOM("A910S");
            if (puerto.Length > 0){
                ruta_ = ruta;
                try
                {
                    tipo = "3";
                    connectorPAX.SetCustomeCOMM(puerto);
                    // Reprints by order id when one is given, otherwise by folio, passing an empty
                    // string for the other argument; a null orderId throws here and ends up in
                    // mensajeDelEstatus.
                    if (orderId.Length > 0){
                        connectorPAX.sendPrint(orderId, "");
                    }else{
                        connectorPAX.sendPrint("", folio);
                    }
                    // With tipo "3", getResponseData returns "1" as soon as any response arrives,
                    // which ends the wait.
                    Espera();
                }
                catch (System.Exception ex)
                {
                    mensajeDelEstatus = ex.Message;
                }
            }else{
                escribteLog("Terminal no encontrada.");
            }
            return "";
        }

        /// <summary>
        /// Re-requests the ticket for an order with tipo "4" and reads the response into the result
        /// fields without posting or logging the request. It always returns "", and no error is
        /// reported when no response arrives within 45 s.
        /// </summary>
        public string RecuperacionVenta(string orderId, string ruta)
        {
            string puerto = BuscarDispositivoYCOM("A910S");
            if (puerto.Length >0){
                ruta_ = ruta;
                try
                {
                    connectorPAX.SetCustomeCOMM(puerto);
                    tipo = "4";
                    connectorPAX.setDisablePrintAnimation(true);
                    connectorPAX.sendPrint(orderId, "");
                    Response response = EsperarRespuesta(45000);
                    if (response != null) ProcesarRespuesta(response);
                }
                catch (Exception ex)
                {
                    mensajeDelEstatus =  ex.Message;
                }
            }else{
                escribteLog("Terminal no encontrada.");
            }
            return "";
        }

        /// <summary>
        /// Esta operacion es para hacer un cargo 
        /// </summary>
        /// <param name="json">Datos para hacer la transaccion</param>
        public void Venta_(string json)
        {
            // Sale variant that waits through Espera for up to 45 s and reports only through the
            // fields. Unlike Venta, it shows a message box when no terminal is found and copies
            // Folio into folioEnvio and referencia.
            CrearTxtUnico(json, "Venta");
            connectorPAX = new Operator();
            // The wait cursor is reset at the end, but clsEnvio parsing runs outside the try, so
            // malformed JSON propagates to the caller before that reset.
            Cursor.Current = Cursors.WaitCursor;
            string puerto = BuscarDispositivoYCOM("A910S");
            if (puerto.Length > 0){
                connectorPAX = new Operator();
                tipo = "1";
                clsEnvio envio = new clsEnvio(json);
                ruta_ = envio.Ruta;
                try
                {
                    connectorPAX.SetCustomeCOMM(puerto);
                    connectorPAX.SetAmount(envio.Total);
                    connectorPAX.SetTip(envio.Propina);
                    folioEnvio = envio.Folio;
                    referencia = envio.Folio;
                    connectorPAX.SetFolio(envio.Folio);
                    connectorPAX.SetMSI(envio.MesesSin);
                    connectorPAX.setDisablePrintAnimation(false);
                    connectorPAX.sendData();
                    Espera();
                }
                catch (System.Exception ex)
                {
                    mensajeDelEstatus = ex.Message;                                                            
                }
            }else{
                escribteLog("Terminal no encontrada.");
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Returns the logged response JSON for both approved and declined sales, so callers must
        /// check transaccionExitosa. It returns null on a missing port, a timeout or any exception,
        /// with the reason in mensajeDelEstatus.
        /// </summary>
        public string Venta(string json)
        {
            try{
                CrearTxtUnico(json, "Venta");
                connectorPAX = new Operator();
                string puerto = BuscarDispositivoYCOM("A910S");
                // A missing port throws here and becomes a null return rather than a message box.
                if(String.IsNullOrEmpty(puerto)){
                        throw new Exception("Terminal no encontrada");
                }
                tipo = "1";
                clsEnvio envio = new clsEnvio(json);
                ruta_ = envio.Ruta;
                connectorPAX.SetCustomeCOMM(puerto);
                connectorPAX.SetAmount(envio.Total);
                connectorPAX.SetTip(envio.Propina);
                connectorPAX.SetFolio(envio.Folio);
                connectorPAX.SetMSI(envio.MesesSin);
                connectorPAX.setDisablePrintAnimation(false);
                connectorPAX.sendData();
                // 270000 ms is 4.5 minutes of polling at 100 ms intervals.
                Response response = EsperarRespuesta(270000);
                if (response == null){
                    throw new Exception("Timeout: No se recibió respuesta del dispositivo");
                }
                return ProcesarRespuesta(response);
            }catch(Exception ex){
                mensajeDelEstatus = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Polls every 100 ms until a response with a non-empty code appears, returning null on
        /// timeout. Only sleep time is counted, so time spent inside ReceiveData lengthens the real
        /// wait; e.g. 45000 allows up to 450 polls.
        /// </summary>
        private Response EsperarRespuesta(int timeoutMs){
            int elapsed = 0;
            int pollingInterval = 100;
            while(elapsed < timeoutMs){
                connectorPAX.ReceiveData();
                Response response = connectorPAX.getResponse();
                if (response != null && !string.IsNullOrEmpty(connectorPAX.getResponseCode())){
                    return response;
                }
                Thread.Sleep(pollingInterval);
                elapsed += pollingInterval;
            }
            return null;
        }
        /// <summary>
        /// Same mapping as getResponseData, except that any card type other than "D" becomes "1"
        /// and any transaction type other than "A" becomes 2. It posts through GuardarMovimiento
        /// unless tipo is "4" and returns the logged JSON.
        /// </summary>
        private string ProcesarRespuesta(Response response){
            string jsonResponse = JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.Indented);
            CrearTxtUnico(jsonResponse, "Respuesta");
            mensajeDelEstatus = connectorPAX.getMessage();
            tipoTarjeta = connectorPAX.getCardType() == "D" ? "2" : "1";
            tipoTransaccion = connectorPAX.getTransType() == "A" ? 1 : 2;
            tipoEntrada = 1;
            // The null-conditional makes a null code compare unequal, so it falls into the
            // declined branch.
            string responseCode = connectorPAX.getResponseCode()?.ToString();
            if (responseCode == "00" || responseCode == "13"){
                numeroTarjeta = connectorPAX.getCardNumber();
                Fecha = LimpiarFecha(connectorPAX.getTransDate());                
                importe_C = connectorPAX.getTipLessAmount();
                terminal = connectorPAX.getTerminalId();
                idReferencia = connectorPAX.getOrderId();
                codigoAutorizacion = connectorPAX.getAuthCode();
                transaccionExitosa = true;
            }else{
                codigoAutorizacion = "DENEGADO";
                transaccionExitosa = false;
                numeroTarjeta = "";
                terminal = "";
                idReferencia = "";
                importe_C = connectorPAX.getAmount();
            }
            tipoTransaccionM = connectorPAX.getPromotion() ?? "0";
            if (tipo != "4"){
                GuardarMovimiento();
            }
            return jsonResponse;
        }
        /// <summary>
        /// E.g. "10:15:30.250" becomes "10:15:30". Null or empty gives "", and a string with no dot
        /// or a dot at index 0 is returned unchanged.
        /// </summary>
        private string LimpiarFecha(string fecha){
            if (string.IsNullOrEmpty(fecha)) return "";
            int dotIndex = fecha.IndexOf('.');
            return dotIndex > 0 ? fecha.Substring(0, dotIndex) : fecha;
        }
        /// <summary>
        /// Builds the same record as getResponseData, but with CARGO_MOVTC "0.0000" and the tip
        /// from ObtenerPropina. Exceptions from the service call are caught and discarded, so
        /// ProcesarRespuesta still returns its JSON when the post fails.
        /// </summary>
        private void GuardarMovimiento(){
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.OpenTimeout = TimeSpan.FromMinutes(3);
            binding.CloseTimeout = TimeSpan.FromMinutes(3);
            binding.SendTimeout = TimeSpan.FromMinutes(3);
            binding.ReceiveTimeout = TimeSpan.FromMinutes(3);                
            var endpointAddress = new EndpointAddress(System.Configuration.ConfigurationManager.AppSettings["UrlServicioMP"] ?? "http://movimientos.example/MPTemp/ServicioMP.svc");
            var servicioClient = new BriraRiaClient(binding, endpointAddress);                
            var guardaMovimientos = new clsGuarda{
                        TIPO_MOVTC = tipo,
                        TIPO_TARJETA = tipoTarjeta,
                        NUM_TARJETA = numeroTarjeta,
                        FECHAHORA_TC = Fecha,
                        IMPORTE_MOVTC = importe_C,
                        APROBACION_MOV = codigoAutorizacion,
                        NUM_TERMINAL = terminal,
                        DETALLES_MOVTC = idReferencia,
                        ID_CLIENTE = connectorPAX.getStoreId(),
                        COD_TCPROMO = connectorPAX.getPromotion() ?? "0",
                        NUM_TRANSAC = connectorPAX.getFolioNumber() ?? "0",
                        ID_PROVEEDOR = "14",
                        FECHA_MOVTC = DateTime.Now.ToString("yyyy-MM-dd"),
                        HORA_MOVTC = DateTime.Now.ToString("HH:mm:ss"),
                        PROPINA_MOVTC = ObtenerPropina(),
                        TIPO_ENTRADA = "0",
                        CODIGO_CAJA = "0",
                        REFER_MOVT = "0",
                        AUTORIZ_MOVTC = "",
                        REFER_PS = "",
                        RENGLON_MOVCAJ = "0",
                        CARGO_MOVTC = "0.0000"
                    };                                        
            string jsonGuardaMovimientos = JsonConvert.SerializeObject(guardaMovimientos, Formatting.Indented);                
            try{                    
                servicioClient.GuardaMovimientos(jsonGuardaMovimientos);
            }catch (Exception){
            }
        }
        /// <summary>
        /// Only a sale (tipo "1") records a tip; an empty tip or any other type gives "0".
        /// </summary>
        private string ObtenerPropina(){
            if (tipo == "1"){
                return !string.IsNullOrEmpty(connectorPAX.getTipAmount()) ? connectorPAX.getTipAmount() : "0";
            }
            return "0";
        }

        /// <summary>
        /// Esta operacion espera la respuesta de la terminal hasta un maximo de 45 segundos
        /// </summary>
        private void Espera()
        {
            // getResponseData is evaluated before the time check, so it runs at 0, 500, … 45000
            // ms, which is 91 polls, and the loop stops early on any non-empty result.
            int tiempoMaximo = 45000;
            int tiempoTranscurrido = 0;
            int intervaloVerificacion = 500;
            while (getResponseData() == "" && tiempoTranscurrido < tiempoMaximo){
                Thread.Sleep(intervaloVerificacion);
                tiempoTranscurrido += intervaloVerificacion;
            }
        }
        /// <summary>
        /// Each call attaches Timer_Tick again, so repeated calls make every tick poll more than
        /// once.
        /// </summary>
        private void Inicio()
        {
            continuar = true;
            timer.Elapsed += new ElapsedEventHandler(Timer_Tick);
            timer.AutoReset = true;
            timer.Enabled = true;
        }
        /// <summary>
        /// Esta operacion muestra un mensaje en pantalla
        /// </summary>
        /// <param name="mensaje">Mensaje del error</param>
        public void escribteLog(string mensaje)
        {
            // Shows a modal message box that blocks the caller until the user closes it.
            System.Windows.Forms.MessageBox.Show(mensaje);
        }
        /// <summary>
        /// Esta operacion obtenerme la terminal que esta conectada a mi equipo 
        /// </summary>
        /// <param name="nombreBuscado">Nombre de la terminal buscada</param>
        /// <returns>El puerto COM de mi terminal</returns>
        public string BuscarDispositivoYCOM(string nombreBuscado)
        {
            string res = string.Empty;
            string puertoConfigurado = System.Configuration.ConfigurationManager.AppSettings["PuertoNetPay"];
            if (!string.IsNullOrEmpty(puertoConfigurado)) return puertoConfigurado; // sin WMI (fuera de Windows) el puerto lo da el .config
            List<(string com, int prioridad)> candidatos = new List<(string, int)>();
            using (var searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_PnPEntity WHERE Caption LIKE '%(COM%'"))
            {
                foreach (ManagementObject device in searcher.Get())
                {
                    string name = device["Caption"]?.ToString() ?? "";
                    string deviceID = device["DeviceID"]?.ToString() ?? "";
                    // Only devices whose DeviceID contains this fixed id become candidates.
                    if (deviceID.Contains("VID_2FB8"))
                    {
                        // Takes the text between the last "(COM" and the last ")", so "USB Serial
                        // Device (COM7)" yields "COM7"; if either is missing, the port is "".
                        int start = name.LastIndexOf("(COM");
                        int end = name.LastIndexOf(")");
                        string comPort = (start != -1 && end != -1)
                            ? name.Substring(start + 1, end - start - 1)  // "COM7"
                            : "";
                        // Lower wins: MI_02 gives 1, MI_00 gives 2, and any other interface gives
                        // 10; "Daemon" or "SDT" in the caption adds 50 each, so an MI_00 entry
                        // named SDT (52) loses to a plain other interface (10).
                        int prioridad = 100;
                        if (deviceID.Contains("MI_02"))
                        {
                            prioridad = 1;  
                        }
                        else if (deviceID.Contains("MI_00"))
                        {
                            prioridad = 2;
                        }
                        else
                        {
                            prioridad = 10;
                        }
                        if (name.IndexOf("Daemon", StringComparison.OrdinalIgnoreCase) >= 0)
                            prioridad += 50;
                        if (name.IndexOf("SDT", StringComparison.OrdinalIgnoreCase) >= 0)
                            prioridad += 50;
                        candidatos.Add((comPort, prioridad));
                    }
                }
            }
            // OrderBy is stable, so ties keep WMI enumeration order; with no candidates, the
            // default tuple has a null com and "" is returned.
            var mejor = candidatos
                .OrderBy(c => c.prioridad)
                .FirstOrDefault();
            if (!string.IsNullOrEmpty(mejor.com))
            {
                res = mejor.com;
                return mejor.com;
            }
            return "";
        }
        /// <summary>
        /// Accepts only digits after COM, e.g. "Port (COM12)" gives "COM12"; returns null when
        /// there is no match.
        /// </summary>
        private string ExtraerPuertoCOM(string name)
        {
            Match match = Regex.Match(name, @"\(COM(\d+)\)");
            return match.Success ? "COM" + match.Groups[1].Value : null;
        }
        /// <summary>
        /// Returns the first VID_…&amp;PID_… match, ignoring case, e.g.
        /// "USB\VID_ABCD&amp;PID_1234\X" gives "VID_ABCD&amp;PID_1234", or "" when there is none.
        /// </summary>
        private string ExtraerVIDPID(string deviceID){
            var match = Regex.Match(deviceID, @"VID_[0-9A-F]+&PID_[0-9A-F]+", RegexOptions.IgnoreCase);
            return match.Success ? match.Value : "";
        }
        /// <summary>
        /// Writes one log file per call and returns its full path. A null or unrecognised operation
        /// name is filed as "general". The folder comes from CarpetaLogNetPay, else C:\Temp, and is
        /// created if missing. Any failure is rethrown as a plain Exception.
        /// </summary>
        public string CrearTxtUnico(string contenido, string tipoOperacion)
        {
            try
            {
                string tipoArchivo = tipoOperacion?.ToLower();
                if (tipoArchivo != "venta" && 
                    tipoArchivo != "cancelacion" && 
                    tipoArchivo != "reimpresion" && 
                    tipoArchivo != "respuesta")
                {
                    tipoArchivo = "general";
                }
                string directorio = System.Configuration.ConfigurationManager.AppSettings["CarpetaLogNetPay"] ?? @"C:\Temp";
                if (!Directory.Exists(directorio))
                {
                    Directory.CreateDirectory(directorio);
                }
                // Names follow "<type>_<yyyyMMdd>_<HHmmss>_<first 8 characters of a new
                // GUID>.txt", so two calls in the same second still get different names.
                string nombreArchivo = $"{tipoArchivo}_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid().ToString().Substring(0, 8)}.txt";
                string rutaCompleta = Path.Combine(directorio, nombreArchivo);
                // On a collision, a new GUID is drawn until the name is free.
                while (File.Exists(rutaCompleta))
                {
                    nombreArchivo = $"{tipoArchivo}_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid().ToString().Substring(0, 8)}.txt";
                    rutaCompleta = Path.Combine(directorio, nombreArchivo);
                }
                StringBuilder contenidoCompleto = new StringBuilder();
                contenidoCompleto.AppendLine("=====================================");
                contenidoCompleto.AppendLine("TIPO: " + tipoArchivo.ToUpper());
                contenidoCompleto.AppendLine($"FECHA: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                contenidoCompleto.AppendLine("=====================================");
                contenidoCompleto.AppendLine(contenido);
                File.WriteAllText(rutaCompleta, contenidoCompleto.ToString(), Encoding.UTF8);
                return rutaCompleta;
            }
            catch (UnauthorizedAccessException)
            {
                throw new Exception("No tienes permisos para escribir en la carpeta C:\\Temp");
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear el archivo: " + ex.Message);
            }
        }
        #endregion
        #region "Funciones"

        #endregion
    }
}
