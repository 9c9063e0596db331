/*
 * Describes one template from a manifest. Its identity fields are fixed at construction, while the
 * downloaded bytes and the IsInternal flag are set later during syncing. IsInternal starts true,
 * so entries count as bundled until Mark says otherwise.
 */
using System.IO;

namespace DataManager
{
public class FileInfo
{
    public FileInfo(string name, string path, string url, string hash)
    {
        Name = name;
        Path = path;
        Url = url;
        Hash = hash;
        IsInternal = true;
    }

    public string Name { get; private set; }
    public string Url { get; private set; }
    public string Path { get; private set; }
    public string Hash { get; private set; }
    public byte[] FileBinary { get; set; }
    public bool IsInternal { get; set; }

    public override string ToString()
    {
        return string.Format("Path {0}, Name {1}, Url {2}, Hash {3}", Path, Name, Url, Hash);
    }

    public enum Status
    {
        None,
        Internal,
        External,
        Remote,
    }
}
}
