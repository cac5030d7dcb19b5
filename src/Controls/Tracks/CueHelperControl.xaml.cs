/*
 * A user control that places itself on a parent Canvas through Position, writing Canvas.Left only
 * when the value differs from the stored field.
 */
namespace LaunchPad.Core.Controls.Tracks
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for CueHelperControl.xaml
  /// </summary>
  public partial class CueHelperControl : UserControl
  {
    private double position;

    public CueHelperControl()
    {
      this.InitializeComponent();
    }

    public double Position
    {
      get
      {
        return this.position;
      }

      set
      {
        // The field and Canvas.Left are set together, so Position reads back the last value
        // written here, not a Left set elsewhere.
        if (this.position != value)
        {
          this.SetValue(Canvas.LeftProperty, value);
          this.position = value;
        }
      }
    }
  }
}
