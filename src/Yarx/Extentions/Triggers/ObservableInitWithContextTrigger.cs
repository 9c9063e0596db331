/*
 * Turns InitWithContext calls into an observable stream of contexts for subclasses.
 */
using UnityEngine;
using Yarx.Subjects;

namespace Yarx.Extentions.Triggers
{
	public abstract class ObservableInitWithContextTrigger : MonoBehaviour, IInitWithContext
	{
		private UnitySubject<object> _onInit;

		/// <summary>
		/// Contexts passed before InitWithContextAsObservable is first called are dropped.
		/// </summary>
		public void InitWithContext(object context)
		{
			if (_onInit != null)
			{
				_onInit.OnNext(context);
			}
		}

		protected IUnityObservable<object> InitWithContextAsObservable()
		{
			return _onInit ?? (_onInit = new UnitySubject<object>());
		}
	}
}
