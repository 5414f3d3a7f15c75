namespace BraleLin.Models
{
    /// <summary>
    /// Runs what a special button (Abort all, Stop all, Take...) stands for.
    /// </summary>
    internal interface ISpecialButtonsProcessor
    {
        void ProcessSpecialButton(string name);
    }
}
