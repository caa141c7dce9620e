using System.Windows.Controls;

namespace SydaTia.Controls
{
    /// <summary>
    /// The windows' small command buttons.
    /// </summary>
    public class IconButton : Button
    {
    }
}
