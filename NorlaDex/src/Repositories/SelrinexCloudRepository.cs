/*
 * Connects a device to the cloud over HTTP and over a STOMP-over-WebSocket channel. Token requests
 * use Basic client credentials. Sync, enroll and registration calls carry a bearer token, which is
 * read from AuthorizationService.Instance on each call. Each HTTP call builds its own HttpClient,
 * blocks for the result and turns any non-success status into an HttpException carrying an
 * HttpStatus. For a device registered at construction, the constructor builds the socket and a
 * reconnect timer, and Open starts both. onOpened then sends CONNECT and two SUBSCRIBE frames,
 * onMessageReceived turns command frames into the two events, and SendServerCmdResponse replies
 * over the same socket.
 */
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Authentication;
using System.Text;
using System.Timers;
using NorlaDex.Exceptions;
using NorlaDex.Models;
using NorlaDex.Models.DTO;
using NorlaDex.Models.DTO.STOMP.server_cmd;
using NorlaDex.Services;
using NorlaDex.Helpers;
using NorlaDex.Helpers.STOMP;
using NorlaDex.Models.DTO.STOMP;
using WebSocket4Net;
using Timer = System.Timers.Timer;

namespace NorlaDex.Repositories
{
    /// <summary>
    /// Talks to the cloud over HTTP for sign-in, data and registration, and keeps a
    /// STOMP-over-WebSocket channel for server commands.
    /// </summary>
    public class SelrinexCloudRepository : ISelrinexCloudRepository
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 20 * 10 gives a 200-second timeout for every HTTP request here.
        /// </summary>
        private static readonly int _http_tmeout_in_sec = 20 * 10;
        /// <summary>
        /// Base cloud URL, read once. All endpoint URLs below are joined to it in the constructor,
        /// so a later change to CloudUrl does not reach this instance.
        /// </summary>
        private string _targcontrrol_lite_url;
        private string _targcontrrol_lite_auth_url;
        private string _targcontrrol_lite_employees_data_url;
        private string _targcontrrol_lite_enroll_requests_url = string.Empty;
        private string _targcontrrol_lite_employees_groups_data_url = string.Empty;
        private string _targcontrrol_lite_register_device_url = string.Empty;
        private string _targcontrrol_lite_sync_url = string.Empty;
        /// <summary>
        /// Built once and reused for every token request. Data requests use a bearer token instead.
        /// </summary>
        private AuthenticationHeaderValue _tokenAuthenticationHeader;
        /// <summary>
        /// Stays null unless the device was registered at construction. Open, Release and
        /// SendServerCmdResponse all use it directly.
        /// </summary>
        private WebSocket _websocket;
        private Timer _timer;

        public SelrinexCloudRepository()
        {
            // The base is used exactly as given. Each path is appended with no slash added or
            // trimmed.
            _targcontrrol_lite_url = ApplicationSettings.Current.CloudUrl;
            _targcontrrol_lite_auth_url = _targcontrrol_lite_url + "/oauth/token";
            _targcontrrol_lite_employees_data_url = _targcontrrol_lite_url + "/api/v1/employees/data/full-data";
            _targcontrrol_lite_employees_groups_data_url = _targcontrrol_lite_url + "/api/v1/employees-groups";
            _targcontrrol_lite_enroll_requests_url = _targcontrrol_lite_url + "/api/v1/devices-sync/enroll-events";
            _targcontrrol_lite_register_device_url = _targcontrrol_lite_url + "/api/v1/devices-registration";
            _targcontrrol_lite_sync_url = _targcontrrol_lite_url + "/api/v1/devices-sync";
            // The Basic scheme value is the two literals joined by a colon, turned into UTF-8
            // bytes and Base64-encoded.
            _tokenAuthenticationHeader = new AuthenticationHeaderValue("Basic",
                         Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes("CLIENT_ID" + ":" + "CLIENT_SECRET")));

