/*
 * Base class that raises INotifyPropertyChanged events for derived models.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IxvaVan.Common
{
    public class PropertyChangeBase : INotifyPropertyChanged
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so a setter can call this
        /// with no argument. OnChanged needs the name passed in explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected void OnChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
