/*
 * Exposes the serialized widgets of the other player's main profile page through typed read-only
 * properties, so that code reached through the page visitor can push values into them. Each
 * property returns its inspector-assigned field, and the view writes no data itself. AcceptVisitor
 * builds the weapon icon lookup before handing the view to the visitor.
 */
using UI.Screens.LeagueScreen;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    public sealed class AnotherPlayerProfileMainPageView : PageView<IMainPagePresenter>, IMainPageView
    {
        [SerializeField]
        StringToText _username;
        [SerializeField]
        IntToTextElement _level;
        [SerializeField]
        SpriteToImage _playerIcon;
        [SerializeField]
        TextureToRawImage _playerFlag;
        [SerializeField]
        StringToText _rank;
        [SerializeField]
        InfoToLeagueElement _league;
        [SerializeField]
        LeagueIcon _leagueIcon;
        [SerializeField]
        IntToTextElement _dpsMine;
        [SerializeField]
        IntToTextElement _dpsTheirs;
        [SerializeField]
        IntToTextElement _hpMine;
        [SerializeField]
        IntToTextElement _hpTheirs;
        [SerializeField]
        IntToTextElement _psiMine;
        [SerializeField]
        IntToTextElement _psiTheirs;
        [SerializeField]
        FloatToBottomElement _pvpWinRate;
        [SerializeField]
        FloatToBottomElement _coopActivity;
        [SerializeField]
        FloatToBottomElement _pveProgress;
        [SerializeField]
        WeaponsStats _weaponsStats;

        public StringToText Username { get { return _username; } }
        public IntToTextElement Level { get { return _level; } }
        public SpriteToImage PlayerIcon { get { return _playerIcon; } }
        public TextureToRawImage PlayerFlag { get { return _playerFlag; } }
        public StringToText Rank { get { return _rank; } }
        public InfoToLeagueElement League { get { return _league; } }
        public LeagueIcon LeagueIcon { get { return _leagueIcon; } }
        public IntToTextElement DPSMine { get { return _dpsMine; } }
        public IntToTextElement DPSTheirs { get { return _dpsTheirs; } }
        public IntToTextElement HPMine { get { return _hpMine; } }
        public IntToTextElement HPTheirs { get { return _hpTheirs; } }
        public IntToTextElement PsiMine { get { return _psiMine; } }
        public IntToTextElement PsiTheirs { get { return _psiTheirs; } }
        public WeaponsStats WeaponsStats { get { return _weaponsStats; } }
        public FloatToBottomElement PvPWinRate { get { return _pvpWinRate; } }
        public FloatToBottomElement CoOpActivity { get { return _coopActivity; } }
        public FloatToBottomElement PvEProgress { get { return _pveProgress; } }

        public override void AcceptVisitor(IPageVisitor visitor)
        {
            // LoadIcons has to run before the visitor, because WeaponsStats.SetStats looks up each
            // weapon kind in the dictionary that LoadIcons builds. If the visitor ran first, that
            // lookup would hit an unbuilt dictionary.
            _weaponsStats.LoadIcons();

            // The cast makes overload resolution pick the Visit overload for the main page
            // interface, so the visitor handles this view as the main page.
            visitor.Visit((IMainPageView)this);
        }
    }
}
