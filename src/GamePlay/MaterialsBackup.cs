/*
 * Records each renderer's material array the first time MadeBackup runs and assigns those arrays
 * back on Reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay
{
    public class MaterialsBackup
    {
        private bool _hasBackup;
        private Dictionary<Renderer, Material[]> _backup = new Dictionary<Renderer, Material[]>();

        public void MadeBackup(TargetMaterialsSettings[] targets)
        {
            // Later calls are ignored even if they pass other targets, so only the first target
            // list is ever restored.
            if (_hasBackup)
                return;
            
            foreach (var settings in targets)
            {
                if(settings==null)
                    continue;
                
                if(settings.Renderer==null)
                    continue;
                
                // A renderer listed twice keeps its first snapshot.
                if (!_backup.ContainsKey(settings.Renderer))
                    _backup[settings.Renderer] = settings.Renderer.materials;
            }

            _hasBackup = true;
        }

        public void Reset()
        {
            // Before any backup nothing happens; the snapshot is kept after a restore, so Reset
            // can be called on each enable.
            if (_hasBackup)
            {
                foreach (var kv in _backup)
                {
                    kv.Key.materials = kv.Value;
                }
            }
        }
    }
}
