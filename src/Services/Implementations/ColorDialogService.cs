/*
 * Shows the Windows Forms colour dialog starting from the given WPF colour, converting the
 * channels both ways. The choice is written back into color only when the user confirms.
 */
using System.Windows.Forms;
using BraleLin.Services.Interfaces;
using Color = System.Windows.Media.Color;

namespace BraleLin.Services.Implementations
{
    /// <summary>
    /// The Windows Forms colour dialog, as OptionsDialog uses it.
    /// </summary>
    internal class ColorDialogService : IColorDialogService
    {
        public bool SelectColor(ref Color color)
        {
            using (var dlg = new ColorDialog())
            {
                // Both colour types hold the same four byte channels, so alpha, red, green and
                // blue carry over as they are.
                dlg.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    // On cancel, color keeps its value.
                    return false;
                }
                color = Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                return true;
            }
        }
    }
}
