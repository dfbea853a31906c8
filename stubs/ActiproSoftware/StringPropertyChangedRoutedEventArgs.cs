// Stand-in for the event arguments of a third-party WPF control library that is not to be had
// here; it holds only what NorReports calls. It is compiled into Valdevel.Windows.Controls.
using System.Windows;

namespace ActiproSoftware.Windows
{
    /// <summary>
    /// The old and the new value of a string property that changed.
    /// </summary>
    public class StringPropertyChangedRoutedEventArgs : RoutedEventArgs
    {
        public StringPropertyChangedRoutedEventArgs(string oldValue, string newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string OldValue { get; private set; }
        public string NewValue { get; private set; }
    }
}
