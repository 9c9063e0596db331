namespace SolteLor
{
	/// <summary> Класс юзера, позволяет считать публичные данные юзера. </summary>
	public class MCSUser {

		private MCSUserImpl _impl;

		/// <summary> Создает экземпляр класса в нативной части кода на основе id соц. сети. </summary>
		/// <param name="socialId">ID соцсети</param>
		public MCSUser(int socialId) 
		{
			// Always builds the Android implementation. The numeric social network id is handed to
			// the native side.
			_impl = new MCSUserAndroidImpl( socialId );
		}

		/// <summary> Инициализирует класс внутреннеей реализации.</summary>
		/// <param name="impl">Класс внутреннеей реализации</param>
		public MCSUser(MCSUserImpl impl)
		{
			// impl must not be null, because every property below dereferences it.
			_impl = impl;
		}

		/// <summary> Возвращает ID соц. сети в которой был залогинен пользователь. </summary>
		public SocialIdentificator Socialid 
		{
			// No property caches its value: each read goes through the implementation.
			get 
			{
				return _impl.Socialid;
			}
		}

		/// <summary> Возвращает ID пользователя в соц. сети. </summary>
		public string UserId 
		{
			get 
			{
				return _impl.UserId;
			}
		}

		/// <summary> Возвращает возраст пользователя. </summary>
		public int Age 
		{
			get
			{
				return _impl.Age;
			}
		}

		/// <summary> Возвращает дату рождения пользователя. </summary>
		public MCSDate BirthDate
		{
			get
			{
				return _impl.BirthDate;
			}
		}

		/// <summary> Возвращает nickname пользователя. </summary>
		public string Nick 
		{
			get
			{
				return _impl.Nick;
			}
		}

		/// <summary> Возвращает first name пользователя. </summary>
		public string FirstName
		{
			get
			{
				return _impl.FirstName;
			}
		}		

		/// <summary> Возвращает last name пользователя. </summary>
		public string LastName
		{
			get
			{
				return _impl.LastName;
			}
		}

		/// <summary> Возвращает middle name пользователя. </summary>
		public string MiddleName
		{
			get
			{
				return _impl.MiddleName;
			}
		}

		/// <summary> Возвращает full name пользователя. </summary>
		public string FullName
		{
			get
			{
				return _impl.FullName;
			}
		}

		/// <summary> Возвращает пол пользователя. </summary>
		public string Gender
		{
			get
			{
				return _impl.Gender;
			}
		}

		/// <summary> Возвращает местоположение пользователя. </summary>
		public string Location
		{
			get
			{
				return _impl.Location;
			}
		}

		/// <summary> Возвращает класс внутренней реализации. </summary>
		public MCSUserImpl GetImpl()
		{
			return _impl;
		}

		/// <summary> Возвращает Avatar Url заданного размера. </summary>
		/// <param name="width">Ширина</param>
		/// <param name="height">Высота</param>
		public string GetAvatarUrl (int width, int height)
		{
			// Width and height are passed unchanged. The URL format is decided by the
			// implementation.
			return _impl.GetAvatarUrl (width, height);
		}
	}
}
