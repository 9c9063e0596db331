/*
 * Tracks whether the user owns an item with a given id and publishes that as a bool unlock state.
 * The constructor subscribes one generic handler to four user collections: items, companions,
 * armors and all weapons. A match in any of them completes the condition, and each list update
 * rescans the array passed with it. Subscriptions live until Dispose, which the owner must call.
 */
using System;
using ServerSide;
using UI.Screens.PlayerProfile;
using Yarx;
using Yarx.Subjects;

namespace UI.ButtonLocker
{
    public class ReceiveItemCondition : IUnlockCondtion
    {
        public UnityBehavior<bool> IsCompleted { get; private set; }
        
        private readonly int _itemId;
        private CompositeDisposable _subscriptions;

        public ReceiveItemCondition(int itemId, UserInfo userInfo)
        {
            _itemId = itemId;
            IsCompleted = new UnityBehavior<bool>(false);
            
            _subscriptions = new CompositeDisposable
            {
                userInfo.Items.Subscribe(OnItemsUpdated),
                userInfo.Companions.Subscribe(OnItemsUpdated),
                userInfo.Armors.Subscribe(OnItemsUpdated),
                userInfo.AllWeapons.Subscribe(OnItemsUpdated)
            };
        }

        /// <summary>
        /// T differs per collection, but each element exposes an Item through IHasItem, so one
        /// generic handler serves all four lists. An unrecognized command throws
        /// ArgumentOutOfRangeException rather than being ignored.
        /// </summary>
        private void OnItemsUpdated<T>(ReactiveListCommand command, T[] items) where T : IHasItem
        {
            switch (command)
            {
                case ReactiveListCommand.NewList:
                    if (HasItem(items))
                        IsCompleted.OnNext(true);
                    break;
                
                case ReactiveListCommand.Add:
                    if (HasItem(items))
                        IsCompleted.OnNext(true);
                    break;
                
                case ReactiveListCommand.AddRange:
                    if (HasItem(items))
                        IsCompleted.OnNext(true);
                    break;
                
                case ReactiveListCommand.NewElements:
                    if (HasItem(items))
                        IsCompleted.OnNext(true);
                    break;
                    
                case ReactiveListCommand.Remove:
                    if (HasItem(items))
                        IsCompleted.OnNext(false);
                    break;
                    
                case ReactiveListCommand.Clear:
                    if (HasItem(items))
                        IsCompleted.OnNext(false);
                    break;
                    
                default:
                    throw new ArgumentOutOfRangeException(nameof(command), command, null);
            }
        }

        /// <summary>
        /// This is a linear scan. Elements whose Item is null are skipped, and an empty array
        /// yields false. Example: items with ids 3, null and 7, with _itemId 7, return true on the
        /// third element.
        /// </summary>
        private bool HasItem<T>(T[] items) where T : IHasItem
        {
            for (int i = 0; i < items.Length; i++)
            {
                T item = items[i];
                if (item.Item != null && item.Item.Id == _itemId)
                    return true;
            }
            
            return false;
        }

        public void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
