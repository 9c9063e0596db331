/*
 * Fills the other player's main profile page. The constructor pushes the viewed player's name,
 * avatar, level, league and weapon stats into the view, and sets each comparison value beside the
 * local player's own figure from UserInfo. The flag is requested through the command stream and
 * filled in by callback. Entering the page writes the three rate values; disposing and exiting do
 * nothing.
 */
using System;
using ServerSide;
using UI.Screens.PlayerProfile;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    public class MainPagePresenter : IMainPagePresenter
    {
        private readonly IMainPageView _pageView;
        private readonly AnotherPlayerProfileData _userData;

        public MainPagePresenter(IMainPageView pageView, AnotherPlayerProfileData userData)
        {
            var userInfo = UserInfo.GetUserInfo();
            _pageView = pageView;
            _userData = userData;
            _pageView.Username.Value = userData.Username;
            _pageView.PlayerIcon.Value = userData.Avatar;
            // Sends the flag request with the shadow on; the lambda puts the rendered texture into
            // the view when the generator calls back.
            CommandsStreams.Main.OnNext<string, Action<Texture>, bool>(FlagGenerator.FLAG_GENERATOR_EVENT, userData.FlagID, flagTexture => _pageView.PlayerFlag.Value = flagTexture, true);
            _pageView.Level.Value = userData.Level;
            _pageView.LeagueIcon.SetLeague(userData.League);
            _pageView.League.Value = userData.League;
            _pageView.DPSMine.Value = userInfo.GetBestWeapon().GetDps();
            _pageView.DPSTheirs.Value = userData.DPS;
            _pageView.HPMine.Value = userInfo.MaxHealth.CurrentValue;
            _pageView.HPTheirs.Value = userData.HP;
            
            // The skill's start value is added to both sides so the two Psi numbers share one
            // base, e.g. a start of 10 with local power 5 and theirs 3 shows 15 against 13.
            int rank1StartAfter = SkillsUtils.GetStartValue("PSI_POWER");
            _pageView.PsiMine.Value = rank1StartAfter + userInfo.PsiPower.CurrentValue;
            _pageView.PsiTheirs.Value = rank1StartAfter + userData.PSI;
            
            _pageView.WeaponsStats.SetStats(userData.WeaponStats);            
        }
        
        public void Dispose()
        {
            
        }

        public void EnterPage()
        {
            UpdateBottomElements(_userData);
        }

        public void ExitPage()
        {
            
        }

        private void UpdateBottomElements(AnotherPlayerProfileData userData)
        {
            _pageView.PvPWinRate.Value = (float)_userData.PvPWinRate;
            _pageView.CoOpActivity.Value = (float)_userData.CoOpWinRate;
            _pageView.PvEProgress.Value = (float)_userData.PvEWinRate;
        }
    }
}
