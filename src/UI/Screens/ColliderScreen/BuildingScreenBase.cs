/*
 * A base screen for upgrading one building. A subclass supplies the BuildingController for its
 * meta type, and InitWithContext binds the screen to it. Every emission of the controller's
 * current building redraws the level labels and the price of the next level. BuyUpgrade buys the
 * next level and, when an Animator is present, fills the old and new level labels and fires
 * "Animate"; OnUpgradeAnimationFinished then redraws from the controller. Subscriptions are
 * dropped before each re-init and on disable.
 */
using System.Collections.Generic;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Reactor;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.ColliderScreen
{
    public abstract class BuildingScreenBase<TMeta> : MonoBehaviour, IInitWithContext where TMeta : ContentEntity
    {
        private const string LEVEL_REQUIRED_KEY = "NeedLvlUpCase";
        private const string LEVEL_DESC_KEY = "LvlTextUpCase";
        private const string NEXT_LEVEL_UPGRADE_VALUE_KEY = "NextLevelUpgradeValue";

        [SerializeField] private List<Text> _currentLevel;
        [SerializeField] private Text _nextLevelForAnimation;
        [SerializeField] private Text _nextLevel;
        [SerializeField] private ResourcesContainer _price;
           
        protected Yarx.CompositeDisposable _subscriptions;

        protected BuildingController<TMeta> _buildingController;
        private Storage _storage;
        private Animator _animator;

        public virtual void InitWithContext(object context)
        {
            _storage = Storage.GetStorage();
            _animator = GetComponent<Animator>();
            _buildingController = GetBuildingController(UserInfo.GetUserInfo());

            if (_buildingController.IsUpgradeAvailable())
            {
                _buildingController.MarkUpgradeAsVisible();
            }

            // Dropping the previous container first keeps repeated InitWithContext calls from
            // stacking redraw handlers.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new Yarx.CompositeDisposable
            {
                _buildingController.CurrentBuilding.Subscribe(
                    building =>
                    {
                        // The emitted building is ignored, and every redraw reads fresh state from
                        // the controller.
                        UpdateScreenInformation();
                    })
            };
        }

        protected abstract BuildingController<TMeta> GetBuildingController(UserInfo userInfo);

        public virtual void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void BuyUpgrade()
        {
            // Two gates must pass, an available upgrade and the controller's CanBuyNext; otherwise
            // the call does nothing.
            if (!_buildingController.IsUpgradeAvailable())
            {
                return;
            }

            if (_buildingController.CanBuyNext(true))
            {
                _buildingController.BuyNextUpgrade();

                string levelPhrase = GeneratorUtils.GetPhrase(_storage, LEVEL_REQUIRED_KEY);
                // The level labels get the current level minus one, so they keep showing the old
                // level while the animation label shows the new one. For example, if
                // GetCurrentLevel returns 4 after the purchase, the labels read 3 and 4.
                _currentLevel.ForEach(text =>
                {
                    text.text = Utils.F(levelPhrase, _buildingController.GetCurrentLevel() - 1);
                });

                _nextLevelForAnimation.text = Utils.F(levelPhrase, _buildingController.GetCurrentLevel());

                // Without an Animator no trigger fires, and the labels hold these values until the
                // next UpdateScreenInformation call.
                if (_animator != null)
                {
                    _animator.SetTrigger("Animate");
                    _nextLevel.text = Utils.F(GeneratorUtils.GetPhrase(_storage, NEXT_LEVEL_UPGRADE_VALUE_KEY), _buildingController.GetCurrentLevel());
                }
            }
        }

        public void OnUpgradeAnimationFinished()
        {
            UpdateScreenInformation();
        }

        protected virtual void UpdateScreenInformation()
        {
            string levelPhrase = GeneratorUtils.GetPhrase(_storage, LEVEL_REQUIRED_KEY);
            _currentLevel.ForEach(text =>
            {
                text.text = Utils.F(levelPhrase, _buildingController.GetCurrentLevel());
            });

            // Below the maximum, the price and the label refer to the level after the current one;
            // at level 2 both show level 3. At the maximum the price is hidden and _nextLevel
            // keeps its last text.
            if (!_buildingController.IsMaxLevel())
            {
                int nextLevel = _buildingController.GetCurrentLevel() + 1;
                _price.Show(_buildingController.GetPrice(nextLevel));
                _nextLevel.text = Utils.F(GeneratorUtils.GetPhrase(_storage, NEXT_LEVEL_UPGRADE_VALUE_KEY), nextLevel);
            }
            else
            {
                _price.Hide();
            }
        }
    }
}
