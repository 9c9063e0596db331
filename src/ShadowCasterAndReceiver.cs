/*
 * Registers its GameObject as a shadow caster on the shared command stream while enabled and
 * unregisters it when disabled. It announces itself on enable and again whenever
 * "ShadowSource.update" is published, so a ShadowSource enabled later still learns about it;
 * ShadowSource ignores repeated adds.
 */
using UnityEngine;
using Yarx;

public class ShadowCasterAndReceiver : MonoBehaviour
{
	public const string EVENT_ADD_CASTER = "ShadowCasterAndReceiver.addCaster";
	public const string EVENT_REMOVE_CASTER = "ShadowCasterAndReceiver.removeCaster";

	public bool Static;

	CompositeDisposable _subscriptions;

	public void OnEnable()
	{
		this._subscriptions = new CompositeDisposable();
		this._subscriptions.Add(CommandsStreams.Main.Subscribe("ShadowSource.update", new Yarx.Subjects.Callback(this.OnUpdate)));
		this.OnUpdate();
	}

	public void OnDisable()
	{
		CommandsStreams.Main.OnNext("ShadowCasterAndReceiver.removeCaster", base.gameObject);
		if (this._subscriptions != null)
		{
			this._subscriptions.Dispose();
			this._subscriptions = null;
		}
	}

	private void OnUpdate()
	{
		CommandsStreams.Main.OnNext("ShadowCasterAndReceiver.addCaster", base.gameObject);
	}
}
