/*
 * Keeps one reactive counter per patrol point id; Get creates a counter at 0 on first use, and
 * Update fills counters from the stashCounters dictionary. Existing counters receive new values
 * instead of being replaced, so anyone holding an object from Get keeps getting updates.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide
{
  public class PatrollingCount
  {
    private readonly Dictionary<int, UnityBehavior<int>> _patrollingCount = new Dictionary<int, UnityBehavior<int>>();

    private const string PATROLLING_COUNT_KEY = "stashCounters";

    public UnityBehavior<int> Get( int pointId )
    {
      if(!_patrollingCount.ContainsKey( pointId ))
      {
        _patrollingCount[pointId] = new UnityBehavior<int>( 0 );
      }

      return _patrollingCount[ pointId ];
    }

    public void Update( Dictionary<string, object> data )
    {
      if(!data.ContainsKey( PATROLLING_COUNT_KEY ))
      {
        return;
      }

      var patrollingCount = JsonUtils.JsonGetDict( PATROLLING_COUNT_KEY, data );
      // Points missing from the data keep their last value; an entry such as "7": 3 sets point 7
      // to 3.
      foreach( var entry in patrollingCount )
      {
        var pointId = Utils.ToInt( entry.Key );
        var patrollingCnt = entry.Value.CastToInt();

        if(_patrollingCount.ContainsKey( pointId ))
        {
          _patrollingCount[ pointId ].OnNext( patrollingCnt );
        }
        else {
          _patrollingCount[ pointId ] = new UnityBehavior<int>( patrollingCnt );
        }
      }
    }
  }
}
