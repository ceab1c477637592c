using UnityEngine;

//Debug custom texturing params
public class TextureDebugger : MonoBehaviour {

	// Use this for initialization
	void Start () {

		
		MeshFilter mf = this.GetComponent<MeshFilter>();
		
		Mesh m = mf.sharedMesh;
		
		for (int i = 0; i < m.uv.Length; i++) {
			
			Debug.Log(m.uv[i]);
			// colors is indexed by the uv count, so the mesh needs vertex colours.
			Debug.Log(m.colors[i]);			
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
