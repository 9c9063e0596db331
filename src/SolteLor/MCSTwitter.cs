namespace SolteLor
{
	/// <summary> Класс twitter'а. </summary>
	class MCSTwitter : SolteLor
	{
		/// <summary>
		/// Created on first read of Instance. The public constructor can still create other
		/// instances.
		/// </summary>
		private static MCSTwitter _instance;

		public MCSTwitter() {}

		/// <summary> Реализация паттерна Singleton. Используйте этот метод, чтобы получить единственный экземпляр. </summary>
		public static MCSTwitter Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new MCSTwitter();
				}
				return _instance;
			}
		}

		/// <summary> Возвращает id твитаккаунтов, которые подписались на вас. </summary>
		/// <param name="onSuccess">Возвращает массив (string[]) твит-акканунтов. В случае неудачи возвращает ошибку (MCSException), 
		/// а также массив, который содержит в себе все успешно возвращенные твит-акккануты. </param>
		/// <param name="onError">CallBack для обработки ошибки.</param>
		public void GetFollowerIds( UserIdsCallback onSuccess, ErrorCallback onError )
		{
			// Results and errors go straight to the given callbacks. A failure may still deliver
			// the accounts already received.
			GetImpl().GetFollowerIds(onSuccess, onError);
		}

		/// <summary> Возвращает id твитаккаунтов, на которые вы подписаны. </summary>
		/// <param name="onSuccess">Возвращает массив (string[]) твит-акканунтов. В случае неудачи возвращает ошибку (MCSException), 
		/// а также массив, который содержит в себе все успешно возвращенные твит-акккануты. </param>
		/// <param name="onError">CallBack для обработки ошибки.</param>
		public void GetFollowingsIds( UserIdsCallback onSuccess, ErrorCallback onError )
		{
			GetImpl().GetFollowingsIds (onSuccess, onError );
		}

		/// <summary> Метод для добавления параметров твитера в нативную часть, 
		/// такие как consumerKey, consumerSecret и callbackUrl. </summary>
		/// <param name="consumerKey">Консьюмер кей</param>
		/// <param name="consumerSecret">Консьюмер Секрет</param>
		/// <param name="callbackUrl">Колбек</param>
		public void SetParams(string consumerKey, string consumerSecret, string callbackUrl)
		{
			// The keys and callback URL are passed to the native side unchanged.
			GetImpl().SetParams(consumerKey, consumerSecret, callbackUrl);
		}

		/// <inheritdoc />
		public override SocialIdentificator SocialId
		{
			get
			{
				return SocialIdentificator.TWITTER;
			}
		}

		// Не забудьте добавить соц. сеть к листу методу GetImpl() дабы получить нативную реализацию необходимой соц. сети.
		protected override SolteLorImpl GetImpl()
		{
			// The implementation is created on first use and then reused for this object.
			if (_impl == null)
			{
				// The native side is always bound to the singleton Instance, even when this runs
				// on another instance. The class name string must match the native class.
				_impl = new SolteLorAndroidImpl("com.my.soltelor.MCSTwitter", Instance);
			}
			return _impl;
		}

	}
}
