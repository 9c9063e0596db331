namespace SolteLor
{
	/// <summary> Класс Вконтакте. </summary>
	class MCSVKontakte : SolteLor
	{
		private static MCSVKontakte _instance;

		public MCSVKontakte() {}

		/// <summary> Реализация паттерна Singleton. Используйте этот метод, чтобы получить единственный экземпляр. </summary>
		public static MCSVKontakte Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new MCSVKontakte();
				}
				return _instance;
			}
		}

		/// <summary> Метод для добавления параметров вконтакте в нативную часть, 
		/// такие как app_id. </summary>
		public void SetParams(string appId)
		{
			// The app id is passed to the native side unchanged.
			GetImpl().SetParams(appId);
		}

		/// <inheritdoc />
		public override SocialIdentificator SocialId
		{
			get
			{
				return SocialIdentificator.VKONTAKTE;
			}
		}

		// Не забудьте добавить соц. сеть к листу методу GetImpl() дабы получить нативную реализацию необходимой соц. сети.
		protected override SolteLorImpl GetImpl()
		{
			if (_impl == null)
			{
				// Bound to the singleton Instance, not this object. The class name must match the
				// native class.
				_impl = new SolteLorAndroidImpl("com.my.soltelor.MCSVKontakte", Instance);
			}
			return _impl;
		}
	}
}
