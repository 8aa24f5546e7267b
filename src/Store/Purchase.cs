/*
 * Holds the record of a single store purchase: order and package identifiers, SKU, time and state,
 * payload, token, raw JSON, signature, store name and receipt.
 */
namespace Store
{
    public class Purchase
    {
        public string ItemType;

        public string OrderId;
        public string PackageName;
        public string Sku;
        public long PurchaseTime;
        public int PurchaseState;
        public string DeveloperPayload;

        public string Token;
        public string OriginalJson;
        public string Signature;

        public string AppstoreName;
        public string Receipt;

        public Purchase (string _param)
        {
        }
    }
}
