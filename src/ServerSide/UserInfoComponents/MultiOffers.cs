/*
 * Tracks the time-limited multi-offer state from server updates and exposes it as reactive values.
 * UpdateData reads the "multioffers" block and sets the active window. It then merges each offer
 * id with the static storage definitions into MultiOfferInfo entries, held in a list with a
 * wrapping cursor. Each MultiOfferInfo keeps its rewards and a reactive bought flag, and Buy sends
 * a purchase command carrying a PaymentContext with the offer id. The active flag is cleared when
 * the data is incomplete, the window has passed, or every offer is bought.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using Tools.MRGS;
using Yarx;
using Yarx.Subjects;
using Subjects = Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{

/// <summary>
///     Предложения за ограниченное время
/// </summary>
public class MultiOffers
{
    private const string MULTI_OFFERS_KEY = "multioffers";

    /// <summary>
    /// Starts false; UpdateData pushes true once a valid unexpired window arrives and false
    /// whenever the offers become inactive.
    /// </summary>
    private readonly Subjects.UnityBehavior<bool> _isActiveAsObservable = new Subjects.UnityBehavior<bool>(false);
    private readonly MrgsBankController _mrgsBankController;
    private readonly CyclicIterator<MultiOfferInfo> _items = new CyclicIterator<MultiOfferInfo>();
    private readonly Storage _storage;
    private bool _isActive;

    public MultiOffers(MrgsBankController mrgsBankController)
    {
        _mrgsBankController = mrgsBankController;
        _storage = Storage.GetStorage();
    }

    /// <summary>
    ///     Время старта активной акции
    /// </summary>
    public System.DateTime StartTime { get; private set; }

    /// <summary>
    ///     Время окончания активной акции
    /// </summary>
    public System.DateTime EndTime { get; private set; }

    /// <summary>
    ///     Активно благодаря времени?
    /// </summary>
    /// <value><c>true</c> если активно; иначе, <c>false</c>.</value>
    public bool IsActive
    {
        // Also checks the clock, so the offer reads as inactive once EndTime passes, even without
        // a new UpdateData call.
        get { return _isActive && TimeManager.Get().Now < EndTime; }
    }

    public Subjects.UnityBehavior<bool> IsActiveAsObservable
    {
        get { return _isActiveAsObservable; }
    }

    /// <summary>
    ///     Доступные многопредложения
    /// </summary>
    /// <value>Предложения</value>
    public CyclicIterator<MultiOfferInfo> Items
    {
        get { return _items; }
    }

    /// <summary>
    ///     Список товаров
    /// </summary>
    public ReactiveList<MultiOfferBankItem> AvailableMultiOfferProducts
    {
        get { return _mrgsBankController.AvailableMultiOfferProducts; }
    }

    /// <summary>
    /// Entries merge by offer id: new ids are added only if the static storage defines them, and
    /// known ids just refresh their bought flag. Entries missing from the update are kept, and a
    /// missing "multioffers" key leaves all previous state untouched.
    /// </summary>
    public void UpdateData(Dictionary<string, object> data)
    {
        // если нет МО вовсе, то сразу выходим
        if (!data.ContainsKey(MULTI_OFFERS_KEY))
        {
            return;
        }
        var multiOffersInfo = JsonUtils.JsonGetDict(MULTI_OFFERS_KEY, data);

        // признак наличия МО
        _isActive = multiOffersInfo.ContainsKey("lastUpdateTime") && multiOffersInfo.ContainsKey("items") &&
                    multiOffersInfo.ContainsKey("closeTime");

        // если МО отсутствует сразу выходим
        if (!_isActive)
        {
            // Clearing resets the cursor too, so Items.Current becomes null.
            _items.Clear();
            _isActiveAsObservable.OnNext(false);
            return;
        }

        // получаем время окончания действия МО
        var updateTimeInSec = JsonUtils.JsonGetInt("lastUpdateTime", multiOffersInfo);
        var closeTimeInSec = JsonUtils.JsonGetInt("closeTime", multiOffersInfo);
        // Both values are Unix seconds; StartTime comes from lastUpdateTime.
        StartTime = Utils.CreateFromUnixTime(updateTimeInSec);
        EndTime = Utils.CreateFromUnixTime(closeTimeInSec);

        // проверяем не вышло ли время для полученного с сервера многопредложения
        if (!IsActive)
        {
            _items.Clear();
            _isActiveAsObservable.OnNext(false);
            return;
        }

        // True is published before the items are read, so if every offer turns out bought, this
        // same call follows it with false.
        _isActiveAsObservable.OnNext(true);
        var multiOffers = JsonUtils.JsonGetDict("items", multiOffersInfo);
        if (multiOffers == null || multiOffers.Count <= 0)
        {
            // An empty items block clears the list but leaves the active flag and the observable
            // at true.
            _items.Clear();
            return;
        }

        var storageMultiOffers = _storage.Multioffers;

        foreach (var pair in multiOffers)
        {
            var multiOfferId = Convert.ToInt32(pair.Key);
            var multiOfferSlotsData = JsonUtils.CastToDictonary(pair.Value);
            var alreadyExist = _items.Find(item => item.StorageMultiOffer.Id == multiOfferId);
            // если в наших данных нет такого многопредложения
            if (alreadyExist == null)
            {
                // ищем в хранилище серверных данных
                Multioffers storageMultiOffer;
                if (!storageMultiOffers.TryGetValue(multiOfferId, out storageMultiOffer))
                {
                    // Ids unknown to the static storage are skipped without notice.
                    continue;
                }

                // нашли! добавляем его в наши данные
                var multiOffer = new MultiOfferInfo(_storage, storageMultiOffer, multiOfferSlotsData);
                _items.Add(multiOffer);
                // The list is re-sorted after every insert. Current is not moved; the sort moves
                // the cursor index along with the current item.
                _items.Sort((a, b) => a.StorageMultiOffer.CompareTo(b.StorageMultiOffer));
                continue;
            }
            // A known offer keeps its rewards; only its bought flag is refreshed.
            alreadyExist.UpdateData(multiOfferSlotsData);
        }
        // Active only while at least one offer is unbought; an empty list, e.g. when every id was
        // skipped, also yields false.
        _isActive = _items.Any(item => !item.Bought.CurrentValue);
        if (!_isActive)
        {
            _isActiveAsObservable.OnNext(false);
        }
    }

    /// <summary>
    ///     Информация акции из многопредложения
    /// </summary>
    public sealed class MultiOfferInfo
    {
        /// <summary>
        /// Set from the server's "bought" field, early by Buy, and finally by the purchase result.
        /// </summary>
        private readonly UnityBehavior<bool> _bought = new UnityBehavior<bool>(false);
        private readonly List<MultiofferRewards> _rewards = new List<MultiofferRewards>();

        public MultiOfferInfo(Storage storage, Multioffers storageMultiOffer,
            Dictionary<string, object> multiOfferSlotsData)
        {
            StorageMultiOffer = storageMultiOffer;

            // Rewards are resolved once, here, from each slot's multiofferRewardId; a missing id
            // defaults to -1, and ids absent from storage are left out.
            var storageRewards = storage.MultiofferRewards;
            var multioffersRewardsSlots = JsonUtils.JsonGetDict("slots", multiOfferSlotsData);
            foreach (var value in multioffersRewardsSlots.Values)
            {
                var rewardSlot = JsonUtils.CastToDictonary(value);
                var multiofferRewardId = JsonUtils.JsonGetInt("multiofferRewardId", rewardSlot, -1);
                MultiofferRewards multiofferRewards;
                if (storageRewards.TryGetValue(multiofferRewardId, out multiofferRewards))
                {
                    _rewards.Add(multiofferRewards);
                }
            }

            UpdateData(multiOfferSlotsData);
        }

        /// <summary>
        ///     Объект из статической базы данных
        /// </summary>
        /// <value>Объект из статической базы данных</value>
        public Multioffers StorageMultiOffer { get; private set; }

        /// <summary>
        ///     Признак покупки этой акции
        /// </summary>
        public UnityBehavior<bool> Bought
        {
            get { return _bought; }
        }

        /// <summary>
        ///     Список наград за акцию
        /// </summary>
        public List<MultiofferRewards> Rewards
        {
            get { return _rewards; }
        }

        /// <summary>
        /// Any non-zero "bought" value counts as bought.
        /// </summary>
        public void UpdateData(Dictionary<string, object> multiOfferSlotsData)
        {
            // признак покупки этой акции
            _bought.OnNext(JsonUtils.JsonGetInt("bought", multiOfferSlotsData) != 0);
        }

        /// <summary>
        /// Marks the offer bought at once, then posts the purchase command with the SKU, a wrapped
        /// callback and a MultiOffer PaymentContext. When the callback fires, it passes the result
        /// to the caller first and then sets the bought flag to that result, so a false result
        /// clears the early mark.
        /// </summary>
        public void Buy(Action<bool> onBuyCallback)
        {
            var context = new PaymentContext(PaymentContext.StatTypeE.MultiOffer, StorageMultiOffer.Id);
            Action<bool> callback = result =>
            {
                if (onBuyCallback != null)
                {
                    onBuyCallback(result);
                }
                _bought.OnNext(result);
            };
            _bought.OnNext(true);
            CommandsStreams.Main.OnNext("BankPayments.eventBuyConsumableWithCallbacl", StorageMultiOffer.Sku, callback,
                context);
        }
    }

    /// <summary>
    /// A list with a wrapping cursor: out-of-range indexes wrap around, so Next from the last item
    /// gives the first, and Previous from the first gives the last. While empty, Current is null
    /// and the index is -1.
    /// </summary>
    public sealed class CyclicIterator<T> where T : class
    {
        private readonly List<T> _innerList;
        private int _currentIndex;

        public CyclicIterator()
        {
            _innerList = new List<T>();
            _currentIndex = -1;
        }
        
        public void Add(T item)
        {
            _innerList.Add(item);
            // The first item added to an empty list becomes Current at index 0.
            if (Current == null)
            {
                MoveNext();
            }
        }
        
        public void Clear()
        {
            _innerList.Clear();
            _currentIndex = -1;
            Current = null;
        }

        public T Current { get; private set; }

        /// <summary>
        /// Reads go through ConvertIndex, so these throw InvalidOperationException when the list is
        /// empty.
        /// </summary>
        public T Previous => this[_currentIndex - 1];

        public T Next => this[_currentIndex + 1];

        public void MoveNext()
        {
            SetCurrent(_currentIndex + 1);
        }

        public void MovePrevious()
        {
            SetCurrent(_currentIndex - 1);
        }

        public T this[int index] => _innerList[ConvertIndex(index)];

        /// <summary>
        /// Wraps the index before storing it, which keeps _currentIndex within 0..Count-1.
        /// </summary>
        public void SetCurrent(int index)
        {
            _currentIndex = ConvertIndex(index);
            Current = _innerList[_currentIndex];
        }

        public int GetCurrentIndex()
        {
            return _currentIndex;
        }

        public bool Any()
        {
            return _innerList.Count > 0;
        }

        public bool Any(Predicate<T> predicate)
        {
            return _innerList.Exists(predicate);
        }

        public T Find(Predicate<T> match)
        {
            return _innerList.Find(match);
        }

        public void Sort(Comparison<T> comparison)
        {
            _innerList.Sort(comparison);
            if (Current != null)
            {
                // IndexOf finds the first item equal to Current in the new order.
                _currentIndex = _innerList.IndexOf(Current);
            }
        }

        private int ConvertIndex(int index)
        {
            int count;
            // An empty list has no valid position, so any index access fails here.
            if (_innerList == null || (count = _innerList.Count) <= 0)
            {
                throw new InvalidOperationException();
            }

            if (index < 0)
            {
                // Adds enough whole multiples of count to make the index non-negative; e.g. for
                // count 3 and index -4, (4 / 3 + 1) * 3 = 6 gives 2, then 2 % 3 = 2.
                index += (Math.Abs(index) / count + 1) * count;
            }

            return index % count;
        }
    }
}
}
