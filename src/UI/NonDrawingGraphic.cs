/*
 * A Graphic that builds an empty mesh and ignores dirty marks, filling a UI rect without drawing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class NonDrawingGraphic: Graphic
	{
		public override void SetMaterialDirty()
		{
		}

		public override void SetVerticesDirty()
		{
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}
}
