namespace BraleLin.GPIEvents.Interfaces
{
    /// <summary>
    /// Something a GPI input fires in working mode.
    /// </summary>
    internal interface IGPIEventSource
    {
        string GPIEventName { get; }

        void ProcessGPIEvent();
    }

    /// <summary>
    /// A model whose GPI input is assigned in a configuration dialog.
    /// </summary>
    internal interface IModelWithGPIEvent
    {
        string GPIEventName { get; }

        void SetGPIEvent(string gpi_name);
    }
}
