/*
 * Shows the equipment upgrade recommendation as a progress widget joined by a line to an anchor on
 * the 3D hero model, and opens the matching upgrade screen when pressed. Initialize hides the
 * object for None. Otherwise it caches the line transform and UI camera, cancels any earlier
 * coroutine and subscriptions, and starts a coroutine that waits for the model controller. Once
 * the model is loaded, FindAttachPoints collects the tagged anchors, and from then on Update
 * redraws the line every frame. The view camera and the model controller are both obtained through
 * request callbacks over the main command stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Yarx;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.BaseMission
{
    public class RecommendationButton : MonoBehaviour
    {
        public const string EVENT_OPEN_RECOMENDATION = "RecommendationButton.eventOpenRecommendation";
        public const string ARMOR_ANCHOR_POINT_TAG = "UIArmorAnchor";
        public const string WEAPON_ANCHOR_POINT_TAG = "UIWeaponAnchor";
        public const string CONSUMABLE_ANCHOR_POINT_TAG = "UIConsumableAnchor";

        [SerializeField] private UpgradeProgress _upgradeProgress;
        [SerializeField] private UILineRenderer _lineRenderer;
        [SerializeField] private RectTransform _circle;
        /// <summary>
        /// Anchors found under the model. This stays null until the first successful search, which
        /// keeps Update from drawing.
        /// </summary>
        private List<Transform> _endLinePoints;
        private RecommendationView.EquipmentRecommendation _equipmentRecommendation;
        private List<WeaponInfo> _usedWeapons;
        private Camera _uiCamera;
        private Camera _viewCamera;
        private RectTransform _lineTransform;
        private CompositeDisposable _subscriptions;

        private Camera ViewCamera
        {
            get
            {
                // If no handler answers, the field stays null and the request is repeated on the
                // next access; DrawLine then logs a warning and skips the frame.
                if (_viewCamera == null)
                {
                    CommandsStreams.Main.OnNext<Action<Camera>>("FightPrepareCharacterView.eventGetCameraTarget", cam => { _viewCamera = cam; });
                }
                return _viewCamera;
            }
        }

        private void Initialize()
        {
            _lineTransform = _lineRenderer.gameObject.transform as RectTransform;
            // The root canvas camera is the one used in DrawLine to convert screen points into the
            // line's local space.
            _uiCamera = GetComponentInParent<Canvas>().rootCanvas.worldCamera;
        }

        public void Initialize(RecommendationView.EquipmentRecommendation equipment, int level, int maxLevel, List<WeaponInfo> usedWeapons)
        {
            _equipmentRecommendation = equipment;
            _usedWeapons = usedWeapons;
            var active = equipment != RecommendationView.EquipmentRecommendation.None;
            gameObject.SetActive(active);
            if (active)
            {
                Initialize();
                // Re-initializing cancels the previous wait and subscriptions, so only one set of
                // handlers redraws the line.
                StopAllCoroutines();
                Utils.DisposeAndSetNull(ref _subscriptions);
                _upgradeProgress.Initialize(level, maxLevel);
                var equipmentAnchorPointTag = GetEquipmentAnchorPointTag(equipment);
                StartCoroutine(InitializeLinesOnModelLoaded(equipmentAnchorPointTag));
            }
        }

        private IEnumerator InitializeLinesOnModelLoaded(string anchorPointTag)
        {
            RecommendationModelController modelController = null;
            // Asks again once per frame for as long as no handler has supplied the controller.
            while (modelController == null)
            {
                CommandsStreams.Main.OnNext<Action<RecommendationModelController>>("RecommendationModelController.Get",
                    controller => { modelController = controller; });
                yield return null;
            }
            IDisposable subscription = modelController.IsModelLoaded
                .Subscribe(isModelLoaded =>
                {
                    if (isModelLoaded)
                    {
                        FindAttachPoints(anchorPointTag, modelController.gameObject);
                    }
                });
            // Models load at other times too; only a model placed under this controller's
            // hierarchy triggers a fresh anchor search.
            IDisposable onChangeWeapon = CommandsStreams.Main.Subscribe<GameObject>("PlayerModelLoader.playerModelLoaded", model =>
            {
                if (model.transform.IsChildOf(modelController.transform))
                {
                    FindAttachPoints(anchorPointTag, modelController.gameObject);
                }
            });
            // Stored so that a later Initialize or OnDisable can dispose both subscriptions
            // together.
            _subscriptions = new CompositeDisposable() { subscription, onChangeWeapon};
        }

        private void FindAttachPoints(string anchorPointTag, GameObject attachPointParent)
        {
            var heroModelRoot = attachPointParent.transform;
            // Every descendant with the tag is collected; DrawLine chooses among them on each
            // call.
            _endLinePoints = Utils.FindChildrenByTag(heroModelRoot, anchorPointTag);
            DrawLine(_endLinePoints);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Update()
        {
            // Redrawn every frame so the line follows the model and the camera as they move.
            if (_endLinePoints != null)
            {
                DrawLine(_endLinePoints);
            }
        }

        private void DrawLine(List<Transform> endPoints)
        {
            if (ViewCamera == null)
            {
                Debug.LogWarning("Cant find view camera ");
                return;
            }
            if (endPoints == null)
            {
                Debug.LogWarning("Cant find anchor point ");
                return;
            }

            Vector2 endPosition = GetNearestToViewCameraAnchorPoint(endPoints);

            // The end point arrives in view-camera screen pixels and is converted to the line's
            // local space through the UI camera. The line starts at the local origin, the line
            // object's own pivot, and the circle marks the end.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_lineTransform, endPosition, _uiCamera, out endPosition);
            _lineRenderer.Points[0] = Vector3.zero;
            _lineRenderer.Points[1] = endPosition;
            _circle.anchoredPosition = endPosition;
            // Points is edited in place, so the renderer is told to rebuild its mesh.
            _lineRenderer.SetVerticesDirty();
        }

        /// <summary>
        /// Picks the anchor with the smallest screen depth z, the one nearest the view camera, so
        /// the line meets the visible side of the model. Destroyed entries are skipped; if none
        /// remain, the result is Vector2.zero, the screen's bottom-left corner.
        /// </summary>
        private Vector2 GetNearestToViewCameraAnchorPoint(List<Transform> endPoints)
        {
            var result = Vector2.zero;
            float minDistance = float.MaxValue;
            for (int i = 0; i < endPoints.Count; i++)
            {
                if (endPoints[i] == null)
                {
                    continue;
                }

                Vector3 pointOnScreenPosition = ViewCamera.WorldToScreenPoint(endPoints[i].transform.position);
                if (pointOnScreenPosition.z < minDistance)
                {
                    minDistance = pointOnScreenPosition.z;
                    result = pointOnScreenPosition;
                }
            }
            return result;
        }

        private string GetEquipmentAnchorPointTag(RecommendationView.EquipmentRecommendation equipment)
        {
            // Both weapon slots share one anchor tag, and Ally uses the consumable tag. None
            // yields null, although Initialize never asks for it, and unknown values throw.
            switch (equipment)
            {
            case RecommendationView.EquipmentRecommendation.None:
                return null;
            case RecommendationView.EquipmentRecommendation.PrimaryWeapon:
            case RecommendationView.EquipmentRecommendation.SecondWeapon:
                return WEAPON_ANCHOR_POINT_TAG;
            case RecommendationView.EquipmentRecommendation.Armor:
                return ARMOR_ANCHOR_POINT_TAG;
            case RecommendationView.EquipmentRecommendation.Ally:
                return CONSUMABLE_ANCHOR_POINT_TAG;
            default:
                throw new ArgumentOutOfRangeException("equipment", equipment, null);
            }
        }

        public void ShowEquipmentUpgrade()
        {
            // Handed to BottomConroller.OpenScreen; when invoked, it closes the
            // UpgradeRecomendation screen.
            var closeActionAfterOpenScreen = new Action(()=>UIManager.CloseScreen(ScreenType.UpgradeRecomendation));
            CommandsStreams.Main.OnNext(EVENT_OPEN_RECOMENDATION);

            var userInfo = UserInfo.GetUserInfo();
            switch (_equipmentRecommendation)
            {
            case RecommendationView.EquipmentRecommendation.None:
                break;
            case RecommendationView.EquipmentRecommendation.PrimaryWeapon:
                // Weapon entries are taken by slot from the list given to Initialize, index 0 for
                // primary and 1 for second, so that list needs both.
                BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Production, ScreenType.WeaponUpgrade, Utils.WrapToContext(_usedWeapons[0]), closeActionAfterOpenScreen);
                break;
            case RecommendationView.EquipmentRecommendation.SecondWeapon:
                BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Production, ScreenType.WeaponUpgrade, Utils.WrapToContext(_usedWeapons[1]), closeActionAfterOpenScreen);
                break;
            case RecommendationView.EquipmentRecommendation.Armor:
                BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Production, ScreenType.ArmorUpgrade, new object(), closeActionAfterOpenScreen);
                break;
            case RecommendationView.EquipmentRecommendation.Ally:
                BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Hangar, ScreenType.CompanionsProfile, new object(), closeActionAfterOpenScreen);
                break;
            default:
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
