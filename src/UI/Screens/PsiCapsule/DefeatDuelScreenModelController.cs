/*
 * Drives the 3D model on a duel defeat screen, showing the opposing player with their armor and
 * first weapon. After Initialize, a Player posted on EVENT_LOAD_PLAYER is loaded through the
 * custom player loader. Once the model arrives, it gets the defeat trigger, a weapon-kind animator
 * setup and the view's defeat loading settings.
 */
using static Network.AcceptData;
using ServerData;
using static ServerData.Item;
using UI.Screens.FightPrepare;
using UI.Screens.MissionRewardsPvP;
using UnityEngine;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.PsiCapsule
{
    public class DefeatDuelScreenModelController : EnemyScreenModelController
    {
        public const string EVENT_LOAD_PLAYER = "DefeatDuelScreenModelController.LoadPlayer";

        [SerializeField]
        private CustomPlayerLoader _playerLoader;
        
        public override void Initialize(Camera camera)
        {
            base.Initialize(camera);
            CommandsStreams.Main.Subscribe<Player>(EVENT_LOAD_PLAYER, OnRequestLoadPlayer).WhileAlive(this);
        }

        protected override void UpdateSettings(GameObject modelView)
        {
            // Models without PsiCapsuleModelViewSettings, or whose defeat settings are null, keep
            // their current settings.
            var psiCapsuleModelViewSettings = modelView.GetComponent<PsiCapsuleModelViewSettings>();
            if (psiCapsuleModelViewSettings == null)
                return;
            var settings = psiCapsuleModelViewSettings.DefeatLoadingSettings;
            if (settings != null)
                ApplySettings(settings);
        }
        
        private void OnRequestLoadPlayer(Player killerInfo)
        {
            var storage = Storage.GetStorage();
            // The weapon is looked up before loading so the load callback can set the weapon-kind
            // animation.
            ItemWeapon weapon = storage.GetWeapon(killerInfo.FirstWeaponItemId);
            _playerLoader.Load(killerInfo.ArmorId, killerInfo.FirstWeaponItemId,
                model => UpdateSettings(weapon, model));
        }
        
        private void UpdateSettings(ItemWeapon weapon, GameObject model)
        {
            var animator = model.GetComponent<Animator>();
            animator.SetTrigger("DefeatScreen");
            PvpWinnersPedestal.SetWeaponKindAnimator(weapon.Kind.Type, animator);
            // Calls the one-argument overload, which applies the defeat loading settings from the
            // model.
            UpdateSettings(model);
        }
    }
}
