/*
 * UI mesh effect that draws an outline by adding four shadow copies of the graphic's vertices,
 * offset diagonally by effectDistance in each direction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/ToJ Effects/ToJ Outline", 15)]
public class ToJOutline : Shadow
{
	List<UIVertex> m_Verts = new List<UIVertex>();

	protected ToJOutline()
	{	}

	public override void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive())
			return;

		vh.GetUIVertexStream(m_Verts);

		int start = 0;
		int end = m_Verts.Count;

		int originalVertCount = m_Verts.Count;
		int newVertCount = m_Verts.Count * 4;

		if (m_Verts.Capacity < newVertCount)
			m_Verts.Capacity = newVertCount;

		// Each ApplyShadowZeroAlloc call offsets and recolours the block from start to end in
		// place and appends the unshifted vertices after it, so the four outline copies end up
		// first and the original ends up last.
		ApplyShadowZeroAlloc(m_Verts, effectColor, start, m_Verts.Count, effectDistance.x, effectDistance.y);

		start = end;
		end = m_Verts.Count;
		ApplyShadowZeroAlloc(m_Verts, effectColor, start, m_Verts.Count, effectDistance.x, -effectDistance.y);

		start = end;
		end = m_Verts.Count;
		ApplyShadowZeroAlloc(m_Verts, effectColor, start, m_Verts.Count, -effectDistance.x, effectDistance.y);

		start = end;
		end = m_Verts.Count;
		ApplyShadowZeroAlloc(m_Verts, effectColor, start, m_Verts.Count, -effectDistance.x, -effectDistance.y);

		Text text = GetComponent<Text>();
		if (text != null && text.material.shader == Shader.Find("Text Effects/Fancy Text"))
		{
			// For the Fancy Text shader, only the outline copies (the first Count minus
			// originalVertCount vertices) get uv1 zeroed, and the original text keeps its uv1.
			for (int i = 0; i < m_Verts.Count - originalVertCount; i++)
			{
				var v = m_Verts[i];
				v.uv1 = new Vector2(0, 0);
				m_Verts[i] = v;
			}
		}

		vh.Clear();
		vh.AddUIVertexTriangleStream(m_Verts);
	}
}
