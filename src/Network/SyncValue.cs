/*
 * Base types for values that track whether they have changed since the last UnsetDirty.
 * SyncValue<T> holds a current value and a default, leaves equality to subclasses, and calls an
 * optional callback whenever Value is assigned.
 */
using System;
using UnityEngine.Networking;

namespace Network
{
	public abstract class SyncValue
	{
		public bool IsDirty { get; protected set; }
		public uint Flag { get; protected set; }

		public abstract void UnsetDirty();
		public abstract void SetDirty();
		public abstract void Reset();

		public abstract bool IsNotDefault();
		public abstract void Serialize(NetworkWriter writer);
		public abstract void Deserialize(NetworkReader reader);

		public abstract bool IsAction();
	}

	public abstract class SyncValue<T> : SyncValue
	{
		private T _value;
		private T _defaultValue;

		private Action<T> _onUpdate;

		public T Value
		{
			get { return _value; }
			protected set
			{
				_value = value;
				if (null != _onUpdate)
				{
					_onUpdate(_value);
				}
			}
		}

		public SyncValue(T defaultValue, uint flag)
		{
			_defaultValue = defaultValue;
			Flag = flag;
			// Reset assigns the field directly, so construction neither calls the update callback
			// nor marks the value dirty.
			Reset();
		}

		public void SetUpdateAction(Action<T> onUpdate)
		{
			_onUpdate = onUpdate;
		}

		protected abstract bool Equals(T left, T right);

		public void UpdateValue(T value, bool force = false)
		{
			// A value equal to the current one, by the subclass's Equals, is ignored unless force
			// is set; otherwise the callback runs and the value becomes dirty.
			if (!force && Equals(value, Value)) return;

			Value = value;
			IsDirty = true;
		}

		public override void SetDirty()
		{
			IsDirty = true;
		}

		public override void UnsetDirty()
		{
			IsDirty = false;
		}

		public override void Reset()
        {
			_value = _defaultValue;
			IsDirty = false;
		}

		public override bool IsNotDefault()
		{
			return !Equals(_value, _defaultValue);
		}

		public override bool IsAction()
		{
			return false;
		}
	}
}
