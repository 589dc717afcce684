using System.ComponentModel;

namespace TelviMex.Core.Models
{
    /// <summary>
    /// Base of the setting and print models: tells bound views which property changed.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
