namespace com.TORDATRA.CyroLio
{
    /// <summary>
    /// Tells the start whether a window has already ended the application's work (a merge done or
    /// cancelled), so that no further window is run.
    /// </summary>
    static class MainFormManager
    {
        public static bool ToExitApplication = false;
    }
}
