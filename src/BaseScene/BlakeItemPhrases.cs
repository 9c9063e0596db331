/*
 * Picks and plays a voice line when an item is upgraded or evolved, with separate tables for
 * weapons and armor. The item's type selects a collection and the event selects an
 * EventPhrasesCollection. That collection rolls against its chance, maps the item id to that
 * item's phrase list or falls back to a default list, and picks a random clip. The clip goes on
 * the shared _phrasesSource and plays through PlayRestrictedDelayed after the configured delay.
 * The caller gets that call's IDisposable, or Disposable.Empty when the roll fails.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ServerData;
using GamePlay.Audio;
using Assets.Scripts.Common;
using Common;
using Tools;
using Yarx;

namespace BaseScene
{
    [Serializable]
    public sealed class BlakeItemPhrases
    {
        [SerializeField]
        private AudioSource _phrasesSource;

        [SerializeField]
        private WeaponPhrasesCollection _weaponPhrases;

        [SerializeField]
        private ArmorPhrasesCollection _armorPhrases;

        public IDisposable PlayUpgrade(Item item)
        {
            return GetByItemType(item).TryPlayUpgrade(_phrasesSource, item.Id);
        }

        public IDisposable PlayEvolve(Item item)
        {
            return GetByItemType(item).TryPlayEvolve(_phrasesSource, item.Id);
        }

        /// <summary>
        /// Armor is checked before weapon, and any other item type throws ArgumentException, so
        /// callers must pass only armor or weapons.
        /// </summary>
        private IPhrasesCollection GetByItemType(Item item)
        {
            if (item.TypeIsArmor())
                return _armorPhrases;
            if (item.TypeIsWeapon())
                return _weaponPhrases;
            throw new ArgumentException("No phrases for item");
        }

        [Serializable]
        private class ItemPhrases
        {
            [SerializeField]
            private List<AudioClip> _phrases;

            private Randomizer<AudioClip> _randomPhrases;

            private Randomizer<AudioClip> RandomPhrases
            {
                get
                {
                    // The randomizer is created on first request and then reused for every later
                    // pick.
                    return _randomPhrases ?? (_randomPhrases = new Randomizer<AudioClip>(_phrases));
                }
            }

            public AudioClip GetRandom()
            {
                return RandomPhrases.GetRandom();
            }
        }

        [Serializable]
        private abstract class AbstractItemPhrases : ItemPhrases
		{
			public abstract int ItemId
		    {
		        get;
		    }
		}

	    [Serializable]
	    private class EventPhrasesCollection<T> : ISerializationCallbackReceiver where T : AbstractItemPhrases
	    {
	        /// <summary>
	        /// A percentage compared against the 0–100 roll in TryPlayRandom; higher means the
	        /// phrase plays more often.
	        /// </summary>
	        [SerializeField, Range(0, 100)]
	        private float _chance;

	        [SerializeField]
	        private float _delay;

	        [SerializeField]
	        private ItemPhrases _defaultPhrases;

	        [SerializeField]
	        private List<T> _phrases;

	        /// <summary>
	        /// Filled only in OnAfterDeserialize, so GetRandom relies on this object having come
	        /// through Unity deserialization.
	        /// </summary>
	        private Dictionary<int, ItemPhrases> _phrasesDictionary;

	        public float Chance
	        {
	            get
	            {
	                return _chance;
	            }
	        }

	        public float Delay
	        {
	            get
	            {
	                return _delay;
	            }
	        }

	        /// <summary>
	        /// Nothing is written back because the dictionary is derived from _phrases and is not
	        /// itself serialized.
	        /// </summary>
	        public void OnBeforeSerialize()
	        {
	        }

	        public void OnAfterDeserialize()
	        {
	            Initialize();
	        }

	        private void Initialize()
	        {
	            _phrasesDictionary = new Dictionary<int, ItemPhrases>();
	            foreach (var element in _phrases)
	            {
	                // Assignment by indexer means a repeated item id keeps the later list entry
	                // instead of throwing.
	                _phrasesDictionary[element.ItemId] = element;
	            }
	        }

	        public AudioClip GetRandom(int itemId)
	        {
	            ItemPhrases phrases;
	            // Item ids with no dedicated entry use the shared default phrases.
	            if (!_phrasesDictionary.TryGetValue(itemId, out phrases))
	            {
	                phrases = _defaultPhrases;
	            }
                return phrases.GetRandom();
	        }
	    }

		[Serializable]
		private class WeaponPhrases : AbstractItemPhrases
		{
			[ShowStorageSelect(ShowStorageSelect.CollectionE.Weapons)]
			[SerializeField]
			private int _id;

		    public override int ItemId
			{
			    get { return _id; }
			}
		}

        [Serializable]
		private class WeaponEventPhrasesCollection : EventPhrasesCollection<WeaponPhrases> { }

		[Serializable]
		private class ArmorPhrases : AbstractItemPhrases
		{
			[ShowStorageSelect(ShowStorageSelect.CollectionE.Armors)]
			[SerializeField]
			private int _id;

		    public override int ItemId
			{
			    get { return _id; }
			}
		}

		[Serializable]
		private class ArmorEventPhrasesCollection : EventPhrasesCollection<ArmorPhrases> { }

        [Serializable]
		private abstract class PhrasesCollection<T, U> : IPhrasesCollection where T : EventPhrasesCollection<U> where U : AbstractItemPhrases
		{
			[SerializeField]
			private T _upgradeEventPhrases;

			[SerializeField]
			private T _evolveEventPhrases;

			public IDisposable TryPlayUpgrade(AudioSource phrasesSource, int itemId)
			{
				return TryPlayRandom(_upgradeEventPhrases, phrasesSource, itemId);
			}

			public IDisposable TryPlayEvolve(AudioSource phrasesSource, int itemId)
			{
				return TryPlayRandom(_evolveEventPhrases, phrasesSource, itemId);
			}

			private IDisposable TryPlayRandom(T phrases, AudioSource phrasesSource, int itemId)
			{
				// Adding Epsilon makes a roll of exactly 0 exceed a Chance of 0, so Chance 0 never
				// plays; with Chance 30, a roll of 12.5 plays a clip and a roll of 47 returns
				// Disposable.Empty.
				var chance = UnityEngine.Random.Range(0f, 100f) + Mathf.Epsilon;
				if (chance > phrases.Chance)
					return Disposable.Empty;
				var clip = phrases.GetRandom(itemId);
				// The clip is set on the shared source before playback, so a later call replaces
				// whatever clip an earlier one left there.
				phrasesSource.clip = clip;
				return phrasesSource.PlayRestrictedDelayed(phrases.Delay, true);
			}
		}

		[Serializable]
		private sealed class WeaponPhrasesCollection : PhrasesCollection<WeaponEventPhrasesCollection, WeaponPhrases> { }

		[Serializable]
		private sealed class ArmorPhrasesCollection : PhrasesCollection<ArmorEventPhrasesCollection, ArmorPhrases> { }

        /// <summary>
        /// Lets BlakeItemPhrases call weapon and armor collections alike after GetByItemType has
        /// chosen one.
        /// </summary>
        private interface IPhrasesCollection
        {
            IDisposable TryPlayUpgrade(AudioSource phrasesSource, int itemId);

            IDisposable TryPlayEvolve(AudioSource phrasesSource, int itemId);
        }
    }
}
