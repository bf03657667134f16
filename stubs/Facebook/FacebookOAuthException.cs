// Stand-in for the Facebook C# SDK's Facebook.FacebookOAuthException (the SDK is not served by
// any registry).
using System;

namespace Facebook
{
    /// <summary>
    /// Thrown when the Graph API refuses a call with an OAuthException error, e.g. because the
    /// access token is missing, expired or revoked.
    /// </summary>
    [Serializable]
    public class FacebookOAuthException : Exception
    {
        public FacebookOAuthException(string message)
            : base(message)
        {
        }
    }
}
