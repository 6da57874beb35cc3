// Stand-in for the MonthCalendar date picker of the outside library J832.Wpf.BagOTricksLib, which
// can't be had here. It is WPF's own Calendar, whose SelectedDate (DateTime?) is what
// AppointmentControl binds and reads.
using System.Windows.Controls;

namespace Microsoft.Samples.KMoore.WPFSamples.DateControls
{
	public class MonthCalendar : Calendar
	{
	}
}
