using System;
using Newtonsoft.Json;

namespace NorlaDex.Models.DTO.STOMP.server_cmd
{
    /// <summary>
    /// A command the cloud sends the device; Id is echoed in the device's reply.
    /// </summary>
    public abstract class Command
    {
        public Guid Id { get; set; }

        public static T FromJsonStr<T>(string json) where T : Command
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
