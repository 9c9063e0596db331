/*
 * Shows how much of one money type, chosen by its code, the user holds, and keeps a Text label in
 * step with it. Start asks the command stream for the user info; the reply subscribes to the
 * user's money list and current warehouse building, then calls Init. Money list events decide
 * which single count is followed, and every count or warehouse change rewrites the label from the
 * template saved in Awake, the count and the warehouse capacity. Subclasses react through
 * ClearAll, Added and Removed.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

public class MoneyBarBase: MonoBehaviour
{
	public Text CountText;

	public Image Image;

	private IDisposable _moneySubscription;

	private IDisposable _countSubscription;
	private IDisposable _warehouseSubscription;
	private string _code;
	protected string _countText;
	private int _countCap;
	/// <summary>
	/// -1 marks that no count has arrived yet; UnsubscribeCount sets 0 instead.
	/// </summary>
	private int _count = -1;

	public string Code { get { return _code; } }

	protected int Count
	{
		get { return _count; }
		private set
		{
			_count = value;
			CountText.text = Utils.F(_countText, value, _countCap);
		}
	}

	/// <summary>
	/// With update set, user info is requested again and SubscribeUser re-binds the money list and
	/// warehouse for the new code; with update false only the stored code changes.
	/// </summary>
	public virtual void ChangeCode(string code, bool update = true)
	{
		_code = code;
		if (update)
		{
			CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", new Action<UserInfo>(SubscribeUser));
		}
	}

	protected virtual void Awake()
	{
		_countText = CountText.text;
	}
	
	protected virtual void Start()
	{
		CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", new Action<UserInfo>(OnGetUserInfo));
	}

	protected virtual void Init()
	{
	}

	protected void OnGetUserInfo(UserInfo userInfo)
	{
		SubscribeUser(userInfo);
		Init();
	}

	private void SubscribeUser(UserInfo userInfo)
	{
		// Old subscriptions are released first, so a repeated call, such as from ChangeCode,
		// leaves one handler per source.
		Utils.DisposeAndSetNull(ref _moneySubscription);
		Utils.DisposeAndSetNull(ref _warehouseSubscription);

		_moneySubscription = userInfo.Money.Subscribe(OnMoneyCountChange);
		_warehouseSubscription = userInfo.Buildings.WarehouseController.CurrentBuilding.Subscribe(OnWarehouseChanged);
	}

	private void OnWarehouseChanged(Building warehouse)
	{
		if (warehouse == null)
		{
			return;
		}

		Building.Warehouse.StorageResource storageResource = warehouse.MetaAsStorage().Resources.Find(
			(Building.Warehouse.StorageResource resource) => resource.MoneyType.Code.ToString() == Code);

		// A warehouse with no slot for this code gives a cap of 0.
		_countCap = storageResource != null ? storageResource.Capacity : 0;
		UpdateCountLabel();
	}

	private void OnMoneyCountChange(Yarx.Subjects.ReactiveListCommand command, UserInfo.MoneyCount[] data)
	{
		if (command == Yarx.Subjects.ReactiveListCommand.Clear)
		{
			UnsubscribeCount();
			ClearAll();
		}
		else if (command == Yarx.Subjects.ReactiveListCommand.Add)
		{
			// Add carries a single element in data[0]; any other code is ignored.
			if (data[0].Code == _code)
			{
				SubscribeCount(data[0]);
				Added(data[0]);
			}
		}
		else if (command == Yarx.Subjects.ReactiveListCommand.AddRange)
		{
			int index = Utils.IndexOf(data, x => x.Code == _code);
			if (index >= 0)
			{
				SubscribeCount(data[index]);
				Added(data[index]);
			}
		}
		else if (command == Yarx.Subjects.ReactiveListCommand.Remove)
		{
			int index = Utils.IndexOf(data, x => x.Code == _code);
			if (index >= 0)
			{
				UnsubscribeCount();
				Removed(data[index]);
			}
		}
		else if (command == Yarx.Subjects.ReactiveListCommand.NewList)
		{
			// NewList replaces the whole list: a matching entry is followed and reported after
			// ClearAll, otherwise the count drops to 0.
			int removeIndex = Utils.IndexOf(data, x => x.Code == _code);
			if (removeIndex >= 0)
			{
				SubscribeCount(data[removeIndex]);
				ClearAll();
				Added(data[removeIndex]);
			}
			else
			{
				UnsubscribeCount();
			}
		}
	}

	protected virtual void ClearAll()
	{
	}

	protected virtual void Added(UserInfo.MoneyCount data)
	{
	}

	protected virtual void Removed(UserInfo.MoneyCount data)
	{
	}

	private void UnsubscribeCount()
	{
		Utils.DisposeAndSetNull(ref _countSubscription);
		Count = 0;
	}

	private void SubscribeCount(UserInfo.MoneyCount data)
	{
		Utils.DisposeAndSetNull(ref _countSubscription);

		Count = data.Count.CurrentValue;
		_countSubscription = data.Count.Subscribe(OnCountChange);
	}

	private void OnCountChange(int newCount)
	{
		Count = newCount;
	}

	protected virtual void UpdateCountLabel()
	{
		CountText.text = Utils.F(_countText, Count, _countCap);
	}

	protected virtual void OnDestroy()
	{
		Utils.DisposeAndSetNull(ref _moneySubscription);
		Utils.DisposeAndSetNull(ref _countSubscription);
		Utils.DisposeAndSetNull(ref _warehouseSubscription);
	}
}
