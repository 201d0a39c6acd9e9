namespace com.TORDATRA.CyroLio
{
    /// <summary>
    /// How a job file given at the start is read: a 3Shape order (3OX), an Exocad job
    /// (constructionInfo) or plain STL files.
    /// </summary>
    public enum FileOpenType
    {
        ThreeOX,
        ConstructionInfo,
        STL
    }
}
