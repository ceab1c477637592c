/*
 * Builds a flat strip mesh once in Awake and recolours it whenever GradientSky raises
 * ColoursChanged. The strip is a row of vertex pairs: each pair has a bottom vertex at y = 0 and a
 * top vertex whose height follows a sine wave across the width. The colour array is kept so that
 * later recolours only rewrite colours and leave the geometry alone.
 */
using UnityEngine;
using System.Collections.Generic;
public class OceanFixedRear : MonoBehaviour
{
	private Mesh m_Mesh;
	private Color[] m_Colors;
	public int m_HorizontalDivisions = 10;
	public float m_SineWaveHeight = 0.5f;
	public float m_MeshWidth;
	public float m_SineWaveFreq;
	public float m_Height = 1.0f;
	public Color m_ColorScale = Color.white;
	
	void Awake()
	{
		m_Mesh = new Mesh();
		m_Mesh.name = "Ocean Fixed Rear Mesh";

		// Subscribed here and removed in OnDestroy.
		GradientSky.ColoursChanged += OnColorsChanged;

		List<Vector3> vertices = new List<Vector3>();
		List<Color> colors = new List<Color>();
		List<int> indicies = new List<int>();

		// Each division adds a bottom and top vertex; the last column sits at the right edge.
		for(int nIter = 0; nIter <= m_HorizontalDivisions; ++nIter)
		{
			// Columns are spaced evenly from -width/2 to +width/2; with a width of 10 and 10
			// divisions, column 0 sits at -5 and column 10 at +5.
			float xPosition = -m_MeshWidth * 0.5f + ((m_MeshWidth / m_HorizontalDivisions) * nIter);
			// The sine phase goes from 0 to 2π·m_SineWaveFreq across the strip, so the frequency
			// counts whole waves over the full width.
			float waveAmount = m_Height + m_SineWaveHeight * Mathf.Sin((2.0f * Mathf.PI) * ((float)nIter / (float)m_HorizontalDivisions) * m_SineWaveFreq);
			vertices.Add(new Vector3(xPosition, 0.0f, 0.0f));
            vertices.Add(new Vector3(xPosition, waveAmount, 0.0f));
            colors.Add(Color.white);
            colors.Add(Color.white);
			if(nIter > 0)
			{
				// Each quad joins the previous pair to this one; for nIter = 1, index is 4, giving
				// triangles (0,1,2) and (2,1,3).
				int index = 2 + (nIter * 2);
				indicies.Add(index - 4);
				indicies.Add(index - 3);
				indicies.Add(index - 2);
				indicies.Add(index - 2);
				indicies.Add(index - 3);
				indicies.Add(index - 1);
			}
        }

		m_Mesh.Clear();
        m_Mesh.vertices = vertices.ToArray();
		m_Colors = colors.ToArray();
        m_Mesh.colors = m_Colors;
		m_Mesh.triangles = indicies.ToArray();

        GetComponent<MeshFilter>().mesh = m_Mesh;
    }

	void OnDestroy()
	{
		GradientSky.ColoursChanged -= OnColorsChanged;
	}
	
	void OnColorsChanged(GradientSky.SkySettings currentSettings)
    {
        // Odd indices are the top vertices, because each pair adds its top vertex second; they get
        // the top colour plus m_ColorScale, added per component.
        for(int nIter = 0; nIter < m_Colors.Length; ++nIter)
        {
            if(nIter % 2 == 1)
            {
                m_Colors[nIter] = currentSettings.m_OceanColorTop + m_ColorScale;
            }
            else
            {
                m_Colors[nIter] = currentSettings.m_OceanColorTop;
            }
        }
        
        m_Mesh.colors = m_Colors;
	}
}
