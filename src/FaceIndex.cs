using UnityEngine;

/// <summary>
/// Cells of the face atlas that Face.SetTexture takes. The first cell is the one every atlas has.
/// </summary>
public static class FaceIndex {
	public const int SUPER_FACE = 0;
}
