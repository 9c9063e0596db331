using System;
using UnityEngine;

namespace GamePlay.BattleHUD
{
	/// <summary>
	/// Pairs a reference screen resolution with a character Transform. GetScreenK returns width
	/// divided by height, so 1920x1080 gives about 1.78.
	/// </summary>
	[Serializable]
	public class GameOverCharacterTransform
	{
		[SerializeField]
		private Vector2Int _screenSize;

		[SerializeField]
		private Transform _transform;

		public Transform GetTransform()
		{
			return _transform;
		}

		public float GetScreenK()
		{
			return (float)_screenSize.x / _screenSize.y;
		}

		public override string ToString()
		{
			return $"[CharacterTransform {_screenSize.x}x{_screenSize.y}]";
		}
	}
}
