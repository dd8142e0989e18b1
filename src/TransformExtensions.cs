/*
 * SetLayer assigns a layer to a transform's object and, recursively, to all its descendants.
 */
using UnityEngine;

public static class TransformExtensions
{
	public static void SetLayer(this Transform trans, int layer)
	{
		trans.gameObject.layer = layer;
		
		foreach (Transform child in trans)
			child.SetLayer(layer);
	}
}
