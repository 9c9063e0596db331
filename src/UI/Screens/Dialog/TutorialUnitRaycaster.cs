/*
 * While none of three offer screens is the top screen, a left mouse press in a frame casts a
 * physics ray from the main camera through the cursor. If the first collider hit, or its direct
 * parent, carries a TutorialUnit, the unit's identifier is published as a raycast event for the
 * story logic.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UI.Screens.Story;
using UI.Screens.BaseMission;

namespace UI.Screens.Dialog
{
    public class TutorialUnitRaycaster : MonoBehaviour
    {
        List<ScreenType> _screenTypes;

        private void Awake()
        {
            // Screens that suppress raycasting while they are on top of the UI stack.
            _screenTypes = new List<ScreenType>()
            { ScreenType.CompanionOfferScreen, ScreenType.ArmorOfferScreen, ScreenType.WeaponOfferScreen };
        }

        void Update()
        {
            if (_screenTypes.Contains(UIManager.GetTopScreen()))
            {
                return;
            }

            // GetMouseButtonDown is true only on the frame of the press, so one press sends at
            // most one event.
            if (Input.GetMouseButtonDown(0) && Camera.main != null)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit))
                {
                    GameObject subscribedGameObject = hit.collider.gameObject;

                    TutorialUnit tutorialUnit = subscribedGameObject.GetComponent<TutorialUnit>();

                    bool isHitParent = tutorialUnit == null;
                    if (isHitParent)
                    {
                        // Only the direct parent is searched, not further ancestors.
                        Transform parent = hit.collider.gameObject.transform.parent;
                        if (parent != null)
                        {
                            tutorialUnit = parent.GetComponent<TutorialUnit>();
                        }
                    }

                    if (tutorialUnit != null)
                    {
                        CommandsStreams.Main.OnNext(
                            "StoryController.EventRaycastUnitWithId",
                            tutorialUnit.Identifier
                        );
                    }
                }
            }
        }
    }
}
