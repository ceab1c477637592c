/*
 * Spawns pooled objects, looked up by name, at this emitter's position at a fixed interval while
 * m_MineEmitterActive is set, and returns them to the pool once they pass the camera's left edge.
 * Spawned objects are queued in spawn order, so only the oldest, at the head, is checked, and at
 * most one is returned per frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class MineEmitter : MonoBehaviour
{
    public string m_ParticleName;
    public float  m_SpawnRate;
    public bool   m_MineEmitterActive;
    public float  m_MineTorque;

    Queue<Transform> m_ActiveMines;
    Transform        m_Transform;
    float            m_Timer;

    void Awake()
    {
        m_Transform = transform;
        m_ActiveMines = new Queue<Transform>(40);
    }
    
    void Update()
    {
        if (m_MineEmitterActive)
        {
            m_Timer += Time.deltaTime;

            if (m_Timer > m_SpawnRate)
            {
                Transform newMine = ObjectPool.sm_ObjectPool.GetFreeObject(m_ParticleName);
                if (newMine)
                {
                    // Detached from any parent so later movement of the emitter does not carry the
                    // mine.
                    newMine.parent             = null;
                    newMine.position           = m_Transform.position;
                    newMine.gameObject.SetActive(true);
                    newMine.rigidbody2D.AddTorque(m_MineTorque);
                    newMine.localEulerAngles = new Vector3(0.0f, 0.0f, -25.0f);
                    m_ActiveMines.Enqueue(newMine);
                }
                
                // Subtracting keeps the leftover time: rate 0.5 and timer 0.53 leave 0.03. Only
                // one mine spawns per frame, however large the timer is.
                m_Timer -= m_SpawnRate;
            }
        }

        if (m_ActiveMines.Count > 0)
        {
            // The left edge is the camera x minus half the camera width: camera at 10 with width
            // 20 gives 0.
            if (m_ActiveMines.Peek().position.x < GameController.SharedController.GameCameraTransform.position.x - GameController.SharedController.CameraWidth * 0.5f)
            {
                ObjectPool.sm_ObjectPool.ReturnPooledObject(m_ParticleName, m_ActiveMines.Dequeue());
            }
        }
    }
}
