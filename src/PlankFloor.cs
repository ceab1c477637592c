using UnityEngine;

public class PlankFloor : MonoBehaviour {
	
	public float m_TextureScalar = 1.0f;
	
	// Use this for initialization
	void Start () {
		// Tiles the texture once per whole unit of x scale, rounded up; a scale of 2.3 with scalar
		// 1 gives 3 repeats.
		renderer.material.SetTextureScale("_MainTex", new Vector2(Mathf.CeilToInt(transform.localScale.x) * m_TextureScalar, 1.0f));
	}
}
