/*
 * Shows the outcome of one card capture and lets the user either start the capture again or submit
 * the card. Init reads the navigation dictionary built by EnrollCardViewModel. On success it keeps
 * the capture event args and shows the card code. On failure it shows the error text in the same
 * property instead. Restart goes back to the capture page, and send runs the service call on a
 * worker task behind a busy flag, then moves on to the send-result page with the outcome.
 */
using CardReaders.Cards;
using CardReaders.EventArgs;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using NorlaDex.Helpers;
using NorlaDex.Models;
using NorlaDex.Services;

namespace NorlaDex.ViewModels {

    public class EnrollCardResultViewModel : ObservableObject, IPageViewModel {

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Assigned only on a successful Init and handed unchanged to SendToServer together with
        /// the employee id.
        /// </summary>
        private CardCodeCapturedEventArgs _cardCodeCapturedEventArgs;

        /// <summary>
        /// Bound busy flag, true only between the start of the server call and its finally block.
        /// </summary>
        private bool _isSendToServerExecutes = false;

        private ICardEnrollService _cardEnrollService;

        private ICommand _restartEnrollCardCommand;
        private ICommand _sendToServerEnrolledCardCommand;

        private bool _enrollResultSuccess = false;

        private Guid _enrolledEmployeeId = Guid.Empty;
        /// <summary>
        /// Carried through this page so that a restarted capture still has the list it needs for
        /// its duplicate-card check.
        /// </summary>
        private List<Employee> _allEmployees = new List<Employee>();

        private string _enrolledCardCode = string.Empty;

        public EnrollCardResultViewModel(ICardEnrollService cardEnrollService) {
            _cardEnrollService = cardEnrollService;
        }

        public string Name {
            get {
                return "EnrollCardResultViewModel";
            }
        }

        /// <summary>
        /// Keys enrolledEmployeeId, enrollResultSuccess and allEmployees are always read;
        /// cardCodeCapturedEventArgs is read only on success and enrollErrorMessage only on
        /// failure. A missing key throws KeyNotFoundException, and a value of the wrong type throws
        /// InvalidCastException.
        /// </summary>
        public void Init(Dictionary<string, object> args) {
            // Makes the page start idle, whatever state an earlier send left behind.
            IsSendToServerExecutes = false;

            this._enrolledEmployeeId = (Guid)args["enrolledEmployeeId"];
            this.EnrollResultSuccess = (bool)args["enrollResultSuccess"];
            if (this.EnrollResultSuccess) {
                this._cardCodeCapturedEventArgs = (CardCodeCapturedEventArgs)args["cardCodeCapturedEventArgs"];
                EnrolledCardCode = this._cardCodeCapturedEventArgs.Card.GetStringCode();

            } else {
                // On failure the error text goes into EnrolledCardCode, so the view shows either
                // the card code or the message in one place.
                EnrolledCardCode = (string)args["enrollErrorMessage"];
            }

            _allEmployees = (List<Employee>)args["allEmployees"];
        }

        public string EnrolledCardCode {
            get {
                return this._enrolledCardCode;
            }
            private set {
                this._enrolledCardCode = value;
                OnPropertyChanged("EnrolledCardCode");
            }
        }

        public ICommand RestartEnrollCardCommand {
            get {
                // The RelayCommand is built on the first read and cached in the field, so every
                // later read returns the same instance.
                return this._restartEnrollCardCommand ?? (this._restartEnrollCardCommand = new RelayCommand(delegate (object a) {
                    this.RestartEnrollCardCommandFunction();
                }, null));
            }
        }
        public ICommand SendToServerEnrolledCardCommand {
            get {
                return this._sendToServerEnrolledCardCommand ?? (this._sendToServerEnrolledCardCommand = new RelayCommand(delegate (object a) {
                    this.SendToServerEnrolledCardCommandFunction();
                }));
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

        public bool EnrollResultSuccess {
            get {
                return _enrollResultSuccess;
            }
            private set {
                _enrollResultSuccess = value;
                OnPropertyChanged("EnrollResultSuccess");
            }
        }

        private void RestartEnrollCardCommandFunction() {
            _logger.Info("call restart enroll card, prepare to restart enroll card");
            // Only these two keys are forwarded, and they are exactly the ones
            // EnrollCardViewModel.Init reads before it calls Enroll again.
            var navigationArgs = new Dictionary<string, object>{
                {"enrolledEmployeeId", this._enrolledEmployeeId},
                {"allEmployees", this._allEmployees}
            };
            Mediator.Notify("OnNavigationToEnrollCardScreen", navigationArgs);
        }

        /// <summary>
        /// Being async void, this returns to the command at the first await. A failure inside
        /// SendToServer resurfaces at the await and is handled by the catch below.
        /// </summary>
        private async void SendToServerEnrolledCardCommandFunction() {
            _logger.Info("call send To server enrolled card");

            var args = new Dictionary<string, object>();

            bool operationResult = false;
            var errorMessage = string.Empty;
            try {

                IsSendToServerExecutes = true;

                // The blocking SendToServer call runs on the thread pool so the UI thread stays
                // free. The await resumes on the captured WPF context, so the property changes
                // that follow happen on the UI thread.
                await Task.Factory.StartNew(delegate {
                    this._cardEnrollService.SendToServer(this._cardCodeCapturedEventArgs, this._enrolledEmployeeId);
                });

                operationResult = true;

            } catch (Exception ex) {
                _logger.Error(ex, "error send enrolled card to server: err_msg=" + ex.Message);
                operationResult = false;
                errorMessage = ex.Message;
            } finally {
                // Runs on both outcomes, so the busy flag is already cleared before navigation.
                IsSendToServerExecutes = false;
            }

            args.Add("operationResult", operationResult);
            args.Add("errorMessage", errorMessage);

            // The result page receives either true with an empty errorMessage, or false with the
            // exception's message.
            Mediator.Notify("OnNavigationToSendToServerResultScreen", args);
        }
    }
}
