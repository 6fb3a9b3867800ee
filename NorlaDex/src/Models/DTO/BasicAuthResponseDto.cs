/*
 * JsonProperty binds the answer's snake_case keys to these properties. A key that is missing
 * leaves the default value, null or 0.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorlaDex.Models.DTO
{
    /// <summary>
    /// The OAuth token answer.
    /// </summary>
    public class BasicAuthResponseDto
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
        [JsonProperty("roles")]
        public IList<string> Roles { get; set; }
    }
}
