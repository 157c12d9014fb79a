// Stand-in for NetPayConnect.Response, the answer of the NetPay pin pad (PAX A910S) to a sale, a cancellation or a
// reprint. EvveRix.NetPay hands it to its host as JSON, so it carries what the Operator's getters return.
namespace NetPayConnect
{
    public class Response
    {
        public string ResponseCode { get; set; }
        public string Message { get; set; }
        public string TransType { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public string AuthCode { get; set; }
        public string OrderId { get; set; }
        public string TransDate { get; set; }
        public string Amount { get; set; }
        public string TipAmount { get; set; }
        public string TipLessAmount { get; set; }
        public string Promotion { get; set; }
        public string FolioNumber { get; set; }
        public string TerminalId { get; set; }
        public string StoreId { get; set; }

        internal Response Copia()
        {
            return (Response)MemberwiseClone();
        }
    }
}
