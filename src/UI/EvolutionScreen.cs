/*
 * Base for item screens that show upgrade and evolution status. A subclass assigns Animator and
 * CurrentItem, then calls SetUpgradeState before SetEvolutionInfo, because SetEvolutionInfo
 * decides which texts to fill from the state the first call stored. The evolve button either sends
 * an evolution command, which opens a before-and-after popup on success, or shows an info panel
 * explaining what is missing.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide.Commands;
using UI.Screens;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using UserInfo = ServerSide.UserInfo;

namespace UI
{
    public abstract class EvolutionScreen : MonoBehaviour
    {
        /// <summary>
        /// The animator's State integer receives these values: Upgradable 0, MaxLevel 2,
        /// NotEnoughResources 3, CanEvolve 4, HaveEvoButNotEnoughPieces 5 and
        /// HaveEvoButNotEnoughSciLevel 6. No member has the value 1.
        /// </summary>
        private enum State
        {
            Upgradable,
            MaxLevel = 2,
            NotEnoughResources,
            CanEvolve,
            HaveEvoButNotEnoughPieces,
            HaveEvoButNotEnoughSciLevel,
        }
        
        [SerializeField, Header("Evolution part")] protected Text _puzzleValue;
        [SerializeField] protected Text _puzzleMax;
        [SerializeField] protected Text _sciLevelNeededValue;
        [SerializeField] protected Text _skillValueCurrentLevelOnNextGrade;
        [SerializeField] protected Text _skillValueMaxLevelOnNextGrade;
        [SerializeField] protected Text _getPartsPlaceButtonTitle;
        [SerializeField] protected Animator _haveLinkAnimator;
        [SerializeField] protected Image _nextGradeIcon;

        private static readonly int UpgradeStateParam = Animator.StringToHash("State");
        private static readonly int CanEvolveParam = Animator.StringToHash("CanEvolve");
        private static readonly int HaveLinkParam = Animator.StringToHash("HaveLink");
        private static readonly int IsEvolveShow = Animator.StringToHash("isEvolveShow");
        
        protected Animator Animator;

        /// <summary>
        /// User info is fetched on first use and then reused for the lifetime of the component.
        /// </summary>
        protected UserInfo UserInfoCached => _userInfo ?? (_userInfo = UserInfo.GetUserInfo());
        protected IItemInfo CurrentItem;
        
        private UserInfo _userInfo;

        private State _evoState;

        /// <summary>
        /// Below max level, the state depends only on whether the user can pay GetUpgradePrice(0).
        /// At max level without pieces, the state is MaxLevel. With pieces, CanEvolve is tested
        /// first, then the scientific level, then the piece count, so an item lacking both shows
        /// the scientific level state. If every check passes but the item still cannot evolve, the
        /// state falls back to MaxLevel.
        /// </summary>
        protected void SetUpgradeState()
        {
            _evoState = State.Upgradable;
            
            if (CurrentItem.HasMaxLevel())
            {
                if (!CurrentItem.HasPieces())
                {
                    _evoState = State.MaxLevel;
                } 
                else if (CurrentItem.CanEvolve())    
                {
                    _evoState = State.CanEvolve;
                }
                else if (!CurrentItem.HasEnoughSciLevelToEvolve())
                {
                    _evoState = State.HaveEvoButNotEnoughSciLevel;
                }
                else if (!CurrentItem.HasEnoughPiecesToEvolve())
                {
                    _evoState = State.HaveEvoButNotEnoughPieces;
                }
                else
                {
                    _evoState = State.MaxLevel;
                }
            }
            else
            {
                _evoState = UserInfoCached.HasEnoughResources(CurrentItem.GetUpgradePrice(0)) ? State.Upgradable : State.NotEnoughResources;
            }

            Animator.SetInteger(UpgradeStateParam, (int) _evoState);
        }

        protected void SetEvolutionInfo()
        {
            var hasPieces = CurrentItem.HasPieces();
            Animator.SetBool(CanEvolveParam, hasPieces);
            
            if (hasPieces)
            {
                // Falls back to the current class when there is no next class, so the piece
                // maximum is still shown at the last grade.
                var targetWeaponClass = CurrentItem.GetNextClass() ?? CurrentItem.GetCurrentClass();
                _puzzleValue.text = CurrentItem.Item.FindRecipe().GetCurrentRequiredItemsCount().ToString();
                _puzzleMax.text = CurrentItem.GetEvolutionPiecesCount(targetWeaponClass).ToString();
                
                // The level and grade texts are filled only for their matching states, and other
                // states leave the previous text in place.
                if (_evoState == State.HaveEvoButNotEnoughSciLevel)
                {
                    var nextClass = CurrentItem.GetNextClass();
                    _sciLevelNeededValue.text = CurrentItem.GetEvolutionScientificLevel(nextClass).ToString();
                }

                if (_evoState == State.HaveEvoButNotEnoughPieces)
                {
                    _skillValueCurrentLevelOnNextGrade.text =
                        Mathf.RoundToInt(CurrentItem.GetParamValueCurrentLevelOnNextGrade()).ToString();
                    _skillValueMaxLevelOnNextGrade.text =
                        Mathf.RoundToInt(CurrentItem.GetParamValueMaxLevelOnNextGrade()).ToString();

                    _nextGradeIcon.sprite = CurrentItem.LoadNextGradeImage();
                }
            }
        }

        [UsedImplicitly]
        public void OnGotoScreenClick()
        {
            var recipe = CurrentItem.GetRecipe();
            recipe?.GoToItemReceivePlace(true);
        }

        [UsedImplicitly]
        public void OnEvolveClick()
        {
            if (_evoState == State.CanEvolve)
            {
                // The copy taken before sending becomes the popup's previous item, paired with
                // CurrentItem as it reads when the success callback runs.
                var currentItemCopy = CurrentItem.Clone();
                var command = new ItemEvolutionCommand(CurrentItem)
                {
                    OnSuccess = response => ShowEvolvePopup(currentItemCopy),
                    OnError = Debug.LogError
                };

                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }
            else
            {
                // Any state other than CanEvolve, including Upgradable or MaxLevel, opens the info
                // panel instead of sending a command.
                ShowEvolveInfo();
            }
        }

        private void ShowEvolveInfo()
        {
            Animator.SetBool(IsEvolveShow, true);

            var recipe = CurrentItem.GetRecipe();
            if (recipe != null)
            {
                _getPartsPlaceButtonTitle.text = recipe.GetRecipeButtonTitle();
            }

            StartCoroutine(Utils.DoFrameLater(this, () => { SetPiecesReceivingPlace(recipe); }));
        }

        [UsedImplicitly]
        public virtual void HideEvolveInfo()
        {
            Animator.SetBool(IsEvolveShow, false);
        }

        private void SetPiecesReceivingPlace(ItemRecipes recipe)
        {
            // The link is off when the item has no recipe, which ShowEvolveInfo can pass in.
            bool canGoToPlace = recipe != null && recipe.CanGoToReceivingPlace();
            _haveLinkAnimator.SetBool(HaveLinkParam, canGoToPlace);
        }

        private void ShowEvolvePopup(IItemInfo previousItem)
        {
            var popupContext = Utils.WrapToContext(new[] {previousItem, CurrentItem});
            UIManager.OpenScreen(ScreenType.PopupEvolveItem, popupContext);
        }
    }
}
