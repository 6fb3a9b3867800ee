/*
 * Result page after a send to the cloud. Init takes the outcome and message from the navigation
 * arguments, and the return command hands the outcome to the main page as its reload flag.
 */
using System.Collections.Generic;
using System.Windows.Input;
using NorlaDex.Helpers;
using NorlaDex.Models;

namespace NorlaDex.ViewModels
{
    /// <summary>
    /// Shows whether an enrolment reached the cloud; back on the main page the employees are
    /// loaded again after a successful send.
    /// </summary>
    public class SendToServerResultViewModel : ObservableObject, IPageViewModel
    {
        private bool _operationResult;
        private string _errorMessage;
        private ICommand _returnToMainScreenCommand;

        public string Name
        {
            get { return ViewModelsNames.SendToServerResultViewModel.ToString(); }
        }

        public void Init(Dictionary<string, object> args)
        {
            // Both keys must be present, or the indexer throws KeyNotFoundException. The casts
            // need a bool and a string, and the string may be null.
            OperationResult = (bool)args["operationResult"];
            ErrorMessage = (string)args["errorMessage"];
        }

        public bool OperationResult
        {
            get { return _operationResult; }
            private set
            {
                _operationResult = value;
                OnPropertyChanged("OperationResult");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public ICommand ReturnToMainScreenCommand
        {
            get
            {
                return _returnToMainScreenCommand ?? (_returnToMainScreenCommand = new RelayCommand(_ =>
                {
                    var args = new Dictionary<string, object>
                    {
                        { "isNeedLoadUsers", OperationResult }
                    };
                    Mediator.Notify(ApplicationMessages.OnNavigationToMainEnrollScreen.ToString(), args);
                }));
            }
        }
    }
}
