// Stand-in for the installer engine (WiX v3 Burn): a package of the bundle, as its manifest would describe it.
namespace BurnHost
{
    public class Package
    {
        public Package(string id, string sourcePath, string downloadUrl = null)
        {
            Id = id;
            SourcePath = sourcePath;
            DownloadUrl = downloadUrl;
        }

        public string Id { get; }

        /// <summary>The file beside the bundle; when it is missing the engine asks the application to resolve it.</summary>
        public string SourcePath { get; }

        public string DownloadUrl { get; }

        /// <summary>Set when installing the package leaves a restart pending (as a framework redistributable may).</summary>
        public bool RequiresRestart { get; set; }
    }
}
