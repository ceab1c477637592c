/*
 * Animates a strip mesh as a hanging, swaying line. Each frame it rebuilds vertex heights from a
 * cached copy of the original vertices. It adds a sag curve modulated by two travelling sine
 * waves, plus a third wave that moves lower vertices more than upper ones. Awake must run first to
 * cache the vertex arrays. OnEnable poses the mesh at once, and Update keeps animating unless a
 * game controller exists with wobbles turned off.
 */
using UnityEngine;
using System.Collections.Generic;
	
public class Bunting : MonoBehaviour 
{
    public float m_SagAmount = 1.0f;

    public OceanSineWaveDef m_SineWave0;   
    public OceanSineWaveDef m_SineWave1;
    public OceanSineWaveDef m_SineWaveHeight;

    Vector3[] m_OriginalVertices;
    Vector3[] m_CurrentVertices;    
    MeshFilter m_MeshFilter;
    float m_Timer;

    void Awake() 
    {
        m_MeshFilter = GetComponent<MeshFilter>();
        // Both arrays start as copies of the shared mesh's vertices. The original copy is only
        // read afterwards, so each frame's displacement is recomputed from rest instead of
        // accumulating.
        m_OriginalVertices = new Vector3[m_MeshFilter.sharedMesh.vertices.Length];
        m_CurrentVertices = new Vector3[m_MeshFilter.sharedMesh.vertices.Length];
        m_MeshFilter.sharedMesh.vertices.CopyTo(m_OriginalVertices, 0);
        m_MeshFilter.sharedMesh.vertices.CopyTo(m_CurrentVertices, 0);
        m_MeshFilter.sharedMesh.MarkDynamic();
    }

    void OnEnable()
    {
        UpdateAnimation();
    }

    void UpdateAnimation()
    {
        Bounds bounds = m_MeshFilter.sharedMesh.bounds;

        // The timer only advances when UpdateAnimation runs, so the waves pause while wobbles are
        // off.
        m_Timer += Time.deltaTime;

        for (int i = 0; i < m_CurrentVertices.Length; i++)
        {
            Vector3 currentVertex = m_OriginalVertices[i];

            // The input represents the percentage length along the mesh (0 to 1).
            float input = (currentVertex.x - bounds.min.x) / (bounds.max.x - bounds.min.x);
            float yInput = (currentVertex.y - bounds.min.y) / (bounds.max.y - bounds.min.y);

            // Vertices at the left or right edge (input exactly 0 or 1) keep their rest position,
            // pinning the ends. At input 0.5 the sag factor Sin(0.5π) is 1, giving the full
            // m_SagAmount times (1 + background wave); at input 0.1 it is about 0.31 of that.
            if (input > 0 && input < 1)
            {
                currentVertex.y += Mathf.Sin(input * Mathf.PI) * m_SagAmount * (1.0f + ComputeBackgroundSineWave(input, m_Timer));
                // The factor (1 - yInput) gives the bottom edge the full height wave and the top
                // edge none.
                currentVertex.y += (1.0f - yInput) * ComputeHeightSineWave(input, m_Timer);

                m_CurrentVertices[i] = currentVertex;
            }
        }
        m_MeshFilter.sharedMesh.vertices = m_CurrentVertices;
    }

    void Update()
    {
        if(GameController.SharedController == null || GameController.SharedController.WobblesEnabled)
            UpdateAnimation();
    }

    float ComputeBackgroundSineWave(float input, float timeScale)
    {
        float returnVal = 0;

        // Time is added to the position before the stretch is applied, so wave speed is measured
        // in input units per second.
        returnVal += m_SineWave0.m_Offset + m_SineWave0.m_Amplitude * Mathf.Sin((input + (timeScale * m_SineWave0.m_WaveSpeed)) * m_SineWave0.m_Stretch);
        returnVal += m_SineWave1.m_Offset + m_SineWave1.m_Amplitude * Mathf.Sin((input + (timeScale * m_SineWave1.m_WaveSpeed)) * m_SineWave1.m_Stretch);

        return returnVal;
    }

    float ComputeHeightSineWave(float input, float timeScale)
    {
        float returnVal = 0;

        returnVal += m_SineWaveHeight.m_Offset + m_SineWaveHeight.m_Amplitude * Mathf.Sin((input + (timeScale * m_SineWaveHeight.m_WaveSpeed)) * m_SineWaveHeight.m_Stretch);

        return returnVal;
    }
}
