using System.Collections.Generic;
using System.Text;
using NorlaDex.Models.DTO.STOMP;

namespace NorlaDex.Helpers.STOMP
{
    /// <summary>
    /// STOMP 1.1 frames as text: the command line, one "name:value" line per header, an empty
    /// line, the body and a closing NUL.
    /// </summary>
    public static class StompMessageSerializer
    {
        public static string Serialize(StompMessage message)
        {
            var sb = new StringBuilder();
            sb.Append(message.Command).Append('\n');
            foreach (var header in message.Headers)
            {
                sb.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            }
            sb.Append('\n');
            sb.Append(message.Body);
            sb.Append('\0');
            return sb.ToString();
        }

        /// <summary>
        /// A heart-beat, a frame of newlines only, gives a frame with no command and an empty
        /// body. The first of repeated headers wins, as STOMP 1.1 says.
        /// </summary>
        public static StompMessage Deserialize(string message)
        {
            var text = message.TrimStart('\r', '\n');
            var headers = new Dictionary<string, string>();
            var bodyStart = text.IndexOf("\n\n");
            var head = bodyStart < 0 ? text : text.Substring(0, bodyStart);
            var body = bodyStart < 0 ? string.Empty : text.Substring(bodyStart + 2);
            var end = body.IndexOf('\0');
            if (end >= 0)
                body = body.Substring(0, end);

            var lines = head.Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i].TrimEnd('\r');
                var colon = line.IndexOf(':');
                if (colon > 0 && !headers.ContainsKey(line.Substring(0, colon)))
                    headers[line.Substring(0, colon)] = line.Substring(colon + 1);
            }
            return new StompMessage(lines[0].TrimEnd('\r', '\0'), body, headers);
        }
    }
}
