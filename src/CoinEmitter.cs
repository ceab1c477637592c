/*
 * Spawns pooled objects at the emitter's position every m_SpawnRate seconds while active. It
 * recycles them in spawn order once they fall below y = -2 or pass the camera's left edge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoinEmitter : MonoBehaviour
{
    public string m_ParticleName;
    public float m_SpawnRate;

    public bool m_CoinEmitterActive;

    Queue<Transform> m_ActiveCoins;
    Transform m_Transform;
    float m_Timer;

    int m_ParticleNameHash;

    void Awake()
    {
        m_Transform = transform;
        m_ActiveCoins = new Queue<Transform>(40);
        m_ParticleNameHash = m_ParticleName.GetHashCode();
    }
	
	void Update () 
    {
        if (m_CoinEmitterActive)
        {
            m_Timer += Time.deltaTime;

            if (m_Timer > m_SpawnRate)
            {
                Transform coin = ObjectPool.sm_ObjectPool.GetFreeObject(m_ParticleNameHash);
                if (coin)
                {
                    coin.parent = null;
                    coin.position = m_Transform.position;
                    coin.gameObject.SetActive(true);

                    m_ActiveCoins.Enqueue(coin);
                }
                // The period is subtracted even if the pool had nothing free, so an empty pool
                // skips that spawn rather than retrying next frame.
                m_Timer -= m_SpawnRate;
            }
        }

        // Runs even while the emitter is inactive, so coins in flight still get returned. Only the
        // oldest coin is checked, and at most one is returned per frame.
        if (m_ActiveCoins.Count > 0)
        {
            Vector3 coinPosition = m_ActiveCoins.Peek().position;

            if (coinPosition.y < -2.0f || coinPosition.x < (GameController.SharedController.GameCameraTransform.position.x - GameController.SharedController.CameraWidth * 0.5f))
            {
                ObjectPool.sm_ObjectPool.ReturnPooledObject(m_ParticleNameHash, m_ActiveCoins.Dequeue());
            }
        }
	}
}
