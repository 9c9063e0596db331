/*
 * Fills a recommended-game tile with a title, a description and an atlas sprite, and opens the
 * game's Android link on request. The helper pairs each tile with the recommendation whose Slot
 * matches the tile's Slot.
 */
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using Tools;

namespace UI
{
    public class RecommendedGameItem : MonoBehaviour
    {
        public int Slot = 1;

        [SerializeField] private Text _description;
        [SerializeField] private Text _title;
        [SerializeField] private Image _image;

        private RecommendedGames _recommendedGames;

        public void Initialize(RecommendedGames recommendedGame)
        {
            _recommendedGames = recommendedGame;
            _title.text = recommendedGame.Title;
            _description.text = recommendedGame.Description;
            _image.sprite = AtlasManager.Load(recommendedGame.Image);
        }

        public void OpenGame()
        {
            // Initialize must have run first, because the link comes from the stored
            // recommendation.
            Application.OpenURL(_recommendedGames.AndroidAppLink);
        }
    }


    public static class RecommendedGamesInitializeHelper
    {
        public static void InitializeGames(System.Collections.Generic.List<RecommendedGames> recommendedGames, 
            System.Collections.Generic.List<UI.RecommendedGameItem> recommendedItems)
        {
            foreach (var item in recommendedItems)
            {
                var itemSlot = item.Slot;
                // Find returns the first match, so duplicate slots use the earliest entry. An
                // unmatched tile keeps its previous content, and a warning is logged.
                var recommendedGame = recommendedGames.Find((game) => game.Slot == itemSlot);
                
                if (recommendedGame == null)
                {
                    Debug.LogWarning("Cant find recommendedGame with Slot = " + itemSlot);
                    continue;
                }

                item.Initialize(recommendedGame);
            }
        }
    }
}
