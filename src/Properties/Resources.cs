namespace BraleLin.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The program's settings key under HKEY_CURRENT_USER, the one MainModel keeps its file in.
        /// </summary>
        internal static string Path_Reg_ApplSettings => Models.MainModel.s_appRegPath;
    }
}
