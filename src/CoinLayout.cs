/*
 * Builds the coin text in m_CoinString once, on the first frame a CoinManager instance exists, and
 * places it at this object's position under this object's parent.
 */
using UnityEngine;

public class CoinLayout : MonoBehaviour
{
    public string m_CoinString;

    CoinManager m_CoinManager;

    Transform m_Transform;
    bool m_FirstUpdate = true;

    void Awake()
    {
        m_Transform = transform;
        m_CoinManager = CoinManager.Instance;
    }

    void Update()
    {
        if(m_FirstUpdate)
        {
            // Looked up again here in case the manager's Awake had not run when this object's did.
            if(m_CoinManager == null)
            {
                m_CoinManager = CoinManager.Instance;
            }

            if(m_CoinManager)
            {
                Transform coin = m_CoinManager.SpawnCoins(null, Vector3.zero, m_CoinString);
                // SpawnCoins returns its container inactive, so it is placed and activated here.
                coin.parent = m_Transform.parent;
                coin.position = m_Transform.position;
                coin.gameObject.SetActive(true);
                
                m_FirstUpdate = false;
            }
        }
    }
}
