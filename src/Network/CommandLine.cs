/*
 * A menu-creatable asset that hands out its argument list only when active, and otherwise a fresh
 * empty list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Network
{
    [CreateAssetMenu]
    public class CommandLine : ScriptableObject {
        public bool IsActive;
        public List<string> ArgumentsList = new List<string>();

        public List<string> GetArgumentList() {
            if (IsActive) {
                return ArgumentsList;
            }
            return new List<string>();
        }
    }
}
