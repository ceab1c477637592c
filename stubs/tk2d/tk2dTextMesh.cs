// Stand-in for the 2D Toolkit text mesh (tk2d): keeps the text, colour and anchor; nothing is drawn.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public TextAnchor anchor = TextAnchor.MiddleCenter;

	/// <summary>
	/// Rebuilds the mesh from the pending text; there is no mesh here.
	/// </summary>
	public void Commit() { }
}
