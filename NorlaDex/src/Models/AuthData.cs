using System.Collections.Generic;

namespace NorlaDex.Models
{
    /// <summary>
    /// Tokens from a sign-in; ExpiresIn is the access token's lifetime in seconds.
    /// </summary>
    public class AuthData
    {
        public AuthData(string accessToken, string refreshToken, IList<string> roles, int expiresIn)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            Roles = roles;
            ExpiresIn = expiresIn;
        }

        public string AccessToken { get; private set; }
        public string RefreshToken { get; private set; }
        public IList<string> Roles { get; private set; }
        public int ExpiresIn { get; private set; }
    }
}
