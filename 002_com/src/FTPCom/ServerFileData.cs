/*
 * Holds the details of one file or directory entry as plain public fields, including size, date,
 * permission and ownership text.
 */
namespace FTPCom
{
    public class ServerFileData
    {
        public bool isDirectory;
        public string fileName;
        public int size;
        public string type;
        public string date;
        public string permission;
        public string owner;
        public string group;
    }
}
