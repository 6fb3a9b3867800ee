/*
 * Runs the multi-touch fingerprint capture. The constructor subscribes to the service's bitmap and
 * completion events. Init resets the preview, animation, prompt and counter, then calls Enroll
 * with a maximum of five captures. Each captured bitmap is converted to a WPF BitmapSource on the
 * UI thread and shown; the counter then advances the step flags, and after a delay the prompt
 * returns to the touch instruction. Completion navigates to the result page, and cancel stops the
 * service and returns to the main screen.
 */
using BiometricScanner.Fingerprints;
using BiometricScanners.EventArgs;
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NorlaDex.Helpers;
using NorlaDex.Models;
using NorlaDex.Services;

namespace NorlaDex.ViewModels {

    internal class EnrollFingerprintViewModel : ObservableObject, IPageViewModel {

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Number of bitmaps captured in the current session; every IsStepNComplite flag is derived
        /// from it.
        /// </summary>
        private int _currentEnrollCount = 0;
        private Guid _enrolledEmployeeId = Guid.Empty;
        private FingerType _enrolledFingerType = FingerType.RIGHT_THUMB;

        private BitmapSource _fingerprintTemplateBitmapSource;

        private IBiometricEnrollService _biometricScannerService;

        private ICommand _cancelEnrollFingerprintCommand;

        private bool _isShowAnimation = true;

        /// <summary>
        /// Passed to Enroll, and matches the five step flags below.
        /// </summary>
        private uint _maxEnrollCount = 5;
        /// <summary>
        /// Milliseconds the captured-image message stays visible before the prompt reverts.
        /// </summary>
        private int _sleepTime = 1000;

        private EnrollFingerprintMessages _commandMsgText = EnrollFingerprintMessages.EMPTY;

        /// <summary>
        /// GDI DeleteObject, used to free the HBITMAP created for each preview.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public EnrollFingerprintViewModel(IBiometricEnrollService biometricScannerService) {
            _biometricScannerService = biometricScannerService;
            _biometricScannerService.BitmapCaptured += new EventHandler<BmpCapturedEventArgs>(BitmapCapturedEvent);
            _biometricScannerService.EnrollmentCompleted += new EventHandler<EnrollmentCompletedEventArgs>(EnrollmentCompleted);
        }

        public string Name {
            get {
                return "EnrollFingerprintViewModel";
            }
        }

        public bool IsShowAnimation {
            get {
                return this._isShowAnimation;
            }
            private set {
                this._isShowAnimation = value;
                OnPropertyChanged("IsShowAnimation");
            }
        }

        public BitmapSource FingerprintTemplateBitmapSource {
            get {
                return this._fingerprintTemplateBitmapSource;
            }
            private set {
                this._fingerprintTemplateBitmapSource = value;
                OnPropertyChanged("FingerprintTemplateBitmapSource");
            }
        }

        public void Init(Dictionary<string, object> args) {

            // Cleared before Enroll so no image from a previous session is shown.
            FingerprintTemplateBitmapSource = null;
            IsShowAnimation = true;
            CommandMsgText = EnrollFingerprintMessages.TOUCH_ON_FINGER;
            _currentEnrollCount = 0;

            this._enrolledEmployeeId = (Guid)args["enrolledEmployeeId"];
            this._enrolledFingerType = (FingerType)args["enrolledFingerType"];

            _biometricScannerService.Enroll(_maxEnrollCount);
        }

        /// <summary>
        /// The setter raises change notifications for all five step properties because each one is
        /// derived from this counter; with a count of 3, steps 1 to 3 read true and steps 4 and 5
        /// read false.
        /// </summary>
        private int CurrentEnrollCount {
            get {
                return _currentEnrollCount;
            }
            set {
                _currentEnrollCount = value;
                OnPropertyChanged("IsStep1Complite");
                OnPropertyChanged("IsStep2Complite");
                OnPropertyChanged("IsStep3Complite");
                OnPropertyChanged("IsStep4Complite");
                OnPropertyChanged("IsStep5Complite");
            }
        }

        public bool IsStep1Complite {
            get {
                return _currentEnrollCount >= 1;
            }
            // The setter is empty; the value comes only from the getter comparison.
            private set { }
        }
        public bool IsStep2Complite {
            get {
                return _currentEnrollCount >= 2;
            }
            private set { }
        }
        public bool IsStep3Complite {
            get {
                return _currentEnrollCount >= 3;
            }
            private set { }
        }
        public bool IsStep4Complite {
            get {
                return _currentEnrollCount >= 4;
            }
            private set { }
        }
        public bool IsStep5Complite {
            get {
                return _currentEnrollCount >= 5;
            }
            private set { }
        }

        public EnrollFingerprintMessages CommandMsgText {
            get {
                return this._commandMsgText;
            }
            private set {
                if (this._commandMsgText != value) {
                    this._commandMsgText = value;
                    OnPropertyChanged("CommandMsgText");
                }
            }
        }

        public ICommand CancelEnrollFingerprintComamnd {
            get {
                return this._cancelEnrollFingerprintCommand
                    ?? (this._cancelEnrollFingerprintCommand = new RelayCommand(delegate (object a) {

                        FingerprintTemplateBitmapSource = null;
                        IsShowAnimation = true;
                        // Order: the preview is reset, the service is cancelled, the page
                        // navigates, and then the static
                        // MainEnrollViewModel.localTempFingerprintCount is decremented.
                        this._biometricScannerService.CancelEnroll();

                        var navigationArgs = new Dictionary<string, object>{
                            {"isNeedLoadUsers", false}
                        };
                        Mediator.Notify("OnNavigationToMainEnrollScreen", navigationArgs);
                        MainEnrollViewModel.localTempFingerprintCount--;
                    }, null));
            }
        }

        private void EnrollmentCompleted(object sender, EnrollmentCompletedEventArgs e) {

            // Preview and animation are reset before leaving, so the next visit does not start
            // with the last image.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate () {

                FingerprintTemplateBitmapSource = null;
                IsShowAnimation = true;

                var navigationArgs = new Dictionary<string, object>{
                    {"enrolledEmployeeId", this._enrolledEmployeeId},
                    {"enrolledFingerType", this._enrolledFingerType},
                    {"enrollmentCompletedEventArgs", e},
                };
                Mediator.Notify("OnNavigationToEnrollFingerprintResultScreen", navigationArgs);
            }));
        }

        private void BitmapCapturedEvent(object sender, BmpCapturedEventArgs e) {

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate () {

                // GetHbitmap creates a GDI bitmap handle; the conversion copies it, so it is
                // released right after.
                var hBitmap = e.Image.GetHbitmap();
                var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions()
                );
                DeleteObject(hBitmap);

                // While the captured image is shown, the animation is hidden and the message
                // changes.
                CommandMsgText = EnrollFingerprintMessages.FINGEPRINT_TEMPLATE_CAPTURED;
                IsShowAnimation = false;

                // Incremented through the property rather than the field so that all five step
                // flags refresh.
                CurrentEnrollCount++;
                FingerprintTemplateBitmapSource = bitmapSource;

                // Without a scheduler argument, ContinueWith runs on the thread pool after
                // _sleepTime (1000 ms), outside this Invoke, and then restores the animation and
                // the touch prompt.
                System.Threading.Tasks.Task.Delay(this._sleepTime).ContinueWith(_ => {
                    this.IsShowAnimation = true;
                    this.CommandMsgText = EnrollFingerprintMessages.TOUCH_ON_FINGER;
                });

            }));
        }
    }
}
