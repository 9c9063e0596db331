/*
 * Builds the payment-context JSON attached to purchases. A context records which purchase flow it
 * came from and, for battle purchases, the fight; for multi-offers, it records the offer id.
 * GetJsonData gathers the string fields, and GetJson serializes and logs them. The shared Common
 * and FromBase instances are created lazily on first access and then reused.
 */
using Assets.Scripts.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using ServerData;
using UnityEngine;

public class PaymentContext
{
	public enum StatTypeE
	{
		Common,
		FastFromBase,
		FastFromBattle,
		MultiOffer
	}

	private readonly int _userId;
	private readonly StatTypeE _statType;
	private readonly LocalGameType _gameType;
	private string _fightId;
	private readonly int? _multiOfferId;

	public PaymentContext(StatTypeE type)
	{
		_statType = type; // на всякий случай
	}

	/// <summary>
	/// Only this constructor sets the fight fields, which GetJsonData reads for FastFromBattle.
	/// </summary>
	public PaymentContext(StatTypeE statType, int userId, LocalGameType gameType, string fightId)
	{
		_statType = statType;
		_userId = userId;
		_gameType = gameType;
		_fightId = fightId;
	}

	public PaymentContext(StatTypeE statType, int multiOfferId) : this(statType)
	{
		_multiOfferId = multiOfferId;
	}

	private static PaymentContext _common;
	public static PaymentContext Common
	{
		get { return _common ?? (_common = new PaymentContext(StatTypeE.Common)); }
	}

	private static PaymentContext _fromBase;
	public static PaymentContext FromBase
	{
		get { return _fromBase ?? (_fromBase = new PaymentContext(StatTypeE.FastFromBase)); }
	}

	public StatTypeE Type { get { return _statType; } }

	private Dictionary<string, string> GetJsonData()
	{
		// "fast" holds the enum's numeric value as text; e.g. a MultiOffer context with offer id 7
		// serializes to {"fast":"3","multiofferId":"7"}.
		var data = new Dictionary<string, string>
		{
			{"fast", ((int) _statType).ToString()}
		};
		if (_statType == StatTypeE.FastFromBattle)
		{
			data.Add("fight_type", GetFightType());
			data.Add("fight_id", _fightId);
		}
		if (_multiOfferId != null)
		{
			data.Add("multiofferId", _multiOfferId.Value.ToString());
		}
		
		return data;
	}

	private string GetFightType()
	{
		return _gameType.GetIdentifier();
	}

	public string GetJson()
	{
		var json = JsonConvert.SerializeObject(GetJsonData());
		Debug.Log(Utils.F("<color=lime><b>>>> PaymentContext.GetJson: {0}</b></color>", json));

		return json;
	}
}
