/*
 * At startup, finds the battle point nearest the player and keeps only its objects active,
 * deactivating those of every other point and applying the nearest point's fog settings. Test
 * mode, which measures from the main camera instead of the player unit, only holds in the editor
 * when no QualitySettingsController is in the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class StartupLODs : MonoBehaviour
{
    public bool testMode;
    public List<Positions> battlePoints;
    private Camera _cameraMain;
    private void Start()
    {
        if (!Application.isEditor)
            testMode = false;
        else
        {
            QualitySettingsController qualitySettingsController =
            FindObjectOfType<QualitySettingsController>();
            if (qualitySettingsController)
                testMode = false;
        }

        StartCoroutine(DisableObjects());
    }

    private IEnumerator DisableObjects()
    {
        Transform playerTransform;

        if (testMode)
            playerTransform = GetMainCamera().transform;
        else
        {
            // Outside test mode the coroutine waits until a player unit exists.
            yield return new WaitUntil(() => Unit.GetPlayerUnit() != null);
            playerTransform = Unit.GetPlayerUnit().transform;
        }

        Positions nearBattlePoint = null;
        var distanceToNearBattlePoint = float.PositiveInfinity;

        for (int i = 0; i < battlePoints.Count; i++)
        {
            // Any point without a transform stops the whole pass, so nothing is deactivated or
            // enabled.
            if (null == battlePoints[i].battlePointTransform)
            {
                UnityEngine.Debug.LogWarning("[Warning] Please note that you didn't defined any " +
                    "transforms for StartupLODs");
                yield break;
            }
    
            var distance = Vector3.Distance(battlePoints[i].battlePointTransform.position,
                playerTransform.position);
            if (distance < distanceToNearBattlePoint)
            {
                nearBattlePoint = battlePoints[i];
                distanceToNearBattlePoint = distance;
            }
        }

        // Other points are switched off before the nearest is switched on; null entries in objects
        // are skipped.
        for (int i = 0; i < battlePoints.Count; i++)
        {
            if (battlePoints[i] == nearBattlePoint)
                continue;

            for (int j = 0; j < battlePoints[i].objects.Length; j++)
            {
                if (battlePoints[i].objects[j] == null)
                    continue;

                battlePoints[i].objects[j].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < nearBattlePoint.objects.Length; i++)
        {
            if (nearBattlePoint.objects[i] == null)
                continue;

            nearBattlePoint.objects[i].gameObject.SetActive(true);
            nearBattlePoint.fogParams.Apply();
        }
    }

    [System.Serializable]
    public class Positions
    {
        public Transform battlePointTransform;
        public Transform[] objects;
        public FogParams fogParams;
    }
    
    private Camera GetMainCamera()
    {
        // The main camera is looked up once and cached.
        return _cameraMain ?? (_cameraMain = Camera.main);
    }
}