            // This sets a process-wide handler. A certificate with any policy error is rejected
            // for all HTTP and socket traffic in the process.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            // TLS 1.2 is added to the enabled protocols, not set in their place, so those already
            // enabled stay on.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
           
            // The socket and timer exist only when the device was registered at construction.
            // Otherwise they stay null, and Release would throw.
            try
            {
                // The flag is read here only to decide whether to build the socket. Open checks
                // the same flag again but relies on the objects built here.
                if (ApplicationSettings.Current.IsDeviceRegistered)
                {
                    // A malformed CloudUrl throws here, before _websocket is assigned. It is
                    // logged below and the socket stays null.
                    var uri = new Uri(_targcontrrol_lite_url);
                    string protocolScheme = (uri.Scheme == "https") ? "wss" : "ws";
                    // An https cloud URL gives wss, anything else gives ws, on the same host and
                    // port.
                    _websocket = new WebSocket(protocolScheme + "://" + uri.Authority + "/sockjs/websocket", "", null, null);
                    // Built-in pings are off. Liveness relies on STOMP heart-beats, answered in
                    // onMessageReceived.
                    _websocket.EnableAutoSendPing = false;
                    _websocket.AutoSendPingInterval = 10;
                    // The handlers are attached before any Open call, so the first Opened event
                    // already sends CONNECT.
                    _websocket.Opened += onOpened;
                    _websocket.Error += onError;
                    _websocket.Closed += onClosed;
                    _websocket.MessageReceived += onMessageReceived;
                    // The timer is created stopped and is started by Open. It repeats every
                    // interval, because a System.Timers.Timer auto-resets by default.
                    _timer = new Timer();
                    // Every 10 seconds the timer reopens the socket if it is closed.
                    _timer.Interval = 10 * 1000;
                    // Elapsed runs on a thread-pool thread, so onTimerElapsed can run at the same
                    // time as socket events.
                    _timer.Elapsed += new ElapsedEventHandler(onTimerElapsed);
                    // Signs in during construction, after the socket and timer are made, so a
                    // failure, which is only logged, still leaves them for Open.
                    GetAuthData(ApplicationSettings.Current.DeviceLogin, ApplicationSettings.Current.DevicePassword);
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the block, the sign-in included, is only logged. The
                // constructor returns normally, so callers cannot tell from it that setup failed.
                _logger.Error(ex, "errorr");
            }
        }

        /// <summary>
        /// Both events are raised synchronously on the thread that delivers socket messages, inside
        /// onMessageReceived.
        /// </summary>
        public event EventHandler<VerifyEmployeeByRfidServerCommand> VerifyEmployeeByRfidServerCommandReceived;
        public event EventHandler<VerifyEmployeeByFingerServerCommand> VerifyEmployeeByFingerCommandReceived;

        /// <summary>
        /// Sends a password grant to the token endpoint. The result is returned to the caller and
        /// not kept in this class.
        /// </summary>
        public AuthData GetAuthData(string login, string password)
        {
            var pairs = new Dictionary<string, string>
                {
                    { "grant_type", "password" },
                    { "username", login },
                    { "password", password },
                };
            // On failure this throws an HttpException whose status comes from the mapping in
            // AuthRequestToServer.
            return AuthRequestToServer(pairs);
        }

