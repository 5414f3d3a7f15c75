using SLGPISERVERDLib;

namespace BraleLin
{
    /// <summary>
    /// A GPI input being watched, with the counters last read from it.
    /// </summary>
    public class InputGPIDesc
    {
        public ISLInputGPI InputGPI;
        public string GpiName;
        public int CountUp;
        public int CountDown;
        public int StateUp;
    }
}
