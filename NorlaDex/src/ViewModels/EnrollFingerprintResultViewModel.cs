/*
 * Shows the outcome of a fingerprint enroll and submits the captured templates. Init takes the
 * completed-enrollment args passed by EnrollFingerprintViewModel and copies the result. On success
 * it averages the quality of every template into an integer value and a grade from
 * Utilits.GetEmployeeFingerQuality. Restart returns to the capture page with the same employee and
 * finger. Send runs SendToServer on a worker task behind a busy flag, then navigates to the
 * send-result page with the outcome and any error message.
 */
using BiometricScanner.Fingerprints;
using BiometricScanners.EventArgs;
using BiometricScanners.Types;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using NorlaDex.Helpers;
using NorlaDex.Models;
using NorlaDex.Services;

namespace NorlaDex.ViewModels {

    /// <summary>
    /// Result page for a fingerprint enroll. It rates the template quality and allows sending only
    /// when the result is SUCCESS.
    /// </summary>
    public class EnrollFingerprintResultViewModel : ObservableObject, IPageViewModel {

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Rounded average template quality; it stays 0 after a failed enroll.
        /// </summary>
        private int _templateQualityValue;
        private EmployeeFingerQuality _templateQuality = EmployeeFingerQuality.UNKNOWN;

        private bool _isSendToServerExecutes = false;
        private EnrollmentCompletedEventArgs _enrollmentCompletedEventArgs;
        /// <summary>
        /// Starts as FAIL, so IsSuccessEnrollment is false until Init copies the real result.
        /// </summary>
        private EnrollmentResult _enrollmentResult = EnrollmentResult.FAIL;

        private ICommand _restartEnrollFingerprintCommand;
        private ICommand _sendToServerEnrolledFingerprintCommand;

        private IBiometricEnrollService _biometricEnrollService;

        private Guid _enrolledEmployeeId = Guid.Empty;
        private FingerType _enrolledFingerType = FingerType.RIGHT_THUMB;

        public EnrollFingerprintResultViewModel(IBiometricEnrollService biometricEnrollService) {
            _biometricEnrollService = biometricEnrollService;
        }

        public string Name {
            get {
                return "EnrollFingerprintResultViewModel";
            }
        }

        /// <summary>
        /// Requires the keys enrolledEmployeeId, enrolledFingerType and
        /// enrollmentCompletedEventArgs; a missing key throws KeyNotFoundException.
        /// </summary>
        public void Init(Dictionary<string, object> args) {

            _logger.Info("EnrollFingerprintResultVM");

            this._enrolledEmployeeId = (Guid)args["enrolledEmployeeId"];
            this._enrolledFingerType = (FingerType)args["enrolledFingerType"];
            this._enrollmentCompletedEventArgs = (EnrollmentCompletedEventArgs)args["enrollmentCompletedEventArgs"];

            double finalQuelity = 0d;
            // Copied before the check, because IsSuccessEnrollment is computed from this field.
            this._enrollmentResult = this._enrollmentCompletedEventArgs.Result;
            if (this.IsSuccessEnrollment) {
                // Takes the mean Quality over every template; for example, templates of 70 and 81
                // give 75.5.
                finalQuelity = this._enrollmentCompletedEventArgs.FingerprintTemplates.Average((IFingerprintTemplate x) => x.Quality);
                _logger.Info(string.Format("success enrollment fingerprint, quality: {0}", finalQuelity));
            } else {
                _logger.Error("error enroll fingerprint, :" + this._enrollmentCompletedEventArgs.ErrorMessage);
            }

            // Convert.ToInt32 rounds halves to the even neighbour, so 75.5 becomes 76 and 72.5
            // becomes 72.
            TemplateQualityValue = Convert.ToInt32(finalQuelity);
            // The grade is taken from the unrounded double, so 75.5 is graded as 75.5, not as 76.
            TemplateQuality = Utilits.GetEmployeeFingerQuality(finalQuelity);

            // The setter discards the value, so this assignment only raises a change notification;
            // bindings then reread the getter, which still reflects _enrollmentResult.
            this.IsSuccessEnrollment = false;
        }

        /// <summary>
        /// Holds no field of its own; the value is derived on every read from _enrollmentResult.
        /// </summary>
        public bool IsSuccessEnrollment {
            get {
                return this._enrollmentResult == EnrollmentResult.SUCCESS;
            }
            private set {
                OnPropertyChanged("IsSuccessEnrollment");
            }
        }

        public EmployeeFingerQuality TemplateQuality {
            get {
                return this._templateQuality;
            }
            private set {
                // The equality guard skips notifications for an unchanged value, so a first grade
                // of UNKNOWN raises no event.
                if (this._templateQuality != value) {
                    this._templateQuality = value;
                    OnPropertyChanged("TemplateQuality");
                }
            }
        }

        public int TemplateQualityValue {
            get {
                return this._templateQualityValue;
            }
            private set {
                if (this._templateQualityValue != value) {
                    this._templateQualityValue = value;
                    OnPropertyChanged("TemplateQualityValue");
                }
            }
        }

        public bool IsSendToServerExecutes {
            get {
                return _isSendToServerExecutes;
            }
            private set {
                _isSendToServerExecutes = value;
                OnPropertyChanged("IsSendToServerExecutes");
            }
        }

        public ICommand RestartEnrollFingerprintCommand {
            get {
                return this._restartEnrollFingerprintCommand ?? (this._restartEnrollFingerprintCommand = new RelayCommand(delegate (object a) {
                    this.RestartEnrollFingerprintCommandFunction();
                }, null));
            }
        }
        public ICommand SendToServerEnrolledFingerprintCommand {
            get {
                return this._sendToServerEnrolledFingerprintCommand ?? (this._sendToServerEnrolledFingerprintCommand = new RelayCommand(delegate (object a) {
                    this.SendToServerEnrolledFingerprintCommandFunction();
                }, (object obj) => {
                    return this.IsSuccessEnrollment;
                }));
            }
        }

        private void RestartEnrollFingerprintCommandFunction() {
            _logger.Info("call restart enroll fingerprint, restarting enroll...");

            // Forwards the employee and finger the capture page's Init requires; unlike the card
            // flow, no employee list is passed.
            var navigationArgs = new Dictionary<string, object>{
                {"enrolledEmployeeId", this._enrolledEmployeeId},
                {"enrolledFingerType", this._enrolledFingerType }
            };
            Mediator.Notify("OnNavigationToEnrollFingerprintScreen", navigationArgs);
        }

        private async void SendToServerEnrolledFingerprintCommandFunction() {
            _logger.Info("call send to server enrolled fingerprint");

            var args = new Dictionary<string, object>();

            bool operationResult = false;
            var errorMessage = string.Empty;
            try {

                IsSendToServerExecutes = true;

                // Runs the blocking call on the thread pool, and the await resumes on the UI
                // context.
                await Task.Factory.StartNew(delegate {
                    this._biometricEnrollService.SendToServer(this._enrollmentCompletedEventArgs, this._enrolledEmployeeId, this._enrolledFingerType);
                });

                operationResult = true;

            } catch (Exception ex) {
                operationResult = false;
                errorMessage = ex.Message;
                _logger.Error("error send to server: " + ex.Message);
            } finally {
                // Clears the busy flag on both outcomes before the navigation below.
                IsSendToServerExecutes = false;
            }

            args.Add("operationResult", operationResult);
            args.Add("errorMessage", errorMessage);

            // The page receives true with an empty message, or false with the exception's message.
            Mediator.Notify("OnNavigationToSendToServerResultScreen", args);
        }
    }
}
