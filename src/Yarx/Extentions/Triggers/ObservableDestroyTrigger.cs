using System;
using UnityEngine;

namespace Yarx.Extentions.Triggers
{
	/// <summary>
	/// Disposes what it holds when its GameObject is destroyed.
	/// </summary>
	public class ObservableDestroyTrigger : MonoBehaviour
	{
		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		public void Add(IDisposable disposable)
		{
			_disposables.Add(disposable);
		}

		private void OnDestroy()
		{
			_disposables.Dispose();
		}
	}
}
