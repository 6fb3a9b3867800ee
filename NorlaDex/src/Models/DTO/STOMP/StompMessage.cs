/*
 * One frame object, built by StompMessageSerializer or by callers. The shorter constructors give
 * an empty body and a new, empty header map.
 */
using System.Collections.Generic;

namespace NorlaDex.Models.DTO.STOMP
{
    /// <summary>
    /// One STOMP frame: a command, headers and a body.
    /// </summary>
    public class StompMessage
    {
        public StompMessage(string command) : this(command, string.Empty)
        {
        }

        public StompMessage(string command, string body) : this(command, body, new Dictionary<string, string>())
        {
        }

        public StompMessage(string command, string body, Dictionary<string, string> headers)
        {
            Command = command;
            Body = body;
            Headers = headers;
        }

        public string Command { get; private set; }
        public string Body { get; private set; }
        public Dictionary<string, string> Headers { get; private set; }

        /// <summary>
        /// A missing header reads as an empty string rather than throwing. Setting a header adds or
        /// replaces it in Headers, the dictionary passed in, not a copy.
        /// </summary>
        public string this[string header]
        {
            get { return Headers.TryGetValue(header, out var value) ? value : string.Empty; }
            set { Headers[header] = value; }
        }
    }
}
