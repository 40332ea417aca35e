using System.ComponentModel;
using System.Runtime.Serialization;

namespace RealPresenceContent.ViewModel
{
    /// <summary>
    /// Base of the view models. Marked DataContract so that data classes deriving from it can be
    /// read with DataContractJsonSerializer.
    /// </summary>
    [DataContract]
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
