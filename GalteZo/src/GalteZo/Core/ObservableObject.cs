using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalteZo.Core
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged by property name.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
