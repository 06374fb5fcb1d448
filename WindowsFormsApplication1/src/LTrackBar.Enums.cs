namespace WindowsFormsApplication1
{
    /// <summary>
    /// Direction of LTrackBar's bars. Declared in this namespace so that LTrackBar.cs finds it
    /// before System.Windows.Forms.Orientation.
    /// </summary>
    public enum Orientation
    {
        Horizontal_LR,
        Horizontal_RL,
        Vertical_TB,
        Vertical_BT
    }

    /// <summary>
    /// The last mouse event LTrackBar saw.
    /// </summary>
    public enum MouseStatus
    {
        Enter,
        Leave,
        Down,
        Up
    }
}
