using UnityEngine;

namespace SolteLor
{
	/// <summary> Класс поста. </summary>
	public class MCSPost {

		/// <summary>
		/// Holds the native-side post. PostId and SocialId are read from it, while the text and
		/// image properties below live only in this wrapper.
		/// </summary>
		private MCSPostImpl _impl;

		/// <summary> Инициализирует библиотеку под конкретную соцсеть. </summary>
		public MCSPost()
		{
			// Always builds the Android implementation, with no platform check. This constructor
			// does not call Sync.
			_impl = new MCSPostAndroidImpl();
		}

		/// <summary> Инициализирует класс внутреннеей реализации. </summary>
		/// <param name="impl">Класс внутреннеей реализации</param>
		public MCSPost(MCSPostImpl impl)
		{
			_impl = impl;
			// Only this constructor passes the wrapper to the implementation through Sync.
			_impl.Sync(this);
		}

		/// <summary> Возвращает или задает название прилинкованной ссылки. Описание прилинкованной ссылки. </summary>
		public string Caption
		{
			get;
			set;
		}

		/// <summary> Возвращает или задает описание прилинкованной ссылки. </summary>
		public string Description
		{
			get;
			set;
		}

		/// <summary> Возвращает или задает текстуру, картинку, которая будет постится в соцсети. </summary>
		public Texture2D Image
		{
			get;
			set;
		}

		/// <summary> Возвращает или задает ссылку на картинку, которая будет постится в соцсети. </summary>
		public string ImageURL
		{
			get;
			set;
		}

		/// <summary> Возвращает или задает ссылку, которая будет постится в соцсети. </summary>
		public string Link
		{
			get;
			set;
		}

		/// <summary> Возвращает или задает тело поста. </summary>
		public string Message
		{
			get;
			set;
		}

		/// <summary> Возвращает или задает текст ссылки. </summary>
		public string Name
		{
			get;
			set;
		}

		/// <summary> Возвращает ID запощенного поста. </summary>
		public string PostId
		{
			// Not stored here: each read goes to the implementation.
			get 
			{
				return _impl.PostId;
			}
		}

		/// <summary> Возвращает ID соцсети в которой был запощен пост. </summary>
		public SocialIdentificator SocialId
		{
			get
			{
				return _impl.SocialId;
			}
		}

		/// <summary> Возвращает класс внутренней реализации. </summary>
		public MCSPostImpl GetImpl()
		{
			return _impl;
		}

		public override string ToString()
		{
			return _impl.ToString ();
		}
	}
}
