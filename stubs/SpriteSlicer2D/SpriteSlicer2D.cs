// Stand-in for the SpriteSlicer2D library: a plain stand-in of rendering work that cuts nothing,
// so the lists of cut pieces stay empty and the callers treat each object as not cut.
using System.Collections.Generic;
using UnityEngine;

public class SpriteSlicer2DSliceInfo
{
	public GameObject ChildObject0;
	public GameObject ChildObject1;
}

public static class SpriteSlicer2D
{
	public static void ExplodeSprite(GameObject sprite, int cuts, float force, bool destroySource, ref List<SpriteSlicer2DSliceInfo> slicedSpriteInfo) { }

	public static void SliceSprite(Vector2 lineStart, Vector2 lineEnd, GameObject sprite, bool destroySource, int maxCuts, ref List<SpriteSlicer2DSliceInfo> slicedSpriteInfo) { }
}
