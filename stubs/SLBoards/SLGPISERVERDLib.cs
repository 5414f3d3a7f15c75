// Plain stand-in for the SL GPI server type library (SLGPISERVERDLib): the interfaces the program
// calls on the GPI device, which it reaches by COM class id.
namespace SLGPISERVERDLib
{
    public enum CGPITypes
    {
    }

    public interface SLGPIMgr
    {
        void Rescan(int rescan);
        void GetCountOfGPIs(out int count);
        void GetGPIInfoByIndex(int index, out string name, out CGPITypes type, out int channel);
        void CreateGPIByName(string name, out object gpi);
    }

    public interface ISLInputGPI
    {
        void GetStats(out int countUp, out int countDown, out int stateUp);
    }
}
