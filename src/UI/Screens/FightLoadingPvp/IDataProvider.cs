namespace UI.Screens.FightLoadingPvp
{
    /// <summary>
    /// Key-value store for small persistent values.
    /// </summary>
    public interface IDataProvider
    {
        int GetInt(string key, int defaultValue);
        void SetInt(string key, int value);
        void Save();
    }
}
