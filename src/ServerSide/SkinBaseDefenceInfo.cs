/*
 * Tracks base skins from server data. Update rebuilds the bought, available and ordered lists from
 * the baseSkins dictionary, sets the current skin and publishes EVENT_SKINS_UPDATED.
 * AvailableSkinItemProducts passes through the bank controller's list.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using Tools.MRGS;
using Yarx.Subjects;

namespace ServerSide
{
  public class SkinBaseDefenceInfo
  {
    public const string EVENT_SKINS_UPDATED = "SkinBaseDefenceInfo.SkinsUpdated";

    private const string SKIN_STATUS_KEY = "status";
    private const string SKIN_CURRENT_KEY = "current";
    private const string SKINS_KEY = "baseSkins";
    
    private readonly MrgsBankController _mrgsBankController;

    private Storage _storage;

    public List<int> SkinsBought = new List<int>();
    public List<int> SkinsAvailable = new List<int>();
    public List<int> AllSkinsOrdered = new List<int>();

    public UnityBehavior<int> SkinCurrent = new UnityBehavior<int>(-1);

    public ReactiveList<SkinBankItem> AvailableSkinItemProducts
    {
      get { return _mrgsBankController.AvailableSkinItemProducts; }
    }

    public SkinBaseDefenceInfo( MrgsBankController mrgsBankController )
    {
      _mrgsBankController = mrgsBankController;
    }

    public void Update( Storage storage, Dictionary<string, object> data )
    {
      // Without a baseSkins key the lists stay as they were and no event fires.
      if ( !data.ContainsKey( SKINS_KEY ) )
        return;
      data = JsonUtils.JsonGetDict( SKINS_KEY, data );
      SkinsBought.Clear();
      SkinsAvailable.Clear();
      AllSkinsOrdered.Clear();

      foreach ( var entry in data )
      {
        // Skin keys must be numeric strings, because Int32.Parse throws on any other key.
        var skinId = Int32.Parse( entry.Key );

        var skinData = JsonUtils.JsonGetDict( entry.Key, data );
        var skinStatus = (int) skinData.GetValueAlways( SKIN_STATUS_KEY, 0 );

        // Status 2 puts a skin in the available list and status 4 in the bought list; any other
        // status leaves it out of every list. For example, {"3": {status 4, current 1}, "5":
        // {status 2}} gives bought [3], available [5] and current skin 3.
        switch ( skinStatus )
        {
          case 2:
            SkinsAvailable.Add( skinId );
            AllSkinsOrdered.Add( skinId );
            break;
          case 4:
            SkinsBought.Add( skinId );
            var skinCurrent = (int) skinData.GetValueAlways( SKIN_CURRENT_KEY, 0 );
            if ( skinCurrent == 1 )
            {
              // SkinCurrent changes only when a bought skin is flagged as current; otherwise it
              // keeps its previous value, which starts at -1.
              SkinCurrent.OnNext( skinId );
            }
            AllSkinsOrdered.Add( skinId );
            break;
        }
      }
      
      AllSkinsOrdered.Sort( (a, b) => storage.BaseSkins[a].Order.CompareTo( storage.BaseSkins[b].Order ) );

      CommandsStreams.Main.OnNext( EVENT_SKINS_UPDATED );
    }
  }
}
