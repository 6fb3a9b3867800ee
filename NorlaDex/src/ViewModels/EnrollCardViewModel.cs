/*
 * Runs the card-capture step for one employee. The constructor subscribes to the service's capture
 * and exception events. Init stores the employee id and the full employee list, then starts
 * Enroll. A captured code is compared against every card of every employee. Both handlers switch
 * to the UI thread and navigate to the result page with the same five keys that
 * EnrollCardResultViewModel.Init reads. Cancel stops the service and returns to the main enroll
 * screen.
 */
using CardReaders.EventArgs;
using NLog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using NorlaDex.Helpers;
using NorlaDex.Models;
using NorlaDex.Services;

namespace NorlaDex.ViewModels {
    public class EnrollCardViewModel : ObservableObject, IPageViewModel {

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private ICardEnrollService _cardEnrollService;

        private Guid _enrolledEmployeeId = Guid.Empty;
        private List<Employee> _allEmployees = new List<Employee>();

        private ICommand _cancelEnrollCardComamnd;

        public EnrollCardViewModel(ICardEnrollService cardEnrollService) {
            _cardEnrollService = cardEnrollService;
            // Subscribed once, for the life of this instance, so the events from every later
            // Enroll call reach these same handlers.
            _cardEnrollService.CardCodeCaptured += CardCodeCapturedEvent;
            _cardEnrollService.ExceptionOccured += ExceptionOccuredEvent;
        }

        public string Name {
            get {
                return "EnrollCardViewModel";
            }
        }

        public void Init(Dictionary<string, object> args) {
            _logger.Info("start init EnrollCardVM");

            this._enrolledEmployeeId = (Guid)args["enrolledEmployeeId"];

            _allEmployees = (List<Employee>)args["allEmployees"];

            // Called only after both fields are set, because the capture handler reads
            // _enrolledEmployeeId and _allEmployees.
            _cardEnrollService.Enroll();
        }

        public ICommand CancelEnrollCardComamnd {
            get {
                return this._cancelEnrollCardComamnd
                    ?? (this._cancelEnrollCardComamnd = new RelayCommand(delegate (object a) {
                        _logger.Info("call cancel enroll card, stopping enroll...");
                        // The service is cancelled before navigating, so no capture event arrives
                        // for this page after the user has left it.
                        this._cardEnrollService.CancelEnroll();

                        var navigationArgs = new Dictionary<string, object>{
                            {"isNeedLoadUsers", false}
                        };
                        _logger.Info("enroll stopped");
                        Mediator.Notify("OnNavigationToMainEnrollScreen", navigationArgs);
                    }, null));
            }
        }

        private void CardCodeCapturedEvent(object sender, CardCodeCapturedEventArgs e) {
            _logger.Info("card code captured event detected");

            var errorMsg = string.Empty;

            // The scan does not stop at a match: every card of every employee is compared by its
            // string code, so the message names the last match found. For example, a code held by
            // employee A and then by employee B yields a message naming B.
            var enrollResultSuccess = true;
            foreach (var emp in _allEmployees) {
                foreach (var card in emp.Cards) {
                    if (card.Card.GetStringCode().Equals(e.Card.GetStringCode())) {
                        errorMsg = "Карта " + e.Card.GetStringCode() + ", зарегистрирована для сотрудника: " + emp.FullName;
                        enrollResultSuccess = false;
                    }
                }
            }
            // Dispatcher.Invoke runs the navigation on the UI thread and blocks the raising thread
            // until it finishes.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate () {

                var navigationArgs = new Dictionary<string, object>{
                    {"enrolledEmployeeId", this._enrolledEmployeeId},
                    {"cardCodeCapturedEventArgs", e},
                    {"enrollResultSuccess", enrollResultSuccess},
                    {"enrollErrorMessage", errorMsg},
                    {"allEmployees", _allEmployees}
                };

                Mediator.Notify("OnNavigationToEnrollCardResultScreen", navigationArgs);
            }));
        }

        private void ExceptionOccuredEvent(object sender, ExceptionOcceredEventArgs e) {
            _logger.Error("card enroll error: " + e.Message);

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate () {

                var navigationArgs = new Dictionary<string, object>{
                    {"enrolledEmployeeId", this._enrolledEmployeeId},
                    {"cardCodeCapturedEventArgs", e},
                    {"enrollResultSuccess", false},
                    {"enrollErrorMessage", e.Message },
                    {"allEmployees", _allEmployees}
                };
                Mediator.Notify("OnNavigationToEnrollCardResultScreen", navigationArgs);
            }));
        }
    }
}
