using System;
using UnityEngine;

namespace Yarx.Extentions.Triggers
{
	/// <summary>
	/// Disposes what it holds when its GameObject is disabled or destroyed; it can take new ones
	/// after that.
	/// </summary>
	public class ObservableDisableTrigger : MonoBehaviour
	{
		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		public void Add(IDisposable disposable)
		{
			_disposables.Add(disposable);
		}

		private void OnDisable()
		{
			_disposables.Clear();
		}

		private void OnDestroy()
		{
			_disposables.Dispose();
		}
	}
}
