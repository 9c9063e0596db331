/*
 * The main page view of another player's profile. It exposes display elements for name, level,
 * icon, flag, rank and league. It pairs mine and theirs values for DPS, HP and psi. It also shows
 * weapon stats and bottom figures for PvP win rate, co-op activity and PvE progress.
 */
using UI.Screens.LeagueScreen;


namespace UI.Screens.AnotherPlayerProfile
{
    public interface IMainPageView : IPageView<IMainPagePresenter>
    {
        StringToText Username { get; }
        IntToTextElement Level { get; }
        SpriteToImage PlayerIcon { get; }
        TextureToRawImage PlayerFlag { get; }
        StringToText Rank { get; }
        InfoToLeagueElement League { get; }
        LeagueIcon LeagueIcon { get; }
        IntToTextElement DPSMine { get; }
        IntToTextElement DPSTheirs { get; }
        IntToTextElement HPMine { get; }
        IntToTextElement HPTheirs { get; }
        IntToTextElement PsiMine { get; }
        IntToTextElement PsiTheirs { get; }
        WeaponsStats WeaponsStats { get; }
        FloatToBottomElement PvPWinRate { get; }
        FloatToBottomElement CoOpActivity { get; }
        FloatToBottomElement PvEProgress { get; }
    }
}
