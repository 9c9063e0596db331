// Stand-in for the engine's UnityEngine.AssetBundleManifest: the bundles a manifest bundle lists, read from its plain form,
// one bundle a line with its direct dependencies: "<name>" or "<name>: <dependency> <dependency> ...".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, string[]> _dependencies = new Dictionary<string, string[]>();

        internal AssetBundleManifest(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                string[] parts = line.Split(':');
                if (parts[0].Trim().Length > 0)
                {
                    _dependencies[parts[0].Trim()] = parts.Length > 1 ? parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                }
            }
        }

        public string[] GetAllAssetBundles()
        {
            return _dependencies.Keys.ToArray();
        }

        // Its dependencies and theirs, as the engine's manifest gives them.
        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var next = new Queue<string>(new[] { assetBundleName });
            while (next.Count > 0)
            {
                string[] direct;
                if (_dependencies.TryGetValue(next.Dequeue(), out direct))
                {
                    foreach (string dependency in direct.Where(d => d != assetBundleName && !all.Contains(d)))
                    {
                        all.Add(dependency);
                        next.Enqueue(dependency);
                    }
                }
            }
            return all.ToArray();
        }
    }
}
