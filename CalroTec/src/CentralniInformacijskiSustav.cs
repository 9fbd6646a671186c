/*
 * Holds a REST API address plus public and secret key strings, stored without any validation.
 */
namespace CalroTec
{
    public class CentralniInformacijskiSustav
    {
        public string WooCommerce_RestApi_Url { get; set; }
        public string WooCommerce_RestApi_PublicKey { get; set; }
        public string WooCommerce_RestApi_SecretKey { get; set; }
    }
}
