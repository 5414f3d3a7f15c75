using TitlePluginsInterfaces;

namespace BraleLin.ShortCuts.Interfaces
{
    /// <summary>
    /// Something a keyboard shortcut fires in working mode.
    /// </summary>
    internal interface IShortCutSource
    {
        ShortCutKey ShortCut { get; }

        void ProcessShortCut();
    }

    /// <summary>
    /// A model whose shortcut is assigned in a configuration dialog.
    /// </summary>
    internal interface IModelWithShortCut
    {
        string Name { get; }

        ShortCutKey ShortCut { get; }

        void SetShortCut(ShortCutKey key);
    }
}
