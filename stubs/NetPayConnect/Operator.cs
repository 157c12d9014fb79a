// Stand-in for NetPayConnect.Operator, the NetPay SDK that drives the PAX A910S pin pad over its COM port.
// There is no pin pad here: this class plays the device. It answers from what it was sent:
// - a sale (SetAmount/SetTip/SetFolio/SetMSI, sendData) is approved with code "00", except when the amount's cents
//   are 05: then the card is declined with code "05". Months without interest (SetMSI > 0) take a credit card,
//   other sales a debit card. Each approved sale gets its own order ID and authorization code.
// - a cancellation (sendCancel) voids an approved sale of this device (TransType "V"); an unknown or already
//   voided order is refused.
// - a reprint (sendPrint) answers again with the sale found by order ID or, when that is "", by folio.
// The answer is ready at the next ReceiveData(). The device is attached at the port that the host's appSettings
// key "PuertoNetPay" names (the one EvveRix.NetPay is also given).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;

namespace NetPayConnect
{
    public class Operator
    {
        // The sales the device made, by order ID (the terminal keeps its batch while the process lives).
        private static readonly Dictionary<string, Response> lote = new Dictionary<string, Response>();
        private static readonly HashSet<string> canceladas = new HashSet<string>();
        private static readonly Random azar = new Random();

        private string puerto = "";
        private double monto;
        private double propina;
        private string folio = "";
        private int meses;
        private Response pendiente;
        private Response respuesta;

        public string Version()
        {
            return typeof(Operator).Assembly.GetName().Version + " (stand-in)";
        }

        public string findPortByDescription()
        {
            return ConfigurationManager.AppSettings["PuertoNetPay"] ?? "";
        }

        public void SetCustomeCOMM(string port) { puerto = port; }
        public void SetAmount(double amount) { monto = amount; }
        public void SetTip(double tip) { propina = tip; }
        public void SetFolio(string folioNumber) { folio = folioNumber ?? ""; }
        public void SetMSI(int months) { meses = months; }
        public void setDisablePrintAnimation(bool disable) { } // no screen here to animate the printing on

        public void sendData()
        {
            respuesta = null;
            long centavos = (long)Math.Round(monto * 100) % 100;
            Response r = new Response
            {
                TransType = "A",
                CardType = meses > 0 ? "C" : "D",
                CardNumber = meses > 0 ? "411111******1111" : "557910******0005",
                TransDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                Amount = Importe(monto + propina),
                TipAmount = Importe(propina),
                TipLessAmount = Importe(monto),
                Promotion = meses > 0 ? meses.ToString() : null,
                FolioNumber = folio,
                TerminalId = "A910S-" + puerto,
                StoreId = "1",
                OrderId = "",
                AuthCode = ""
            };
            if (centavos == 5)
            {
                r.ResponseCode = "05";
                r.Message = "Transacción declinada";
            }
            else
            {
                r.ResponseCode = "00";
                r.Message = "Transacción aprobada";
                r.OrderId = Guid.NewGuid().ToString("N").Substring(0, 20).ToUpper();
                lock (azar) { r.AuthCode = azar.Next(100000, 1000000).ToString(); }
                lock (lote) { lote[r.OrderId] = r.Copia(); }
            }
            pendiente = r;
        }

        public void sendCancel(string orderId)
        {
            respuesta = null;
            Response venta;
            lock (lote)
            {
                lote.TryGetValue(orderId ?? "", out venta);
                if (venta == null || !canceladas.Add(venta.OrderId))
                {
                    pendiente = new Response { ResponseCode = "25", Message = "Transacción no encontrada o ya cancelada",
                                               TransType = "V", OrderId = orderId, TerminalId = "A910S-" + puerto, StoreId = "1" };
                    return;
                }
            }
            Response r = venta.Copia();
            r.TransType = "V";
            r.ResponseCode = "00";
            r.Message = "Cancelación aprobada";
            r.TransDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            r.TipAmount = Importe(0);
            r.Amount = r.TipLessAmount;
            lock (azar) { r.AuthCode = azar.Next(100000, 1000000).ToString(); }
            pendiente = r;
        }

        public void sendPrint(string orderId, string folioNumber)
        {
            respuesta = null;
            Response venta;
            lock (lote)
            {
                venta = !string.IsNullOrEmpty(orderId)
                    ? (lote.ContainsKey(orderId) ? lote[orderId] : null)
                    : lote.Values.LastOrDefault(v => v.FolioNumber == folioNumber);
            }
            pendiente = venta != null ? venta.Copia()
                : new Response { ResponseCode = "25", Message = "Transacción no encontrada", OrderId = orderId,
                                 FolioNumber = folioNumber, TerminalId = "A910S-" + puerto, StoreId = "1" };
        }

        public void ReceiveData()
        {
            if (pendiente != null)
            {
                respuesta = pendiente;
                pendiente = null;
            }
        }

        public Response getResponse() { return respuesta; }

        public string getResponseCode() { return respuesta?.ResponseCode ?? ""; }
        public string getMessage() { return respuesta?.Message; }
        public string getTransType() { return respuesta?.TransType; }
        public string getCardType() { return respuesta?.CardType; }
        public string getCardNumber() { return respuesta?.CardNumber; }
        public string getAuthCode() { return respuesta?.AuthCode; }
        public string getOrderId() { return respuesta?.OrderId; }
        public string getTransDate() { return respuesta?.TransDate; }
        public string getAmount() { return respuesta?.Amount; }
        public string getTipAmount() { return respuesta?.TipAmount; }
        public string getTipLessAmount() { return respuesta?.TipLessAmount; }
        public string getPromotion() { return respuesta?.Promotion; }
        public string getFolioNumber() { return respuesta?.FolioNumber; }
        public string getTerminalId() { return respuesta?.TerminalId; }
        public string getStoreId() { return respuesta?.StoreId; }

        private static string Importe(double valor)
        {
            return valor.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
