/*
 * Bundles file bytes, the Base64 SHA-256 of them and that string's Base64 HMAC, for
 * postMultipart's upload, Content-SHA256 header and Authorization value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace JalmeZo
{
    class CustomHeaderData
    {
        public byte[] binaryFile;
        public string base64Hash;
        public string hmacB64;
        internal CustomHeaderData(byte[] binaryFile, string base64Hash, string hmacB64)
        {
            this.binaryFile = binaryFile;
            this.base64Hash = base64Hash;
            this.hmacB64 = hmacB64;
        }
    }
}
