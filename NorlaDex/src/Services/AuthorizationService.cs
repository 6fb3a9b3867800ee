using System;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using NLog;
using NorlaDex.Exceptions;
using NorlaDex.Models;
using NorlaDex.Repositories;

namespace NorlaDex.Services
{
    /// <summary>
    /// Holds the signed-in account's tokens for every cloud request, and refreshes the access
    /// token before it expires.
    /// </summary>
    public class AuthorizationService
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private ISelrinexCloudRepository _selrinexCloudRepository;
        private Timer _refreshTimer;
        private string _refreshToken;

        public static AuthorizationService Instance { get; } = new AuthorizationService();

        public string AccessToken { get; private set; }

        /// <summary>
        /// The organization the cloud names in the access token's claims.
        /// </summary>
        public string OrganizationId { get; private set; }

        /// <summary>
        /// Set once at start with the repository the application uses.
        /// </summary>
        public void Init(ISelrinexCloudRepository selrinexCloudRepository)
        {
            _selrinexCloudRepository = selrinexCloudRepository;
        }

        /// <summary>
        /// A failed request gives its status; any other exception reaches the caller.
        /// </summary>
        public AuthResult Auth(string login, string password)
        {
            try
            {
                SetAuthData(_selrinexCloudRepository.GetAuthData(login, password));
                return new AuthResult(true, HttpStatus.OK);
            }
            catch (HttpException ex)
            {
                _logger.Error("AuthorizationService - auth fail: " + ex.AuthStatus);
                return new AuthResult(false, ex.AuthStatus);
            }
        }

        private void SetAuthData(AuthData authData)
        {
            AccessToken = authData.AccessToken;
            _refreshToken = authData.RefreshToken;
            OrganizationId = GetOrganizationId(authData.AccessToken);
            // Refreshes at nine tenths of the token's lifetime, so requests never carry an
            // expired token.
            _refreshTimer?.Dispose();
            _refreshTimer = new Timer(_ => Refresh(), null, TimeSpan.FromSeconds(authData.ExpiresIn * 0.9), Timeout.InfiniteTimeSpan);
        }

        private void Refresh()
        {
            try
            {
                _logger.Info("AuthorizationService - refresh token");
                SetAuthData(_selrinexCloudRepository.RefreshToken(_refreshToken));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AuthorizationService - refresh token error");
            }
        }

        /// <summary>
        /// The access token is a JWT: its second part is the base64url JSON of its claims.
        /// </summary>
        private static string GetOrganizationId(string accessToken)
        {
            var payload = accessToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            return (string)claims["organization_id"];
        }
    }
}
