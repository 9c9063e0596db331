/*
 * Screen label that shows a hex's coordinates and follows it each frame. It is shown only while
 * the hex is added and faces the camera.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common;

namespace Tools.GlobeHexEditor
{
	public class HexLabel : MonoBehaviour
	{
		[SerializeField] 
		private Text _text;

		private GlobeEditorHex _hex;

		public void Initialize(GlobeEditorHex hex)
		{
			_hex = hex;
			_text.text = Utils.F("[{0},{1}]", hex.X, hex.Y);
			// Placing it at once avoids one frame at a stale position.
			Update();
		}

		public void Update()
		{
			if (_hex != null)
			{				
				Mesh mesh = _hex.GetComponent<MeshFilter>().mesh;
				Vector3[] vertices = mesh.vertices;

				// A Vector3 normal becomes a Vector4 with w = 0, so only rotation applies and
				// translation is ignored.
				Vector4 worldPoint = _hex.transform.localToWorldMatrix * mesh.normals.First();
				bool isVisible = Vector3.Dot(worldPoint, Camera.main.transform.forward) < 0;

				_text.enabled = isVisible && _hex.IsAddedHex;
				
				Vector4 globalPivotPoint = _hex.transform.localToWorldMatrix.MultiplyPoint3x4(GetAveragePoint(vertices));
				Utils.BindToPoint(transform as RectTransform, globalPivotPoint, Camera.main, Camera.main);				
			}
		}

		private Vector3 GetAveragePoint(Vector3[] points)
		{
			// Aggregate throws on an empty array, so the hex mesh needs vertices.
			return points.Aggregate((a, b) => a + b) / points.Length;
		}
	}
}
