/*
 * Builds and checks compact tokens of the form header.payload.signature. The header is a fixed
 * string and the payload is base64url of the JSON text of an xdic. The signature is base64url of
 * the hmacsha256 helper over the UTF-8 bytes of "header.payload", keyed with the UTF-8 bytes of
 * the secret. decode returns null on any shape, header or signature mismatch and otherwise the
 * parsed payload.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Json
{
    /// <summary>
    /// HMAC + SHA256
    /// jose + jsonwebtoken, base64url
    /// http://tools.ietf.org/html/draft-ietf-oauth-json-web-token-06
    /// http://jwt.io/
    /// </summary>
    public class JwtToken
    {
        /// <summary>
        /// decode compares this verbatim, so a token whose first part differs in any character is
        /// rejected.
        /// </summary>
        private static readonly string _base64header = "eyJhbGciOiJIUzI1NiJ9";


        public static string encode(g.xdic dic, string secret)
        {
            var secondary = Helper.base64url_encode(g.xjson.stringify(dic));
            var result = _base64header + "." + secondary;
            var signed = jwsign(result, secret);
            result = result + "." + signed;
            return result;
        }


        /// <summary>
        /// Without a secret only the shape and the header are checked; the signature part is not
        /// looked at.
        /// </summary>
        public static g.xdic decode(string token) => decode(token, null);
        public static g.xdic decode(string token, string secret)
        {
            var split = token.Split('.');
            if (split.Length != 3)
                return null;
            if (split[0] != _base64header)
                return null;
            if (secret != null)
            {
                // The signature is recomputed over the first two parts exactly as received, so any
                // change to the payload text changes the expected value.
                if (!same_text(split[2], jwsign(split[0] + '.' + split[1], secret)))
                    return null;
            }
            return g.xjson.dictify(Helper.base64url_decode(split[1], Encoding.UTF8));
        }

        // Compares every character, so the time taken does not tell how much of a signature matches.
        private static bool same_text(string a, string b)
        {
            // Unequal lengths set diff before the loop, so a matching prefix is not enough: "ab"
            // against "abc" gives 2 ^ 3 = 1 and returns false.
            int diff = a.Length ^ b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
                diff |= a[i] ^ b[i];
            return diff == 0;
        }

        private static string jwsign(string token, string secret) => Helper.base64url_encode(Helper.hmacsha256(Encoding.UTF8.GetBytes(token), Encoding.UTF8.GetBytes(secret)));
    }
}
