/*
 * Runs the NorlaDex repository, services and view models against a cloud server process started by
 * CloudFixture and shared by the whole class. The fixture launches Cloud.dll through dotnet on a
 * free loopback port and blocks until the server reports it is listening. Each test points the
 * shared ApplicationSettings.Current.CloudUrl at that server. To check how failures are mapped,
 * some tests point it at a port with nothing listening, or at an HttpListener that fails every
 * request. Tests sign in through the AuthorizationService.Instance singleton and search the
 * server's console lines in Output. Settings and sign-in state outlive each test, so Dispose
 * clears device registration and environment input.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using BiometricScanner.Fingerprints;
using BiometricScanners;
using BiometricScanners.EventArgs;
using BiometricScanners.Types;
using CardReaders;
using CardReaders.Cards;
using CardReaders.EventArgs;
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json.Linq;
using NorlaDex.Exceptions;
using NorlaDex.Helpers;
using NorlaDex.Models;
using NorlaDex.Models.DTO;
using NorlaDex.Repositories;
using NorlaDex.Services;
using NorlaDex.Services.EnrollServices;
using NorlaDex.ViewModels;
using Xunit;
using Utilits = NorlaDex.Helpers.Utilits;
using static NorlaDex.Tests.TestUtilits;

namespace NorlaDex.Tests
{
    /// <summary>
    /// Starts the cloud stand-in on a free loopback port for the tests of this class.
    /// </summary>
    public class CloudFixture : IDisposable
    {
        private readonly Process _cloud;
        /// <summary>
        /// Holds every console line of the server, added from another thread. A null entry arrives
        /// when the stream ends, hence the null checks in each search.
        /// </summary>
        public readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>();

        public CloudFixture()
        {
            Url = "http://127.0.0.1:" + FreePort();
            // The first Cloud.dll anywhere under the bin folder is used, so any build
            // configuration works; First throws if none has been built.
            var dll = Directory.GetFiles(Path.Combine(RepositoryRoot(), "stubs", "Cloud", "bin"), "Cloud.dll", SearchOption.AllDirectories).First();
            var start = new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + Url)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["CLOUD_HEARTBEAT_MS"] = "500";
            _cloud = Process.Start(start);
            // The handler is attached before BeginOutputReadLine, so no early line, including the
            // listening message, is missed.
            _cloud.OutputDataReceived += (s, e) => Output.Enqueue(e.Data);
            _cloud.BeginOutputReadLine();
            // Blocking until the listening line appears keeps the first request from reaching a
            // port that does not yet accept connections.
            WaitUntil(() => Output.Any(line => line != null && line.Contains("Now listening")), 60000);
        }

        public string Url { get; private set; }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back and released. The tests
            // also use such a port as an address with nothing listening, to get
            // SERVER_NOT_AVAILABLE.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _cloud.Kill();
        }
    }

    /// <summary>
    /// The constructor runs once per test, so CloudUrl points back at the fixture's server even
    /// after a test pointed it elsewhere.
    /// </summary>
    public class CloudTests : IClassFixture<CloudFixture>, IDisposable
    {
        /// <summary>
        /// The employee whose EM-Marine card, 007,00300, is carried by the first reader frame in
        /// the verify test.
        /// </summary>
        private static readonly Guid _zakharovId = Guid.Parse("e0000000-0000-4000-8000-000000000001");
        private readonly CloudFixture _cloud;
        private ICardReader _reader;
        private IBiometricScanner _scanner;

        public CloudTests(CloudFixture cloud)
        {
            _cloud = cloud;
            ApplicationSettings.Current.CloudUrl = cloud.Url;
        }

        public void Dispose()
        {
            _reader?.CloseReader();
            _scanner?.CloseScanner();
            Environment.SetEnvironmentVariable("FTDI_FRAMES", null);
            Environment.SetEnvironmentVariable("FINGERPRINT_SCANNER_FINGER", null);
            // ApplicationSettings.Current is shared by all tests, so device registration is
            // cleared to keep a later test from acting as a registered device.
            var settings = ApplicationSettings.Current;
            settings.IsDeviceRegistered = false;
            settings.DeviceName = settings.DeviceLogin = settings.DevicePassword = string.Empty;
        }

        /// <summary>
        /// The repository and service as the application builds them, signed in as the operator.
        /// </summary>
        private SelrinexCloudService SignedInService(string login = "operator", string password = "operator123")
        {
            var repository = new SelrinexCloudRepository();
            // Init must come before Auth, and asserting the sign-in fails the test here rather
            // than later inside the service.
            AuthorizationService.Instance.Init(repository);
            Assert.True(AuthorizationService.Instance.Auth(login, password).IsSuccess);
            return new SelrinexCloudService(repository);
        }

        [Fact]
        public void OperatorSignInSucceedsOrSaysWhy()
        {
            AuthorizationService.Instance.Init(new SelrinexCloudRepository());
            var result = AuthorizationService.Instance.Auth("operator", "operator123");
            Assert.True(result.IsSuccess);
            Assert.Equal("0a000000-0000-4000-8000-000000000001", AuthorizationService.Instance.OrganizationId);

            result = AuthorizationService.Instance.Auth("operator", "wrong");
            Assert.False(result.IsSuccess);
            Assert.Equal(HttpStatus.INVALID_LOGIN_OR_PASSWORD, result.Status);

            // A fresh free port has no listener, so the repository built after the change cannot
            // connect.
            ApplicationSettings.Current.CloudUrl = "http://127.0.0.1:" + CloudFixture.FreePort();
            AuthorizationService.Instance.Init(new SelrinexCloudRepository());
            Assert.Equal(HttpStatus.SERVER_NOT_AVAILABLE, AuthorizationService.Instance.Auth("operator", "operator123").Status);
        }

        [Fact]
        public void RegistrationStoresTheCredentialsOnce()
        {
            // The settings file is saved first and written back in finally, so the credentials
            // stored by registration do not outlive the test.
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorlaDex.settings.json");
            var original = File.ReadAllText(file);
            var service = SignedInService();
            var vm = new RegisterDeviceVewModel(service);
            vm.Init(new Dictionary<string, object>());
            // A new name is used each run, because the server keeps registrations while the
            // fixture lives and the second attempt below must be refused.
            vm.DeviceName = "Gate " + Guid.NewGuid();
            try
            {
                // The program restarts after saving the credentials; without WPF here that restart fails and is logged.
                vm.RegisterDeviceCommand.Execute(null);
                // The test waits for the flag rather than reading it right after Execute.
                WaitUntil(() => ApplicationSettings.Current.IsDeviceRegistered);
                Assert.Equal(vm.DeviceName, ApplicationSettings.Current.DeviceName);
                Assert.True(AuthorizationService.Instance.Auth(ApplicationSettings.Current.DeviceLogin, ApplicationSettings.Current.DevicePassword).IsSuccess);
            }
            finally
            {
                File.WriteAllText(file, original);
            }

            // The id is derived again from the same name, and the server is expected to see it as
            // already registered.
            var again = SignedInService().RegisterDevice(new RegisterDeviceRequestDto { Name = vm.DeviceName, DeviceId = Utilits.GetDeviceID(vm.DeviceName) });
            Assert.Equal(RegisterDeviceStatus.ALREADY_REGISTERED, again.Status);
        }

        [Fact]
        public void RepositoryMapsTheCloudsRefusals()
        {
            var asDevice = SignedInService("device-lobby", "lobby-secret");
            // A device account can sign in but is refused registration, which maps to FORBIDDEN.
            Assert.Equal(RegisterDeviceStatus.FORBIDDEN, asDevice.RegisterDevice(new RegisterDeviceRequestDto { Name = "x" }).Status);

            using (var failing = new HttpListener())
            {
                // A cloud that fails every request.
                ApplicationSettings.Current.CloudUrl = "http://127.0.0.1:" + CloudFixture.FreePort();
                failing.Prefixes.Add(ApplicationSettings.Current.CloudUrl + "/");
                failing.Start();
                new Thread(() =>
                {
                    try
                    {
                        // Serves until the using block disposes the listener. GetContext then
                        // throws one of the two caught types, which ends the loop, and
                        // IsBackground keeps the thread from holding the process open.
                        while (true)
                        {
                            var context = failing.GetContext();
                            context.Response.StatusCode = 500;
                            context.Response.Close();
                        }
                    }
                    catch (HttpListenerException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }) { IsBackground = true }.Start();
                var repository = new SelrinexCloudRepository();
                // The same 500 reply is returned as a status by RegisterDevice but thrown as an
                // HttpException by GetAuthData, so both paths are checked.
                Assert.Equal(RegisterDeviceStatus.INTERNAL_SERVER_ERROR, repository.RegisterDevice(new RegisterDeviceRequestDto()).Status);
                Assert.Equal(HttpStatus.INTERNAL_SERVER_ERROR, Assert.Throws<HttpException>(() => repository.GetAuthData("operator", "operator123")).AuthStatus);
            }

            // With nothing listening, GetCloudData reports SERVER_NOT_AVAILABLE, while
            // RegisterDevice reports INTERNAL_ERROR rather than a server error.
            ApplicationSettings.Current.CloudUrl = "http://127.0.0.1:" + CloudFixture.FreePort();
            Assert.Equal(HttpStatus.SERVER_NOT_AVAILABLE, Assert.Throws<HttpException>(() => new SelrinexCloudRepository().GetCloudData()).AuthStatus);
            Assert.Equal(RegisterDeviceStatus.INTERNAL_ERROR, new SelrinexCloudRepository().RegisterDevice(new RegisterDeviceRequestDto()).Status);
        }

        [Fact]
        public void EmployeesComeSortedWithoutTheFired()
        {
            var service = SignedInService();
            var employees = service.GetEmployees();
            // Four employees are expected, ordered by last name, with anyone fired left out.
            Assert.Equal(new[] { "Ivanova", "Kuznetsov", "Morozova", "Zakharov" }, employees.Select(x => x.LastName));
            var zakharov = employees.Last();
            Assert.Contains(zakharov.Cards, c => c.Card is RfidCard && c.Card.GetStringCode() == "007,00300");
            Assert.Equal(FingerType.RIGHT_INDEX, zakharov.Fingerprints.Single().Type);
            Assert.Equal(new[] { "Office", "Security", "Warehouse" }, service.GetEmployeesGroups().Select(x => x.Name));
        }

        [Fact]
        public void EnrolledCardAndFingerprintComeBackFromTheCloud()
        {
            var service = SignedInService();
            var employee = service.GetEmployees().First(x => x.LastName == "Morozova");
            // The reader returns one Mifare 1K line with code 5A11C30A.
            Environment.SetEnvironmentVariable("FTDI_FRAMES", "text:Mifare[0000] 1K 5A11C30A");
            var captured = new BlockingCollection<object>();
            var cardService = new CardEnrollService();
            cardService.CardCodeCaptured += (s, e) => captured.Add(e);
            // Assigning _reader lets Dispose close the reader even when an assertion fails.
            cardService.Init(_reader = new Ironlogic_Z2USB_CardReader(), service);
            cardService.Enroll();
            // Blocks until the enroll service raises CardCodeCaptured for the reader's line.
            var read = (CardCodeCapturedEventArgs)Next(captured);
            cardService.SendToServer(read, employee.Id);

            var biometricService = new BiometricEnrollService();
            biometricService.Init(_scanner = new EmptyBiometricScanner(), service);
            // Both templates carry UNKNOWN as the finger type and differ only in data and quality,
            // 40 and 90.
            var templates = new List<IFingerprintTemplate>
            {
                new SupremaFingerprintTemplate(FingerType.UNKNOWN, new byte[] { 5, 5 }, 40),
                new SupremaFingerprintTemplate(FingerType.UNKNOWN, new byte[] { 7, 7 }, 90)
            };
            biometricService.SendToServer(new EnrollmentCompletedEventArgs(EnrollmentResult.SUCCESS, templates, ManufacturerBiometricScanner.SUPREMA),
                employee.Id, FingerType.LEFT_RING);

            var reloaded = service.GetEmployees().First(x => x.Id == employee.Id);
            // The card page's duplicate check refuses a card whose string code an employee already holds.
            Assert.Equal("5A11C30A", read.Card.GetStringCode());
            Assert.Contains(reloaded.Cards, c => c.Card.GetStringCode().Equals(read.Card.GetStringCode()) && c.Card.Type == CardType.MIFARE_CLASSIC_1K);
            // After reloading, a fingerprint must carry LEFT_RING, the type given to SendToServer,
            // together with the quality 90 of the second template.
            Assert.Contains(reloaded.Fingerprints, f => f.Type == FingerType.LEFT_RING && f.Quality == 90 && f.Manufacturer == ManufacturerBiometricScanner.SUPREMA);
        }

        [Fact]
        public void MainPageListsEmployeesByFullOrShortName()
        {
            var settings = ApplicationSettings.Current;
            var main = new MainEnrollViewModel(new BiometricEnrollService(), new CardEnrollService(), SignedInService(), new TaskbarManagerStub());
            // What the list shows: the Employee property that the view's DisplayMemberPath names.
            Func<string[]> shown = () => main.Employees.Select(x => (string)typeof(Employee).GetProperty(main.EmployeeDisplayMemberPath).GetValue(x)).ToArray();
            try
            {
                settings.ShowEmployeeShortName = true;
                // The first Init loads the employees, which arrive later, hence the wait for a
                // non-empty list.
                main.Init(new Dictionary<string, object> { { "isNeedLoadUsers", true }, { "appSettings", settings } });
                WaitUntil(() => main.Employees.Count > 0);
                Assert.Equal(new[] { "Ivanova A. S.", "Kuznetsov O. V.", "Morozova E.", "Zakharov I. P." }, shown());

                settings.ShowEmployeeShortName = false;
                // The list is read at once without waiting, and the same four employees must now
                // show full names, so the list loaded above is reused.
                main.Init(new Dictionary<string, object> { { "appSettings", settings } });
                Assert.Equal(new[] { "Ivanova Anna Sergeevna", "Kuznetsov Oleg Viktorovich", "Morozova Elena", "Zakharov Ivan Petrovich" }, shown());
            }
            finally
            {
                // The flag lives on the shared settings, so it is reset even if an assertion
                // fails.
                settings.ShowEmployeeShortName = false;
            }
        }

        private class TaskbarManagerStub : ITaskbarManager
        {
            /// <summary>
            /// Collects every message shown, so tests can wait for or check notifications by their
            /// text.
            /// </summary>
            public readonly List<string> Shown = new List<string>();

            public void ShowBalloonTip(string title, string msg, BalloonIcon icon)
            {
                Shown.Add(msg);
            }
        }

        private static JObject AskCloud(string url)
        {
            using (var client = new HttpClient())
            {
                // Posts with no body and blocks on Result. A failed status fails the test with the
                // code and the response body in the message.
                var response = client.PostAsync(url, null).Result;
                Assert.True(response.IsSuccessStatusCode, response.StatusCode + " " + response.Content.ReadAsStringAsync().Result);
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void DeviceAnswersTheCloudsVerifyCommands()
        {
            var deviceName = "Turnstile " + Guid.NewGuid();
            // Registered as the operator; the returned login and password are what the device
            // signs in with later.
            var registered = SignedInService().RegisterDevice(new RegisterDeviceRequestDto { Name = deviceName, DeviceId = Utilits.GetDeviceID(deviceName) });
            var settings = ApplicationSettings.Current;
            settings.DeviceName = deviceName;
            settings.DeviceLogin = registered.Login;
            settings.IsDeviceRegistered = true;

            // The employee's EM-Marine card on the reader, and the employee's finger on the scanner.
            Environment.SetEnvironmentVariable("FTDI_FRAMES", "02 0A 00 00 00 07 01 2C 20;02 0A 00 00 00 07 01 2D 21");
            Environment.SetEnvironmentVariable("FINGERPRINT_SCANNER_FINGER", "0102030405060708:70");
            // The cloud refuses the sign-in at the repository's start; the socket still opens once the device signs in.
            var repository = new SelrinexCloudRepository();
            settings.DevicePassword = registered.Password;
            AuthorizationService.Instance.Init(repository);
            var service = new SelrinexCloudService(repository);
            var cardService = new CardEnrollService();
            cardService.Init(_reader = new DalsaVel(), service);
            var biometricService = new BiometricEnrollService();
            biometricService.Init(_scanner = new SupremaBiometricScanner(), service);
            var taskbar = new TaskbarManagerStub();
            var main = new MainEnrollViewModel(biometricService, cardService, service, taskbar);

            // Opened with the operator's token, the socket gets the cloud's ERROR frame and is closed; its timer opens it
            // again after the device has signed in.
            main.Init(new Dictionary<string, object> { { "isNeedLoadUsers", false } });
            // The server logs its refusal of the operator's token. Waiting for that line makes
            // sure the first socket attempt has failed before the device signs in.
            WaitUntil(() => _cloud.Output.Any(line => line != null && line.Contains("invalid device access-token")));
            // The device sign-in is confirmed by the DEVICE_AUTH_SUCCESS message passed to the
            // taskbar.
            new RegistedDeviceAuthViewModel(taskbar).Init(new Dictionary<string, object>());
            WaitUntil(() => taskbar.Shown.Contains("DEVICE_AUTH_SUCCESS"));
            try
            {
                // The query names the device and the employee; the type, rfid or finger, is
                // appended to each request.
                var verify = _cloud.Url + "/admin/verify?device=" + Uri.EscapeDataString(deviceName) + "&employeeId=" + _zakharovId + "&wait=20&type=";
                // The server's line for this device id shows the reopened socket is ready, so
                // verify requests start only after it.
                WaitUntil(() => _cloud.Output.Any(line => line != null && line.Contains("verify_employee_by_finger/" + Utilits.GetDeviceID(deviceName))));
                // The first frame carries 07 01 2C, that is 7 and 300, Zakharov's card 007,00300,
                // so the match succeeds and the captured bytes come back in base64. Each frame's
                // last byte is the XOR of the bytes after 02 (20 and 21), so both frames are
                // valid.
                var rfidReply = AskCloud(verify + "rfid");
                Assert.True((bool)rfidReply["result"]);
                Assert.Equal(Convert.ToBase64String(new byte[] { 7, 1, 44 }), (string)rfidReply["captured"]);
                // The pause lets the reader start its next capture, which reads the second frame,
                // 07 01 2D or 007,00301, a card the employee does not hold.
                Thread.Sleep(200);
                Assert.False((bool)AskCloud(verify + "rfid")["result"]);
                Assert.True((bool)AskCloud(verify + "finger")["result"]);
                Assert.Contains("VERIFY_EMPLOYEE_BY_RFID", taskbar.Shown);
                // The device's heart-beat must reach the server under its name while the socket is
                // open.
                WaitUntil(() => _cloud.Output.Any(line => line != null && line.Contains("heart-beat from " + deviceName)));
            }
            finally
            {
                // Closes the device's socket even when an assertion fails, since the server lives
                // on for the other tests.
                service.CloseSocked();
            }
        }
    }
}
