// Stand-in for the Facebook C# SDK's Facebook.FacebookOAuthResult (the SDK is not served by any
// registry): what the login dialog's redirect carried.
namespace Facebook
{
    /// <summary>
    /// The outcome of a login: a token, or the reason the user or Facebook gave for refusing.
    /// </summary>
    public class FacebookOAuthResult
    {
        internal FacebookOAuthResult(string accessToken, string errorReason, string errorDescription)
        {
            AccessToken = accessToken;
            ErrorReason = errorReason;
            ErrorDescription = errorDescription;
        }

        /// <summary>
        /// True when the redirect carried an access token.
        /// </summary>
        public bool IsSuccess
        {
            get { return !string.IsNullOrEmpty(AccessToken); }
        }

        public string AccessToken { get; private set; }

        /// <summary>
        /// Short reason for a refusal, e.g. "user_denied".
        /// </summary>
        public string ErrorReason { get; private set; }

        public string ErrorDescription { get; private set; }
    }
}
