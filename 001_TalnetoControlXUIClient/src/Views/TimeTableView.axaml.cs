/*
 * Code-behind of the timetable view; it only loads the markup.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class TimeTableView : UserControl
{
    public TimeTableView()
    {
        InitializeComponent();
    }
}
