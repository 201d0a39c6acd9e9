using System.Runtime.InteropServices;

namespace com.TORDATRA.BrireRen
{
    /// <summary>
    /// The Win32 SERVICE_STATUS structure that SetServiceStatus takes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_STATUS
    {
        public int serviceType;
        public int currentState;
        public int controlsAccepted;
        public int win32ExitCode;
        public int serviceSpecificExitCode;
        public int checkPoint;
        public int waitHint;
    }

    /// <summary>
    /// The Win32 values of SERVICE_STATUS.currentState.
    /// </summary>
    public enum State
    {
        SERVICE_STOPPED = 0x00000001,
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_RUNNING = 0x00000004,
    }
}
