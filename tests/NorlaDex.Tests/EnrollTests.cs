/*
 * Tests the enrolment services, the result-page view models, the settings page, the tray resources
 * and the STOMP frame serializer. Each device test creates its service through CardService or
 * BiometricService. These set an environment variable that the newly created reader or scanner is
 * given, and route every service event into one shared queue. The test then pulls events from that
 * queue in order with Next, and Dispose closes the devices and clears the variables.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using BiometricScanner.Fingerprints;
using BiometricScanners;
using BiometricScanners.EventArgs;
using BiometricScanners.Types;
using CardReaders;
using CardReaders.Cards;
using CardReaders.EventArgs;
using Newtonsoft.Json.Linq;
using NorlaDex.Helpers.STOMP;
using NorlaDex.Models;
using NorlaDex.Models.DTO.STOMP;
using NorlaDex.Services.EnrollServices;
using NorlaDex.ViewModels;
using Xunit;
using static NorlaDex.Tests.TestUtilits;

namespace NorlaDex.Tests
{
    public class EnrollTests : IDisposable
    {
        /// <summary>
        /// Single queue for every event the services raise. Assertions depend on the order of
        /// arrival, so each test must take every event it expects before it checks later ones.
        /// </summary>
        private readonly BlockingCollection<object> _events = new BlockingCollection<object>();
        private ICardReader _reader;
        private IBiometricScanner _scanner;

        /// <summary>
        /// Runs after each test. Closing the devices and clearing both variables keeps one test's
        /// device input from reaching the next, and the assembly attribute makes the tests run one
        /// at a time.
        /// </summary>
        public void Dispose()
        {
            _reader?.CloseReader();
            _scanner?.CloseScanner();
            Environment.SetEnvironmentVariable("FTDI_FRAMES", null);
            Environment.SetEnvironmentVariable("FINGERPRINT_SCANNER_FINGER", null);
        }

        /// <summary>
        /// The variable is set before the reader is constructed and passed to Init. Captured cards
        /// and verification results both go to _events, card first as the raw ICard.
        /// </summary>
        private CardEnrollService CardService(string frames)
        {
            Environment.SetEnvironmentVariable("FTDI_FRAMES", frames);
            var service = new CardEnrollService();
            service.CardCodeCaptured += (s, e) => _events.Add(e.Card);
            service.RfidVerificationComplited += (s, e) => _events.Add(e);
            service.Init(_reader = new DalsaVel(), null);
            return service;
        }

        /// <summary>
        /// Passing null clears the variable, and NoFingerFailsTheEnrolmentAndAllowsNoSend relies on
        /// that to get a failed enrolment.
        /// </summary>
        private BiometricEnrollService BiometricService(string finger)
        {
            Environment.SetEnvironmentVariable("FINGERPRINT_SCANNER_FINGER", finger);
            var service = new BiometricEnrollService();
            service.BitmapCaptured += (s, e) => _events.Add(e);
            service.EnrollmentCompleted += (s, e) => _events.Add(e);
            service.VerificationCompleted += (s, e) => _events.Add(e);
            service.Init(_scanner = new SupremaBiometricScanner(), null);
            return service;
        }

        [Fact]
        public void SettingsSavedFromTheSettingsPageAreReadBack()
        {
            // The settings file next to the test binaries is overwritten by the save, so its text
            // is kept here and written back in finally.
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorlaDex.settings.json");
            var original = File.ReadAllText(file);
            var vm = new ApplicationSettingsViewModel();
            // A stored option the operator leaves alone is saved as it was.
            ApplicationSettings.Current.ShowEmployeeShortName = true;
            // The flag is set before Init so the view model loads it; the later assert checks that
            // a value the page never touched survives the save.
            vm.Init(new Dictionary<string, object>());
            try
            {
                vm.CardReaderEnabled = true;
                vm.CardReaderType = SupportedCardReaders.Ironlogic_Z2USB_CardReader;
                vm.Locale = Locales.ru_RU;
                vm.SaveApplicationSettingsCommand.Execute(null);
                // The save is treated as finished once the reload-required flag turns true; the
                // loop fails after 20 seconds.
                WaitUntil(() => vm.IsNeedShowReloadApplicationMessage);

                var saved = JObject.Parse(File.ReadAllText(file));
                Assert.True((bool)saved["CardReaderEnabled"]);
                Assert.Equal("Ironlogic_Z2USB_CardReader", (string)saved["CardReaderType"]);
                Assert.Equal("ru_RU", (string)saved["Locale"]);
                Assert.True((bool)saved["ShowEmployeeShortName"]);
                Assert.Equal(ApplicationSettings.Current.CloudUrl, (string)saved["CloudUrl"]);
            }
            finally
            {
                // Restores the file and resets the shared settings that this test changed, so
                // later tests read the same configuration.
                File.WriteAllText(file, original);
                ApplicationSettings.Current.CardReaderEnabled = false;
                ApplicationSettings.Current.ShowEmployeeShortName = false;
                ApplicationSettings.Current.Locale = Locales.en_US;
            }
        }

        [Fact]
        public void TrayTextsFollowTheUiCulture()
        {
            // TaskbarManager looks its texts up in the same resources.
            var resources = new ResourceManager("NorlaDex.Properties.Resources", typeof(ApplicationSettings).Assembly);
            // The lookups follow the thread's UI culture, so the original culture is saved and put
            // back in finally.
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                Assert.Equal("Облако недоступно", resources.GetString("SERVER_NOT_AVAILABLE"));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("The cloud is not available", resources.GetString("SERVER_NOT_AVAILABLE"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void StompFramesKeepHeadersBodyAndNulEnd()
        {
            // The expected text shows the frame layout: command line, headers in the order they
            // were set, a blank line, the body and a closing NUL.
            var frame = new StompMessage("SEND", "{\"result\":true}");
            frame["destination"] = "/app/org/verify_employee_by_rfid/dev";
            frame["content-type"] = "application/json";
            var text = StompMessageSerializer.Serialize(frame);
            Assert.Equal("SEND\ndestination:/app/org/verify_employee_by_rfid/dev\ncontent-type:application/json\n\n{\"result\":true}\0", text);

            var back = StompMessageSerializer.Deserialize(text);
            Assert.Equal("SEND", back.Command);
            Assert.Equal("/app/org/verify_employee_by_rfid/dev", back["destination"]);
            Assert.Equal("{\"result\":true}", back.Body);

            // A frame with no body deserializes to an empty string, not null.
            var connected = StompMessageSerializer.Deserialize("CONNECTED\nversion:1.1\nheart-beat:10000,10000\n\n\0");
            Assert.Equal("CONNECTED", connected.Command);
            Assert.Equal("10000,10000", connected["heart-beat"]);
            Assert.Equal(string.Empty, connected.Body);

            // A bare newline still yields an empty body rather than an exception.
            Assert.Equal(string.Empty, StompMessageSerializer.Deserialize("\n").Body);
        }

        [Fact]
        public void CardEnrolmentAndVerificationGoThroughTheReader()
        {
            // Three identical semicolon-separated frames, one for each read the test makes: the
            // enrolment and two verifications.
            var service = CardService("02 0A 00 00 00 7B B2 6E AD;02 0A 00 00 00 7B B2 6E AD;02 0A 00 00 00 7B B2 6E AD");
            Assert.True(service.IsReaderEnabled);

            service.Enroll();
            Assert.Equal("123,45678", ((ICard)Next(_events)).GetStringCode());

            // Each read ends with the reader stopping its capture; the next starts after that.
            Thread.Sleep(200);
            // Only the second entry matches the card, and the event is expected to report that
            // entry as Code.
            service.Verification(new List<byte[]> { new byte[] { 1, 2, 3 }, new byte[] { 0x7B, 0xB2, 0x6E } });
            var match = (RfidVerificationComplitedEventArgs)Next(_events);
            Assert.True(match.VerifySucceed);
            Assert.Equal(new byte[] { 0x7B, 0xB2, 0x6E }, match.Code);

            Thread.Sleep(200);
            // With no matching entry the result fails and Code is an empty array, not null.
            service.Verification(new List<byte[]> { new byte[] { 1, 2, 3 } });
            var noMatch = (RfidVerificationComplitedEventArgs)Next(_events);
            Assert.False(noMatch.VerifySucceed);
            Assert.Empty(noMatch.Code);
        }

        [Fact]
        public void CardResultPageShowsTheCodeOrTheError()
        {
            // The same view model is initialised twice with the same dictionary, to show that Init
            // recomputes both properties each time.
            var vm = new EnrollCardResultViewModel(null);
            var args = new Dictionary<string, object>
            {
                { "enrolledEmployeeId", Guid.NewGuid() },
                { "enrollResultSuccess", true },
                { "cardCodeCapturedEventArgs", new CardCodeCapturedEventArgs(new RfidCard(new byte[] { 7, 1, 44 }, CardType.EM_MARINE)) },
                { "allEmployees", new List<Employee>() }
            };
            vm.Init(args);
            Assert.True(vm.EnrollResultSuccess);
            Assert.Equal("007,00300", vm.EnrolledCardCode);

            args["enrollResultSuccess"] = false;
            args["enrollErrorMessage"] = "check sum not valid";
            // On failure the code field shows the error message instead of a card code.
            vm.Init(args);
            Assert.False(vm.EnrollResultSuccess);
            Assert.Equal("check sum not valid", vm.EnrolledCardCode);
        }

        /// <summary>
        /// Builds the result page with the arguments it reads on Init; the employee id is random
        /// because the tests only look at the enrolment result.
        /// </summary>
        private static EnrollFingerprintResultViewModel FingerprintResult(EnrollmentCompletedEventArgs completed)
        {
            var vm = new EnrollFingerprintResultViewModel(null);
            vm.Init(new Dictionary<string, object>
            {
                { "enrolledEmployeeId", Guid.NewGuid() },
                { "enrolledFingerType", FingerType.LEFT_INDEX },
                { "enrollmentCompletedEventArgs", completed }
            });
            return vm;
        }

        [Fact]
        public void FingerprintEnrolmentGivesFiveCapturesAndARatedResult()
        {
            // The test expects the number after the colon, 60, to come back as the template
            // quality value and be rated GOOD.
            var service = BiometricService("0102030405060708:60");
            Assert.True(service.IsScannerEnabled);

            // Enroll(5) asks for five captures, so five bitmap events should come before the
            // single completion event, and the completion should hold five templates.
            service.Enroll(5);
            for (int i = 0; i < 5; i++)
                Assert.IsType<BmpCapturedEventArgs>(Next(_events));
            var completed = (EnrollmentCompletedEventArgs)Next(_events);
            Assert.Equal(EnrollmentResult.SUCCESS, completed.Result);
            Assert.Equal(ManufacturerBiometricScanner.SUPREMA, completed.Manufacturer);
            Assert.Equal(5, completed.FingerprintTemplates.Count);
            Assert.All(completed.FingerprintTemplates, t => Assert.IsType<SupremaFingerprintTemplate>(t));

            var vm = FingerprintResult(completed);
            Assert.True(vm.IsSuccessEnrollment);
            Assert.Equal(60, vm.TemplateQualityValue);
            Assert.Equal(EmployeeFingerQuality.GOOD, vm.TemplateQuality);
            // Sending is allowed only after a successful enrolment; the no-finger test checks the
            // opposite case.
            Assert.True(vm.SendToServerEnrolledFingerprintCommand.CanExecute(null));
        }

        [Fact]
        public void NoFingerFailsTheEnrolmentAndAllowsNoSend()
        {
            // With no finger configured the first event is the completion itself, with FAIL and a
            // non-empty error message.
            var service = BiometricService(null);
            service.Enroll(5);
            var completed = (EnrollmentCompletedEventArgs)Next(_events);
            Assert.Equal(EnrollmentResult.FAIL, completed.Result);
            Assert.NotEmpty(completed.ErrorMessage);

            var vm = FingerprintResult(completed);
            Assert.False(vm.IsSuccessEnrollment);
            Assert.Equal(EmployeeFingerQuality.UNKNOWN, vm.TemplateQuality);
            Assert.False(vm.SendToServerEnrolledFingerprintCommand.CanExecute(null));
        }

        [Fact]
        public void CancelStopsTheEnrolment()
        {
            var service = BiometricService("0102030405060708:60");
            service.Enroll(5);
            // Cancelling after the first capture should stop the run before it completes.
            Assert.IsType<BmpCapturedEventArgs>(Next(_events));
            service.CancelEnroll();
            // The wait gives any remaining captures time to arrive. The check then looks at a
            // snapshot of the queue and only forbids a completion event, since bitmap events may
            // still be there.
            Thread.Sleep(1500);
            Assert.DoesNotContain(_events.ToArray(), e => e is EnrollmentCompletedEventArgs);
        }

        [Fact]
        public void FingerVerificationMatchesOnlyTheGivenTemplates()
        {
            var service = BiometricService("0102030405060708:60");
            // The two templates use different finger types. The test expects a match as soon as
            // any template in the list agrees with the scanned finger, whatever the finger type.
            var other = new SupremaFingerprintTemplate(FingerType.LEFT_INDEX, new byte[] { 9, 9, 9 }, 80);
            var same = new SupremaFingerprintTemplate(FingerType.RIGHT_INDEX, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 80);

            service.Verification(new List<IFingerprintTemplate> { other, same });
            var match = (BiometricScanner.EventArgs.FingerprintVerificationComplitedEventArgs)Next(_events);
            Assert.Equal(EnrollmentResult.SUCCESS, match.Result);
            Assert.True(match.VerifySucceed);

            // Leaving out the matching template gives FAIL and VerifySucceed false, so a failed
            // match is reported through the result rather than by raising no event.
            service.Verification(new List<IFingerprintTemplate> { other });
            var noMatch = (BiometricScanner.EventArgs.FingerprintVerificationComplitedEventArgs)Next(_events);
            Assert.Equal(EnrollmentResult.FAIL, noMatch.Result);
            Assert.False(noMatch.VerifySucceed);
        }
    }
}
