using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalveZo.Morphis.UI.ViewModels
{
    /// <summary>
    /// Change notice for bindings, plus a record of the model properties changed since creation.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private readonly HashSet<string> registeredChanges = new HashSet<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Names of the properties passed to RegisterChangeEvent.
        /// </summary>
        protected IReadOnlyCollection<string> RegisteredChanges => registeredChanges;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChangedEvent(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        protected void RegisterChangeEvent(string propertyName)
        {
            registeredChanges.Add(propertyName);
        }
    }
}
