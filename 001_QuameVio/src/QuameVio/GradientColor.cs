/*
 * The colour setters mark the graphic's vertices dirty, so UI rebuilds the mesh and calls
 * ModifyMesh again. ModifyMesh makes two passes: the first finds the vertical extent, and the
 * second tints every vertex.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio
{
	// Tints a UI graphic's vertices from firstColor at the top to secondColor at the bottom.
	public class GradientColor : BaseMeshEffect
	{
		[SerializeField]
		private Color m_firstColor = Color.white;
		[SerializeField]
		private Color m_secondColor = Color.black;

		public Color firstColor
		{
			get { return m_firstColor; }
			set
			{
				m_firstColor = value;
				Refresh();
			}
		}

		public Color secondColor
		{
			get { return m_secondColor; }
			set
			{
				m_secondColor = value;
				Refresh();
			}
		}

		private void Refresh()
		{
			Graphic target = graphic;
			if (target != null)
			{
				target.SetVerticesDirty();
			}
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive() || vh.currentVertCount == 0)
			{
				return;
			}

			UIVertex vertex = new UIVertex();
			float top = float.MinValue;
			float bottom = float.MaxValue;
			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);
				top = Mathf.Max(top, vertex.position.y);
				bottom = Mathf.Min(bottom, vertex.position.y);
			}

			// A flat mesh has a height of 0, so t is 0 and every vertex takes firstColor. With top
			// 50 and bottom -50, a vertex at y 0 gets t 0.5.
			float height = top - bottom;
			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);
				float t = height > 0f ? (top - vertex.position.y) / height : 0f;
				Color tint = Color.Lerp(m_firstColor, m_secondColor, t);
				// The tint multiplies the existing vertex colour rather than replacing it, so a
				// white vertex ends up with exactly the tint.
				vertex.color = (Color)vertex.color * tint;
				vh.SetUIVertex(vertex, i);
			}
		}
	}
}