        /// <summary>
        /// Exchanges a refresh token for new tokens through the same endpoint and the same error
        /// mapping as GetAuthData.
        /// </summary>
        public AuthData RefreshToken(string refreshToken)
        {
            var pairs = new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "refresh_token", refreshToken },
                };
            return AuthRequestToServer(pairs);
        }

        public IList<EmployeeDto> GetEmployees()
        {

            // Each call fetches the full sync data and keeps only one part of it.
            return GetCloudData().Employees;
        }

        public CloudData GetCloudData()
        {
            // The request goes to the sync URL plus "/data", that is,
            // {CloudUrl}/api/v1/devices-sync/data.
            var response = GetFromServer(_targcontrrol_lite_sync_url + "/data");
            // An empty or "null" body deserializes to null. GetEmployees and GetEmployeesGroups
            // then throw NullReferenceException when they read a property from it.
            var cloudData = JsonConvert.DeserializeObject<CloudData>(response);
            return cloudData;
        }

        /// <summary>
        /// Like GetEmployees, each call downloads the whole sync payload again.
        /// </summary>
        public IList<EmployeeGroupDto> GetEmployeesGroups()
        {
            return GetCloudData().EmployeeGroups;
        }

        /// <summary>
        /// Any HTTP failure propagates from PostToServer as an HttpException. The response body is
        /// only logged.
        /// </summary>
        public void SendEnrollRequests(EnrollRequestsDto enrollRequests)
        {

            // Uses the default contract resolver, so property names keep their DTO casing, unlike
            // the camel-cased replies in SendServerCmdResponse.
            var json = JsonConvert.SerializeObject(enrollRequests, Formatting.None);
            var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
            // A custom header named "Post" is added to the request body's headers.
            httpContent.Headers.Add("Post", "HTTP/1.1");
            var response = PostToServer(_targcontrrol_lite_enroll_requests_url, httpContent);
            _logger.Info("SelrinexCloudRepository - send enroll request result: " + response);
        }

        /// <summary>
        /// Returns a status instead of throwing. Every path ends in a returned DTO.
        /// </summary>
        public RegisterDeviceResponseDto RegisterDevice(RegisterDeviceRequestDto registerRequest)
        {
            try
            {
                var json = JsonConvert.SerializeObject(registerRequest, Formatting.None);
                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                httpContent.Headers.Add("Post", "HTTP/1.1");
                var responce = PostToServer(_targcontrrol_lite_register_device_url, httpContent);
                // If the body deserializes to null, setting Status below throws
                // NullReferenceException. The generic catch turns that into INTERNAL_ERROR.
                var resDto = JsonConvert.DeserializeObject<RegisterDeviceResponseDto>(responce);
                // Status is set here, so any value the server sent in the body is overwritten.
                resDto.Status = RegisterDeviceStatus.SUCCESS;
                return resDto;
            }
            catch (HttpException httpEx)
            {
                // Only CONFLICT, INTERNAL_SERVER_ERROR and FORBIDDEN map to their own status. Any
                // other failure, including one that is not an HttpException, becomes
                // INTERNAL_ERROR.
                switch (httpEx.AuthStatus)
                {
                    // A 409 reply becomes HttpStatus.CONFLICT in RaiseHttpException and then
                    // ALREADY_REGISTERED here.
                    case HttpStatus.CONFLICT: return new RegisterDeviceResponseDto() { Status = RegisterDeviceStatus.ALREADY_REGISTERED };
                    case HttpStatus.INTERNAL_SERVER_ERROR: return new RegisterDeviceResponseDto() { Status = RegisterDeviceStatus.INTERNAL_SERVER_ERROR };
                    case HttpStatus.FORBIDDEN: return new RegisterDeviceResponseDto() { Status = RegisterDeviceStatus.FORBIDDEN };
                    default: return new RegisterDeviceResponseDto() { Status = RegisterDeviceStatus.INTERNAL_ERROR};
                }
            }
            catch (Exception)
            {
                return new RegisterDeviceResponseDto() { Status = RegisterDeviceStatus.INTERNAL_ERROR };
            }
        }

        /// <summary>
        /// Does nothing when the device is not registered. It also needs the socket and timer that
        /// the constructor built.
        /// </summary>
        public void Open()
        {
            if (ApplicationSettings.Current.IsDeviceRegistered)
            {
                // Opens only from the None or Closed state, so a repeat call while connecting or
                // open does nothing.
                if (_websocket.State == WebSocketState.None || _websocket.State == WebSocketState.Closed)
                {
                    _websocket.Open();
                    // Repeat calls while the socket is connecting or open do not reach this line,
                    // so the timer is started only alongside a real Open.
                    _timer.Start();
                }
            }

        }

        public void Release()
        {
            // The timer stops first so that a later tick cannot reopen the socket that is about to
            // close.
            _timer.Stop();
            _websocket.Close();
        }
        /// <summary>
        /// The CONNECT frame has to go first. The two subscriptions are sent right after it, to
        /// topics keyed by organization and device id.
        /// </summary>
        private void onOpened(object sender, EventArgs e)
        {
            // Runs on every successful open, including reopens by the timer. CONNECT and both
            // subscriptions are sent again each time, with fresh subscription ids.
            _logger.Info("SelrinexCloudRepository - start open websocket port");

            // send connect message
            var connect_frame = new StompMessage("CONNECT");
            connect_frame["accept-version"] = "1.1";
            // Asks for heart-beats every 10000 ms in both directions. This pairs with the newline
            // echo in onMessageReceived.
            connect_frame["heart-beat"] = "10000,10000";
            // The token is read at open time, so a reconnect after a token refresh sends the
            // current value.
            connect_frame["access-token"] = AuthorizationService.Instance.AccessToken;
            _websocket.Send(StompMessageSerializer.Serialize(connect_frame));

            // subscribe to verify_employee_by_rfid topic
            var organizationId = AuthorizationService.Instance.OrganizationId;
            // This is the same call as in SendServerCmdResponse, so the subscriptions and the
            // replies use the same device segment.
            var deviceId = Utilits.GetDeviceID(ApplicationSettings.Current.DeviceName);

            var subscribe_frame = new StompMessage("SUBSCRIBE");
            // A random id is made per subscription and is not kept anywhere in this class.
            subscribe_frame["id"] = "sub-" + Guid.NewGuid().ToString();
            // With organization 7 and device id D, this gives /topic/7/verify_employee_by_rfid/D.
            subscribe_frame["destination"] = String.Format("/topic/{0}/verify_employee_by_rfid/{1}",
                organizationId,
                deviceId);
            _websocket.Send(StompMessageSerializer.Serialize(subscribe_frame));

            // subscribe to verify_employee_by_finger topic
            var subscribe_verify_employee_by_finger_frame = new StompMessage("SUBSCRIBE");
            subscribe_verify_employee_by_finger_frame["id"] = "sub-" + Guid.NewGuid().ToString();
            subscribe_verify_employee_by_finger_frame["destination"] = String.Format("/topic/{0}/verify_employee_by_finger/{1}",
                organizationId,
                deviceId);
            _websocket.Send(StompMessageSerializer.Serialize(subscribe_verify_employee_by_finger_frame));
        }

        private void onError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            // Only logs. Reconnection is left to the timer, which reopens the socket once it
            // reports Closed.
            _logger.Error("SelrinexCloudRepository - websocket error: {0}", e.Exception.ToString());
        }

        private void onClosed(object sender, EventArgs e)
        {
            // Closing does not stop the timer, so the socket is reopened on the next 10-second
            // tick unless Release ran.
            _logger.Info("SelrinexCloudRepository - websocket closed");
        }

        private void onMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            _logger.Info("SelrinexCloudRepository - web socket message received");
            // Every frame is deserialized, heart-beat newlines included, before the body check
            // below.
            var receivedStompMessage = StompMessageSerializer.Deserialize(e.Message);
            // Any frame with a body is treated as a command; one without a destination header,
            // such as an ERROR frame, matches no command.
            if (!string.IsNullOrEmpty(receivedStompMessage.Body))
            {
                var destination = receivedStompMessage["destination"];
                // The destination is matched by substring, and the RFID name is checked first. A
                // destination matching neither name is dropped without a log.
                if (destination.Contains(ServerCommand.VERIFY_EMPLOYEE_BY_RFID))
                {
                    // When no handler is attached, the null-conditional Invoke drops the parsed
                    // command.
                    var serverCmd = Command.FromJsonStr<VerifyEmployeeByRfidServerCommand>(receivedStompMessage.Body);
                    VerifyEmployeeByRfidServerCommandReceived?.Invoke(this, serverCmd);
                }
                else                
                    if (destination.Contains(ServerCommand.VERIFY_EMPLOYEE_BY_FINGER))
                    {
                        var serverCmd = Command.FromJsonStr<VerifyEmployeeByFingerServerCommand>(receivedStompMessage.Body);
                        VerifyEmployeeByFingerCommandReceived?.Invoke(this, serverCmd);
                    }
            }
            else if (string.IsNullOrEmpty(e.Message) || e.Message == "\n")
            {
                // Empty messages and single-newline heart-beats are echoed back unchanged. Other
                // frames with no body, such as CONNECTED, fall through and are only logged above.
                _logger.Debug("Send pong message - " + e.Message);
                _websocket.Send(e.Message);
            }
        }

        private void onTimerElapsed(object sender, EventArgs e)
        {
            // Logs the state on every tick, every 10 seconds while the timer runs.
            _logger.Info($"SelrinexCloudRepository - onTimerElapsed, Websocket state {_websocket.State}");
            // Only the Closed state triggers a reopen. A socket that has not opened yet, in None,
            // is left alone.
            if (_websocket.State == WebSocketState.Closed)
            {
                // A successful reopen raises Opened, and onOpened sends CONNECT and both
                // subscriptions again.
                _websocket.Open();
            }
        }

        /// <summary>
        /// Creates and disposes an HttpClient per call and blocks the calling thread on .Result.
        /// The bearer token is read from AuthorizationService at call time.
        /// </summary>
        private string PostToServer(string requestUri, HttpContent httpContent)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(_http_tmeout_in_sec) })
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthorizationService.Instance.AccessToken);

                    _logger.Info("SelrinexCloudService - send request to " + requestUri);
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, requestUri)
                    { Content = httpContent };

                    // A faulted send becomes 502 and a cancelled one, such as a timeout, becomes
                    // 408. Both then go through the status mapping rather than throwing here.
                    HttpResponseMessage response = httpClient.SendAsync(request)
                        .ContinueWith(task =>
                        {
                            if (task.IsFaulted)
                            {
                                return new HttpResponseMessage(HttpStatusCode.BadGateway);
                            }
                            if (task.IsCanceled)
                            {
                                return new HttpResponseMessage(HttpStatusCode.RequestTimeout);
                            }
                            return task.Result;
                        }).Result;

                    // A non-success status always throws, so the body is read only on success.
                    if (!response.IsSuccessStatusCode)
                    {
                        // For example, a 403 becomes HttpStatus.FORBIDDEN.
                        RaiseHttpException(response.StatusCode);
                    }

                    _logger.Info("SelrinexCloudRepository - request to " + requestUri + " returned " + response.StatusCode.ToString());
                    // Blocks the calling thread until the body is read.
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch (System.TimeoutException timeoutex)
            {
                _logger.Error(timeoutex, "SelrinexCloudRepository - post_request timeout exception");
                // A TimeoutException reaching this catch is reported as SERVER_NOT_AVAILABLE,
                // while a 408 response is reported as TIMEOUT.
                throw new HttpException(HttpStatus.SERVER_NOT_AVAILABLE);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SelrinexCloudRepository -  post request to server internal error: " + ex.Message);
                // The rethrow keeps the HttpException from RaiseHttpException as it was. Each
                // failed request is therefore logged here and still reaches the caller.
                throw;
            }
        }

        /// <summary>
        /// Has the same structure as PostToServer, with the same timeout, bearer header, failure
        /// mapping and blocking reads.
        /// </summary>
        private string GetFromServer(string requestUri)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(_http_tmeout_in_sec) })
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthorizationService.Instance.AccessToken);
                    _logger.Info("SelrinexCloudService - send request to " + requestUri);

                    // GetAsync goes through the same continuation, so faults and cancellations
                    // become 502 and 408 before the status check.
                    HttpResponseMessage response = httpClient.GetAsync(requestUri)
                        .ContinueWith(task =>
                        {
                            if (task.IsFaulted)
                            {
                                return new HttpResponseMessage(HttpStatusCode.BadGateway);
                            }
                            if (task.IsCanceled)
                            {
                                return new HttpResponseMessage(HttpStatusCode.RequestTimeout);
                            }
                            return task.Result;
                        }).Result;
                    // Same status handling as for POST. GET also throws on any non-success status.
                    if (!response.IsSuccessStatusCode)
                    {
                        RaiseHttpException(response.StatusCode);
                    }
                    // Blocks until the body is read. Unlike PostToServer, a successful status is
                    // not logged.
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch (System.TimeoutException timeoutex)
            {
                _logger.Error(timeoutex, "SelrinexCloudRepository - get_request timeout exception");
                throw new HttpException(HttpStatus.SERVER_NOT_AVAILABLE);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SelrinexCloudRepository - get_request from server internal error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Token requests use Basic client credentials rather than the bearer token, with
        /// form-encoded grant fields.
        /// </summary>
        private AuthData AuthRequestToServer(Dictionary<string, string> pairs)
        {
            try
            {
                _logger.Info("SelrinexCloudRepository - start auth request to server");
                using (HttpClient httpClient = new HttpClient {Timeout = TimeSpan.FromSeconds(_http_tmeout_in_sec) })
                {
                    // Sets the Basic client header. The bearer token is not sent on token
                    // requests.
                    httpClient.DefaultRequestHeaders.Authorization = _tokenAuthenticationHeader;
                    _logger.Info("SelrinexCloudService - send request to " + _targcontrrol_lite_auth_url);
                    // For RefreshToken, the form body is grant_type=refresh_token&refresh_token=
                    // followed by the value.
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _targcontrrol_lite_auth_url)
                    { Content = new FormUrlEncodedContent(pairs) };

                    HttpResponseMessage response = httpClient.SendAsync(request)
                        .ContinueWith(task =>
                        {
                            if (task.IsFaulted)
                            {
                                return new HttpResponseMessage(HttpStatusCode.BadGateway);
                            }
                            if (task.IsCanceled)
                            {
                                return new HttpResponseMessage(HttpStatusCode.RequestTimeout);
                            }
                            return task.Result;
                        }).Result;

                    if (!response.IsSuccessStatusCode)
                    {
                        // Here 400 counts as bad credentials, unlike RaiseHttpException, where 400
                        // becomes INTERNAL_ERROR.
                        switch(response.StatusCode)
                        {
                            case HttpStatusCode.BadGateway:
                                throw new HttpException(HttpStatus.SERVER_NOT_AVAILABLE);
                            case HttpStatusCode.Unauthorized:
                                throw new HttpException(HttpStatus.INVALID_LOGIN_OR_PASSWORD);
                            case HttpStatusCode.BadRequest:
                                throw new HttpException(HttpStatus.INVALID_LOGIN_OR_PASSWORD);
                            case HttpStatusCode.RequestTimeout:
                                throw new HttpException(HttpStatus.TIMEOUT);
                            case HttpStatusCode.InternalServerError:
                                throw new HttpException(HttpStatus.INTERNAL_SERVER_ERROR);
                            default:
                                throw new HttpException(HttpStatus.INTERNAL_ERROR);
                        }
                    }
                    _logger.Info("SelrinexCloudRepository - request to " + _targcontrrol_lite_auth_url + " returned " + response.StatusCode.ToString());
                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    // An empty body would give null here, and reading its fields would then throw
                    // into the generic catch below.
                    var basicResponse = JsonConvert.DeserializeObject<BasicAuthResponseDto>(responseContent);
                    // Only four fields of the reply are passed on. ExpiresIn is copied as
                    // received, with no conversion.
                    return new AuthData(basicResponse.AccessToken, basicResponse.RefreshToken, basicResponse.Roles, basicResponse.ExpiresIn);
                }
            }
            catch (System.TimeoutException ex)
            {
                _logger.Error(ex, "SelrinexCloudRepository - auth_request timeout exception");
                throw new HttpException(HttpStatus.SERVER_NOT_AVAILABLE);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SelrinexCloudRepository - auth request to server internal error: " + ex.Message);
                // Rethrows the HttpException from the status switch unchanged after logging it.
                throw;
            }
        }

        /// <summary>
        /// Always throws. The return type is void only so callers can use it inside an if.
        /// </summary>
        private void RaiseHttpException(HttpStatusCode statusCode )
        {
            // Seven status codes have their own mapping. Every other code, a 404 for example, is
            // logged and reported as INTERNAL_ERROR.
            switch (statusCode)
            {
                case HttpStatusCode.BadGateway:
                    throw new HttpException(HttpStatus.SERVER_NOT_AVAILABLE);

                case HttpStatusCode.Unauthorized:
                    throw new HttpException(HttpStatus.INVALID_LOGIN_OR_PASSWORD);

                // For data requests a 400 is reported as INTERNAL_ERROR, not as bad credentials.
                case HttpStatusCode.BadRequest:
                    throw new HttpException(HttpStatus.INTERNAL_ERROR);

                case HttpStatusCode.RequestTimeout:
                    throw new HttpException(HttpStatus.TIMEOUT);

                // CONFLICT is passed on here so that RegisterDevice can map a 409 to
                // ALREADY_REGISTERED.
                case HttpStatusCode.Conflict:
                    throw new HttpException(HttpStatus.CONFLICT);

                case HttpStatusCode.InternalServerError:
                    throw new HttpException(HttpStatus.INTERNAL_SERVER_ERROR);

                case HttpStatusCode.Forbidden:
                    throw new HttpException(HttpStatus.FORBIDDEN);

                default:
                    // This branch is the only one that logs before throwing, because the other
                    // codes are expected.
                    _logger.Error("SelrinexCloudRepository - unexpected status code(" + statusCode.ToString() + "), retunr internal error");
                    throw new HttpException(HttpStatus.INTERNAL_ERROR);
            }
        }

        /// <summary>
        /// Replies go to /app/{organization}/{command name}/{device} as camel-cased, indented JSON.
        /// </summary>
        public void SendServerCmdResponse(ServerCommandResponse response)
        {
            // The same organization and device values as the subscriptions in onOpened.
            var organizationId = AuthorizationService.Instance.OrganizationId;
            var deviceId = Utilits.GetDeviceID(ApplicationSettings.Current.DeviceName);

            // A new settings object is made on each call. Property names are camel-cased and the
            // JSON is indented.
            var settings = new JsonSerializerSettings()
            {
                ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver()
                {
                    NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy(),
                },
                Formatting = Newtonsoft.Json.Formatting.Indented,
            };

            // The serialized reply becomes the body of a STOMP SEND frame.
            var msg = new StompMessage("SEND", JsonConvert.SerializeObject(response, settings: settings));
            msg["content-type"] = "application/json";
            // With organization 7, CmdName verify and device D, the destination is
            // /app/7/verify/D.
            msg["destination"] = String.Format("/app/{0}/{1}/{2}", organizationId, response.CmdName, deviceId);

            var serialized = StompMessageSerializer.Serialize(msg);
            // Needs the socket built by the constructor. If the device was not registered then,
            // _websocket is null and this line throws.
            _websocket.Send(serialized);
        }
    }
}
