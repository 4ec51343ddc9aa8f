/*
 * Holds the fields of a token request and its reply as plain settable properties.
 */
namespace DALBEREX
{
    /// <summary>
    /// Property names are lower-case with underscores, unlike the rest of the models.
    /// </summary>
    public class CreateTokenRequest
    {
        public string grant_type { get; set; }
        public string response_type { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }
    public class CreateTokenResponse
    {
        public string Username { get; set; }
        public string AccessToken { get; set; }
        /// <summary>
        /// AccessToken and access_token are separate properties, as are RefreshToken and
        /// refresh_token. Nothing copies between them, so check both spellings.
        /// </summary>
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string RefreshToken { get; set; }
        public string refresh_token { get; set; }
        public string AccessTokenExpiration { get; set; }
        /// <summary>
        /// expires_in is a float, while AccessTokenExpiration is a string.
        /// </summary>
        public float expires_in { get; set; }
        public string RefreshTokenExpiration { get; set; }
        public bool Success { get; set; }
        public bool RequireSsl { get; set; }
        public bool IsPasswordExpired { get; set; }
        public string TenantId { get; set; }
        public string TenantName { get; set; }
    }
}
