/*
 * Holds the installer's settings, read from appsettings.json: the server address prefix, the names
 * of the version file, archive, executable and install folder, and the parts that build the
 * archive name.
 */
using System.Runtime.Serialization;

namespace Installer.Core
{
    [DataContract]
    public class Appsettings
    {
        [DataMember]
        public string FileControlVersion { get; set; }

        [DataMember]
        public string Host_port { get; set; }

        [DataMember]
        public string NameFile { get; set; }

        [DataMember]
        public string ExeFileName { get; set; }

        [DataMember]
        public string ZipPrefix { get; set; }

        [DataMember]
        public string Format { get; set; }

        [DataMember]
        public string RemoteVersion { get; set; }

        [DataMember]
        public string FolderName { get; set; }
    }
}
