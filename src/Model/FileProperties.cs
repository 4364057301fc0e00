/*
 * A plain data holder for one downloadable file: its name, URL and hash, progress as bytes read
 * against total bytes, and a completion flag, with no logic of its own.
 */
namespace BrariRel.Model
{
    public class FileProperties
    {
        public string filename
        {
            get;
            set;
        }
        public string url
        {
            get;
            set;
        }
        public string hash
        {
            get;
            set;
        }
        public double bytesRead
        {
            get;
            set;
        }
        public double totalBytes
        {
            get;
            set;
        }
        public bool completed
        {
            get;
            set;
        }
    }
}
