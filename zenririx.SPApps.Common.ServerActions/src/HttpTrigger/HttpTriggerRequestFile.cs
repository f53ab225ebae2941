/*
 * Describes one file sent with an HTTP trigger request: its path, extension, name and size, as
 * settable properties with no checks. ToString returns Path, so the object prints as its path in
 * string formatting or joins. That text is null when Path was never set.
 */
namespace zenririx.SPApps.Common.ServerActions.HttpTrigger
{
    public partial class HttpTriggerRequestFile
    {
        private string path;
        private string extension;
        private string name;
        private long size;
        public HttpTriggerRequestFile()
        {
        }

        public string Path
        {
            get
            {
                return path;
            }

            set
            {
                path = value;
            }
        }

        public string Extension
        {
            get
            {
                return extension;
            }

            set
            {
                extension = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        public long Size
        {
            get
            {
                return size;
            }

            set
            {
                size = value;
            }
        }

        public override string ToString() => this.Path;
    }
}
