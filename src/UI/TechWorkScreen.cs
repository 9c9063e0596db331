/*
 * Shows a maintenance screen with the planned end time, recommended games, social links and a
 * reconnect action. InitWithContext reads the end and current server times from the context. If
 * the data storage exists, the phrase and games come from it. Otherwise they come from builtin
 * templates, and the social settings are kept for the link buttons. A countdown driven by Update
 * holds the Animator's OnTimer flag until it runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Time;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TechScreenArgs
    {
        public TechScreenArgs(int expireTime, int currentTime, string language)
        {
            ExpireServerTime = ServerSide.UserInfoComponents.TimeManager.GetServerDate(expireTime);
            CurrentServerTime = ServerSide.UserInfoComponents.TimeManager.GetServerDate(currentTime);
            Language = language;
            // Raw difference in seconds: expire 1000 and current 400 give 600.
            RemainSeconds = expireTime - currentTime;
        }

        public DateTime CurrentServerTime { get; private set; }
        public DateTime ExpireServerTime { get; private set; }
        public int RemainSeconds { get; private set; }
        public string Language { get; private set; }
    }

    [UiScreen(Type = ScreenType.TechWork)]
    public class TechWorkScreen : MonoBehaviour, IInitWithContext
    {
        private const string TECH_WORK_PHRASE_ID = "TechWorkPlannedTime";
        private const string RECOMMENDED_GAMES_TEMPLATE_NAME = "recommendedGames";
        private const string SOCIAL_SETTINGS_TEMPLATE_NAME = "socialSettings";
        private const string TECH_WORK_RU_PHRASE = "Окончание работ запланировано на {0}";

        [SerializeField]
        private Text _techWorkText;
        [SerializeField]
        private Text _timerPhraseLabel;
        [SerializeField]
        private float _delay;
        [SerializeField]
        private List<RecommendedGameItem> _recommendedGames;

        private string _timerPhrase;
        private float _timer;
        private TechScreenArgs _techScreenArgs;
        private SocialSettings _socialSettings;

        private void Awake()
        {
            // The label's authored text is kept as a format string and filled with the remaining
            // seconds in Update.
            if (_timerPhraseLabel != null)
                _timerPhrase = _timerPhraseLabel.text;
        }

        public void InitWithContext(object context)
        {
            _techScreenArgs = context.GetFromContext<TechScreenArgs>();
            EnableSocialButton(_techScreenArgs.Language.ToUpper());
            var seconds = _techScreenArgs.RemainSeconds;
            // The remaining seconds are added to the device's local clock, not to the server time,
            // so 600 shows the local time ten minutes from now.
            var remainDate = DateTime.Now.AddSeconds(seconds);
            var date = remainDate.ToString("dd/MM/yy H:mm:ss");
            var storage = Storage.GetStorage();

            // With no storage, games and social settings are built from the builtin templates, and
            // a fixed Russian phrase is used in place of the localized one.
            if (storage == null)
            {
                var techScreenTemplate = BuiltinStorage.LoadTemplate(RECOMMENDED_GAMES_TEMPLATE_NAME);
                var recommendedGames = new List<RecommendedGames>();

                foreach (var dv in techScreenTemplate)
                    recommendedGames.Add(new RecommendedGames(null, (Dictionary<string, object>)dv.Value));

                var socialSettingsTemplate = BuiltinStorage.LoadTemplate(SOCIAL_SETTINGS_TEMPLATE_NAME);
                _socialSettings = new SocialSettings(null, socialSettingsTemplate);

                _techWorkText.text = Utils.F(TECH_WORK_RU_PHRASE, date);

                RecommendedGamesInitializeHelper.InitializeGames(recommendedGames, _recommendedGames);
            }
            else
            {
                _techWorkText.text = Utils.F(GeneratorUtils.GetPhrase(storage, TECH_WORK_PHRASE_ID), date);
                RecommendedGamesInitializeHelper.InitializeGames(
                    storage.RecommendedGames.Values.ToList(), _recommendedGames);
            }

            StartTimer();
        }

        private void EnableSocialButton(string currentLanguage)
        {
            // Only the language code RU selects the VK variant. Every other language gets the
            // other button, matching the URL choice in OnCommunityButtonClick.
            var isVk = currentLanguage == "RU";
            GetComponent<Animator>().SetBool("isVK", isVk);
        }

        private void OnEnable()
        {
            // Hides the top panel while this screen is enabled. OnDisable shows it again.
            CommandsStreams.Main.OnNext("UIManager.eventShowTopPanel", false);

            // Args are null until InitWithContext runs, so the flag is only reapplied on later
            // enables.
            if (_techScreenArgs != null)
                EnableSocialButton(_techScreenArgs.Language.ToUpper());
        }

        private void OnDisable()
        {
            CommandsStreams.Main.OnNext("UIManager.eventShowTopPanel", true);
        }

        private void Update()
        {
            if (_timer > 0)
            {
                _timer -= GameTime.DeltaTime;
                if (_timer > 0)
                {
                    // Rounds up so the label never reads 0 while counting: 2.3 shows 3, and 0.4
                    // shows 1.
                    var seconds = (int)_timer + 1;
                    if (_timerPhraseLabel != null)
                        _timerPhraseLabel.text = Utils.F(_timerPhrase, seconds);
                }
                else
                {
                    // Runs once when the timer crosses zero, because afterwards the outer check
                    // stays false.
                    EnableButton(true);
                }
            }
        }

        [UsedImplicitly]
        public void OnCommunityButtonClick()
        {
            var storage = Storage.GetStorage();
            // Storage settings take priority. The template copy from InitWithContext is used
            // without storage, and with neither the click does nothing.
            var socialSettings = storage != null ? storage.SocialSettings : _socialSettings;
            if (socialSettings == null)
                return;
            var isVk = _techScreenArgs.Language.ToUpper() == "RU";
            var url = isVk ? socialSettings.VkUrl : socialSettings.FbUrl;
            Application.OpenURL(url.Url);
        }

        [UsedImplicitly]
        public void OnSiteButtonClick()
        {
            var storage = Storage.GetStorage();
            var socialSettings = storage != null ? storage.SocialSettings : _socialSettings;
            if (socialSettings == null)
                return;
            Application.OpenURL(socialSettings.SiteUrl.Url);
        }

        /// <summary>
        /// Leaves this screen, opens the splash screen with a context, then starts a new connection
        /// to the auth server.
        /// </summary>
        public void OnConnect()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
            CommandsStreams.Main.OnNext(
                "UIManager.openScreenWithContext", ScreenType.SplashScreen,
                true, new object[] { true }.WrapToContext());
            AuthServer.Get().Connect(null, null);
        }

        private void StartTimer()
        {
            _timer = _delay;
            EnableButton(false);
        }

        private void EnableButton(bool enable)
        {
            GetComponent<Animator>().SetBool("OnTimer", !enable);
        }
    }
}
