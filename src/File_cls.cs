using System;

namespace WelvaTro
{
    public class File_cls
    {
        public string Name { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Both properties start as empty strings rather than null, though the public setters can
        /// still assign null.
        /// </summary>
        public File_cls()
        {
            this.Name = "";
            this.Version = "";
        }
    }
}
