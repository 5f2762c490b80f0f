using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalveZo.Morphis.UI.ViewModels
{
    /// <summary>
    /// Change notice for bindings.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChangedEvent(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises the change event for a model property whose value really changed.
        /// </summary>
        protected void RegisterChangeEvent(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
