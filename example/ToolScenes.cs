// The engine's part of a tool scene: the tool's object and the scene objects its serialized fields point at.
using System;
using UnityEngine;

namespace Example
{
    public static class ToolScenes
    {
        // A tool scene: its one object, with the scene objects its serialized fields point at.
        public static void Start(Type tool)
        {
            var go = new GameObject(tool.Name);
            go.SetActive(false);
            Component component = go.AddComponent(tool);
            if (component is Tools.GlobeHexEditor.GlobeEditor)
            {
                var globe = new GameObject("Globe");
                globe.transform.SetParent(new GameObject("GlobeRoot", typeof(Animator)).transform);
                StartObjects.Set(component, "_globe", globe);
                StartObjects.Set(component, "_hexMesh", new Material(Shader.Find("Standard")));
                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            }
            go.SetActive(true);
        }
    }
}
