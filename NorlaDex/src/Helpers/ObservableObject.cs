using System.ComponentModel;

namespace NorlaDex.Helpers
{
    /// <summary>
    /// Base for view models; raises PropertyChanged for the name it is given.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
