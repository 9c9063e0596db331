/*
 * Defines a cut-scene step as a disposable coroutine, plus a base class whose Dispose does
 * nothing.
 */
using System;
using System.Collections;

namespace UI.Screens.FightPrepare.Assault
{
	public interface ICutSceneStep : IDisposable
	{
		IEnumerator Execute();
	}
	
	public abstract class CutSceneStep : ICutSceneStep
	{
		public abstract IEnumerator Execute();
		
		public virtual void Dispose()
		{
		}
	}
}
