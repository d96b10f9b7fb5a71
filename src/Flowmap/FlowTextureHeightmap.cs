/*
 * A heightmap from a texture: its grey, or for a 16-bit raw texture the value of its high byte in
 * red and low byte in green.
 */
using UnityEngine;
using Flowmap;

public class FlowTextureHeightmap : FlowHeightmap
{
	public bool isRaw;

	private Texture2D m_rawPreview;
	private Texture m_rawPreviewSource;

	public override Texture PreviewHeightmapTexture
	{
		get
		{
			if (!isRaw)
			{
				return HeightmapTexture;
			}
			if (m_rawPreviewSource != HeightmapTexture)
			{
				DestroyRawPreview();
				m_rawPreviewSource = HeightmapTexture;
				m_rawPreview = TextureUtilities.GetRawPreviewTexture(HeightmapTexture as Texture2D);
			}
			return m_rawPreview;
		}
	}

	public override float GetHeight(float u, float v)
	{
		Texture2D texture = HeightmapTexture as Texture2D;
		if (texture == null || !isRaw)
		{
			return base.GetHeight(u, v);
		}
		//the raw value is linear in red and green, so bilinear sampling stays exact
		return TextureUtilities.GetRawValue(texture.GetPixelBilinear(u, v));
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		DestroyRawPreview();
	}

	private void DestroyRawPreview()
	{
		if (m_rawPreview)
		{
			Destroy(m_rawPreview);
		}
		m_rawPreview = null;
	}
}
