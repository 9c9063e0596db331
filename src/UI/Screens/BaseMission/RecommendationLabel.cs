/*
 * Serializable label that appears only when there is a recommendation. Its title is the localized
 * phrase formatted with the item's title.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.BaseMission
{
    [Serializable]
    public class RecommendationLabel
    {
        private const string EQUIPMENT_RECOMMENDATION_PHRASE =  "EquipmentRecommendation {0}";
        public GameObject LabelObject;
        public Text Title;

        public void Initialize(RecommendationView.EquipmentRecommendation equipment, string itemTitle)
        {
            var storage = ServerData.Storage.GetStorage();
            LabelObject.SetActive(equipment != RecommendationView.EquipmentRecommendation.None);
            // The title is set even while the label is hidden for None.
            Title.text = Utils.F(storage.GetPhrase(EQUIPMENT_RECOMMENDATION_PHRASE), itemTitle);
        }
    }
}
