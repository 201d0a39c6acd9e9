// Stand-in for the VisCAM viewer (a separate program that shows STL files): it shows nothing and
// records each file it was started with as a line of VisCAMViewer.log beside itself.
using System;
using System.IO;
using System.Reflection;

static class VisCAMViewer
{
    static void Main(string[] args)
    {
        string log = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VisCAMViewer.log");
        File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
    }
}
