// Plain stand-in for the title target's licence interface. The licence check casts the device's
// title target to it; nothing here implements it, so without a real device the check refuses.
public interface ISLTitleSecurity
{
    void CheckSoftwareID(uint softwareId, out int isSoftStarted);
}
