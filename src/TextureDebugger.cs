using UnityEngine;

//Debug custom texturing params
public class TextureDebugger : MonoBehaviour {

	// Use this for initialization
	void Start () {

		
		MeshFilter meshFilter = this.GetComponent<MeshFilter>();
		
		Mesh mesh = meshFilter.sharedMesh;
		
		for (int i = 0; i < mesh.uv.Length; i++) {
			
			Debug.Log(mesh.uv[i]);
			// colors is indexed by the uv count, so the mesh needs vertex colours.
			Debug.Log(mesh.colors[i]);			
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
