/*
 * Reads files under the archive's "assets/" folder synchronously, treating the file at
 * Application.dataPath as a zip archive. Init must be called before Load. It indexes each entry
 * under "assets/" by name, ignoring case, and keeps the entry's zip index and uncompressed size.
 * Close releases the archive and the stream that Init opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Yarx;

namespace ResourceManagment
{
    public class SyncStreamingAssetsLoader
    {
        private struct Entry
        {
            public long Index;
            public long Size;

            public Entry(long index, long size)
            {
                Index = index;
                Size = size;
            }
        }

        /// <summary>
        /// Names match without regard to case, so "assets/UI" and "assets/ui" are the same key.
        /// </summary>
        private Dictionary<string, Entry> _entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        private FileStream _fs = null;
        private ZipFile _zipFile = null;

        public SyncStreamingAssetsLoader()
        {

        }

        public void Init()
        {
            _entries.Clear();
            _fs = File.OpenRead(UnityEngine.Application.dataPath);
            _zipFile = new ZipFile(_fs);

            var enumerator = _zipFile.GetEnumerator();
            while(enumerator.MoveNext())
            {
                // Only entries whose names start with "assets/" are indexed; every other entry in
                // the archive is ignored.
                var zipEntry = enumerator.Current as ZipEntry;
                if(zipEntry.Name.StartsWith("assets/"))
                {
                    _entries.Add(zipEntry.Name, new Entry(zipEntry.ZipFileIndex, zipEntry.Size));
                }
            }
        }

        public void Close()
        {
            if(null != _zipFile)
            {
                _zipFile.Close();
            }

            if(null != _fs)
            {
                _fs.Close();
            }
        }

        public byte[] Load(string filePath)
        {
            byte[] result = null;
            // The path is relative to the assets folder, e.g. "Bundles/ui" looks up
            // "assets/Bundles/ui". Null is returned when no such entry was indexed.
            var jarEntryName = "assets/" + filePath;
            Entry entry;
            if(!_entries.TryGetValue(jarEntryName, out entry))
            {
                return null;
            }

            using (var ins = _zipFile.GetInputStream(entry.Index))
            {
                result = new byte[entry.Size];
                // Reads the whole uncompressed entry, looping until a buffer of its recorded
                // size is filled; the size is cast to int.
                int offset = 0;
                while (offset < (int)entry.Size)
                {
                    int read = ins.Read(result, offset, (int)entry.Size - offset);
                    if (read <= 0)
                    {
                        break;
                    }
                    offset += read;
                }
            }

            return result;
        }
    }
}
