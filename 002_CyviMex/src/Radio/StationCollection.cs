/*
 * An ObservableCollection of stations registered for WPF cross-thread synchronization; its private
 * lock guards access by bound views.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace CyviMex.Radio
{
    public class StationCollection : ObservableCollection<RadioStation>
    {
        private object _lockObject = new object();

        public StationCollection()
        {
            BindingOperations.EnableCollectionSynchronization(this, _lockObject);
        }
    }
}
