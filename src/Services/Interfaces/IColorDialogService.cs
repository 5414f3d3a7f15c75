using System.Windows.Media;

namespace BraleLin.Services.Interfaces
{
    internal interface IColorDialogService
    {
        /// <summary>
        /// Lets the user pick a colour, starting from the given one; false when cancelled.
        /// </summary>
        bool SelectColor(ref Color color);
    }
}
