/*
 * Base component for playing voice lines. Each SpeechBase carries clips, a percent chance and its
 * own rule for when it may play again. Play checks a subclass restriction hook, the chance roll
 * and that rule. It then stops any line in progress, records the play on the speech and starts a
 * coroutine that waits for the clip's length before stopping again. A static counter adds
 * _speechPlayWeight for each line currently playing, across every controller instance, and
 * subtracts it when that line stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Assets.Scripts.Common;
using Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Random = UnityEngine.Random;

namespace GamePlay.Audio
{
	public abstract class SpeechControllerBase : MonoBehaviour
	{
		#region Nested classes
		public abstract class SpeechBase
		{
			public AudioClip[] Clips;
			
			[Range(0, 100)] [DefaultValue(100)] public int Chance;
			
			private Randomizer<AudioClip> _randomizer;
			/// <summary>
			/// The Randomizer is built from Clips on the first call and reused on every later call.
			/// </summary>
			public AudioClip GetRandom()
			{
				if (_randomizer == null)
				{
					_randomizer = new Randomizer<AudioClip>(Clips);
				}
				return _randomizer.GetRandom();
			}

			/// <summary>Обновляет состояние несущего класса в зависимости от воспроизведения этой фразы</summary>
			public abstract void UpdateState();

			public virtual bool CanPlay()
			{
				return Clips.Length > 0;
			}
		}

		public abstract class IdentifiedSpeechBase<T> : SpeechBase
		{
			public abstract T GetId();

			public override void UpdateState(){}
		}

		public abstract class CooldownSpeech<T> : IdentifiedSpeechBase<T> 
		{
			private BattleSettings.SpeechCooldown _cooldown;
			private bool _initialized;
			protected abstract BattleSettings.SpeechCooldown GetCooldown(BattleSettings.GlobalSoundSetting soundSettings);

			/// <summary>
			/// Starting at float.MinValue makes the elapsed time enormous before the first play, so
			/// the first attempt is never blocked by the cooldown.
			/// </summary>
			private float _lastPlayTime = float.MinValue;
			private float TimeSinceLastPlay
			{
				get { return ServerSide.Time.GameTime.Time - _lastPlayTime;}
			}
			private float Cooldown
			{
				get
				{
					// Settings are read only once. If BattleSettings.Get() returns null, the flag
					// still latches and this speech keeps a cooldown of 0. Example: with a 5 s
					// cooldown played at game time 10, CanPlay is false at 14 and true from 15.
					if (!_initialized)
					{
						var settings = BattleSettings.Get();
						_initialized = true;
						
						if (settings != null)
						{
							_cooldown = GetCooldown(settings.GlobalSoundSettings);
						}
					}

					return _cooldown == null ? 0 : _cooldown.Cooldown;
				}
			}

			public override void UpdateState()
			{
				_lastPlayTime = ServerSide.Time.GameTime.Time;
			}
			public override bool CanPlay()
			{
				return base.CanPlay() && TimeSinceLastPlay >= Cooldown;
			}
		}

		public abstract class CooldownSpeechWithIdField<T> : CooldownSpeech<T> 
		{
			[SerializeField]
			protected T _id;
			public override T GetId()
			{
				return _id;
			}
		}

		[Serializable]
		public class IntervalSpeech : SpeechBase
		{
			public float Period;
			/// <summary>Таймер времени, когда можно будет произнести фразу</summary>
			public float NextPlayTime { get; set; }

			public override void UpdateState()
			{
				// Example: Period 8 played at game time 20 gives NextPlayTime 28. Before any play
				// NextPlayTime is 0, so only game time ≥ 0 is needed.
				NextPlayTime = ServerSide.Time.GameTime.Time + Period;
			}
			public override bool CanPlay()
			{
				return base.CanPlay() && ServerSide.Time.GameTime.Time >= NextPlayTime;
			}
		}

		#endregion
		
		
		[SerializeField]
		[OneLine.OneLine]
		protected AudioSource _audioSource;
		
		protected CompositeDisposable _subscriptions;
		
		protected static int _totalSpeechCount;
		
		private BattleSettings.GlobalSoundSetting _soundSettings;
		
		private Coroutine _speechPlayingCoroutine;
		
		protected BattleSettings.GlobalSoundSetting SoundSettings
		{
			get { return _soundSettings ?? (_soundSettings = BattleSettings.Get().GlobalSoundSettings); }
		}
		
		/// <returns>True в случае успешного броска кости на каждую фразу</returns>
		protected bool Roll(SpeechBase speech)
		{
			if (speech == null)
			{
				return false;
			}
			
			// With Chance 30, rolls from 0 to 30 pass, roughly a 30% chance. Chance 100 accepts
			// every roll in the range.
			var roll = Random.Range(0, 100f);
			return roll <= speech.Chance;
		}
		
		/// <returns>True если попыталась воспроизвести фразу.</returns>
		protected bool Play(SpeechBase speech, bool shouldUseRoll = true)
		{
			var shouldPlay = shouldUseRoll ? Roll(speech) : true;

			// If any of these checks fails, Play returns before touching the AudioSource or the
			// speech's state.
			if (IsSoundPlayRestricted() || !shouldPlay || !speech.CanPlay())
			{
				return false;
			}

			// The previous line is stopped first so that its coroutine and its weight in
			// _totalSpeechCount are released before the clip is replaced.
			StopPlayingCurrentSpeech();

			_audioSource.clip = speech.GetRandom();

			// The play is recorded before the coroutine starts, so cooldowns and intervals count
			// from the moment this line begins.
			speech.UpdateState();

			_speechPlayingCoroutine = StartCoroutine(StartPlaying(_audioSource));

			return true;
		}

		/// <summary>
		/// Собирает фразы в словарь по их идентификатору.
		/// </summary>
		/// <typeparam name="TId">Тип идентификатора фразы.</typeparam>
		/// <typeparam name="TSpeech">Тип фразы.</typeparam>
		/// <returns>Словарь [Идентификатор фразы, Фраза]</returns>
		protected Dictionary<TId, SpeechBase> ConvertCooldownSpeechesToDictionary<TId, TSpeech>(List<TSpeech> speeches) where TSpeech : IdentifiedSpeechBase<TId>
		{
			var dictionary = new Dictionary<TId, SpeechBase>();
			foreach (var speech in speeches)
			{
				// When two speeches share an id, the later one in the list replaces the earlier
				// one.
				dictionary[speech.GetId()] = speech;
			}
			return dictionary;
		}
		
		private IEnumerator StartPlaying(AudioSource audioSource)
		{
			// The counter is static, so it sums weights across every controller instance, not just
			// this one.
			_totalSpeechCount += _speechPlayWeight;
			
			audioSource.PlayRestricted(true);
			
			yield return new WaitForSeconds(audioSource.clip.length);

			// This goes through the same stop path as an interruption. That path clears the handle
			// and subtracts the weight, so the counter balances either way.
			StopPlayingCurrentSpeech();
		}
		
		protected void StopPlayingCurrentSpeech()
		{
			// Requiring a live coroutine handle means the weight is subtracted only for a line
			// whose start added it.
			if (_audioSource != null && _speechPlayingCoroutine!=null)
			{
				StopCoroutine(_speechPlayingCoroutine);
				_speechPlayingCoroutine = null;
				
				_audioSource.Stop();
				
				_totalSpeechCount -= _speechPlayWeight;
			}
		}
		
		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
			StopPlayingCurrentSpeech();
		}
		
		#region PublicDefinitions
		[SerializeField]
		protected int _speechPlayWeight = 1;
		
		/// <returns>True если звук воспроизводить запрещено.</returns>
		protected abstract bool IsSoundPlayRestricted();
		/// <summary>Подписка на события для воспроизведения фразы.</summary>
		protected abstract void SubscribeOnEvents();
		#endregion
	}
}
