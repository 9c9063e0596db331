/*
 * Pools prefab instances per key and reuses an inactive instance of the key before creating a new
 * one. Get returns its instance activated; HideInstances deactivates all instances so they can be
 * handed out again; Clear destroys everything and forgets every key. Destroyed instances stay in
 * the lists and are skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Screens.FightPrepare {
public class ObjectPool<T> {
    private readonly Dictionary<T, List<GameObject>> _instances = new Dictionary<T, List<GameObject>>();

    public GameObject Get(T id, GameObject prefab) {
        GameObject result = null;

        if (_instances.ContainsKey(id)) {
            foreach (GameObject instance in _instances[id]) {
                // Active instances are in use, and null ones were destroyed, so neither can be
                // reused.
                if (instance == null || instance.activeSelf) {
                    continue;
                }

                result = instance;
                break;
            }
        }

        if (result == null) {
            // The prefab is used only when a new instance is needed. Reuse is by id alone, so the
            // same id with a different prefab returns an old instance.
            result = Create(id, prefab);
        }

        result.SetActive(true);

        return result;
    }

    public void Clear() {
        foreach (List<GameObject> instances in _instances.Values) {
            foreach (GameObject instance in instances) {
                UnityEngine.Object.Destroy(instance);
            }
        }
        // After Clear the pool is empty, and the next Get for any id instantiates again.
        _instances.Clear();
    }

    public GameObject Create(T id, GameObject prefab) {
        var instance = UnityEngine.Object.Instantiate(prefab);
        AddInstance(id, instance);
        BattleManager.FixAudioSources(instance);
        // New instances are left inactive so they count as free until Get activates them.
        instance.SetActive(false);

        return instance;
    }

    void AddInstance(T id, GameObject instance) {
        if (_instances.ContainsKey(id)) {
            _instances[id].Add(instance);
        } else {
            _instances.Add(id, new List<GameObject> { instance });
        }
    }

    public void HideInstances() {
        foreach (List<GameObject> instances in _instances.Values) {
            foreach (GameObject instance in instances) {
                // Destroyed instances stay in the lists and are skipped here.
                if (instance == null) {
                    continue;
                }
                instance.SetActive(false);
            }
        }
    }
}
}
