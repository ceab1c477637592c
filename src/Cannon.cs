/*
 * Aims a cannon toward the player each frame with clamped, smoothed rotation, fires pooled cannon
 * balls on a fixed period, and returns balls to the pool once they leave play. Update drives
 * everything: it aims, recycles at most one finished ball, advances the fire timer, and then
 * fires. It fires only while the monkey ship is tracking the player with no extra offset.
 * InitClass must run before firing so the particle effect index is looked up. Fired balls are kept
 * in a list that cleanup walks.
 */
using UnityEngine;
using System.Collections.Generic;


public class Cannon : MonoBehaviour
{
    public Transform m_CannonFirePoint;

    public bool m_FireCannon = false;

    public float m_FiringForce;
    public float m_FiringTorque;

    public float m_BaseCannonAngle;         // for the picture the angle the cannon faces
    public float m_MinAngle;
    public float m_MaxAngle;
    public float m_FireRate;
    float m_FireTimer = 0;

    float m_PrevAngle = 0;

    List<Transform> m_CannonBalls;

    Transform m_Transform;
    /// <summary>
    /// Pool key for cannon balls; the same hash is used both to take balls from the pool and to
    /// return them.
    /// </summary>
    static int sm_CannonBallObjectHash = "Cannon Ball".GetHashCode();            

    /// <summary>
    /// Stays -1 until InitClass resolves the effect index.
    /// </summary>
    static int s_CannonFireParticleEffect = -1;

    void Awake()
    {
        m_Transform = transform;
        m_CannonBalls = new List<Transform>();
    }

    public static void InitClass()
    {
        const string cannonFireParticleEffect = "Cannon Fire";
        s_CannonFireParticleEffect = ParticleManager.SharedManager.GetEffectIndex(cannonFireParticleEffect.GetHashCode());
    }
	
	void Update ()
    {
        UpdateAim();
        UpdateCannonBalls();

        m_FireTimer += Time.deltaTime;
        if(m_FireTimer > m_FireRate)
        {
            // Subtracting the period instead of zeroing keeps the overshoot, so firing stays on
            // schedule; a timer of 2.1 with a rate of 2 leaves 0.1.
            m_FireTimer = m_FireTimer - m_FireRate;
            m_FireCannon = true;
        }

  	    // Keeping the functionality in here in case we want to place cannons on the ship
	    if(m_FireCannon)
	    {
            // A shot request made while the ship is doing anything else is dropped, because the
            // flag is cleared below either way.
            if (GameController.SharedController.m_MonkeyShip.m_BoatState == MonkeyShip.BoatState.TrackPlayer &&
                GameController.SharedController.m_MonkeyShip.m_TrackingAdditionalOffset == 0)
            {
                FireCannon();
            }
		    m_FireCannon = false;
	    }
	}

    void UpdateAim()
    {
        // We actually only need the constant of the parabolic equation.
        // Since the constant is related to the vertical distance along the equation
        // we can actually just the distance between the player and the airship,
        // and we are good to go
        Vector2 aimAtVector = m_Transform.position - GameController.CurrentPlayerPosition;

        float currentCannonAngle = Mathf.Atan2(aimAtVector.y, aimAtVector.x) * Mathf.Rad2Deg;
        currentCannonAngle += m_BaseCannonAngle;

        // clamp aim
        float clampedCurrentCannonAngle = Mathf.Clamp(currentCannonAngle, m_MinAngle, m_MaxAngle);     


        const float kFilterFactor = 0.05f;
        // Low-pass filter: each frame moves 5% of the way to the clamped target. With a previous
        // angle of 0 and a target of 20 this gives 1, then 1.95 on the next frame.
        clampedCurrentCannonAngle = (clampedCurrentCannonAngle * kFilterFactor) + m_PrevAngle * (1.0f - kFilterFactor);

        m_Transform.eulerAngles = new Vector3(0, 0, clampedCurrentCannonAngle);
        m_PrevAngle = clampedCurrentCannonAngle;
    }

    void UpdateCannonBalls()
    {
        float worldStartPos = 0;
        float worldEndPos = 0;
        GameController.SharedController.GetWorldStartEndPositions(ref worldStartPos, ref worldEndPos);

        for(int i = 0 ; i < m_CannonBalls.Count; ++i)
        {
            if(CanCleanupCannonBall(m_CannonBalls[i], worldStartPos))
            {
                ObjectPool.Instance.ReturnPooledObject(sm_CannonBallObjectHash, m_CannonBalls[i]);
                m_CannonBalls.RemoveAt(i);
                // Only the first finished ball is returned per call. Breaking right after RemoveAt
                // also avoids reading the list after its indices have shifted.
                break;
            }
        }
    }

    bool CanCleanupCannonBall(Transform cannonball, float worldStartPos)
    {
        const float kClipOffset = 1.0f;
        if (cannonball.gameObject.activeSelf == false)
        {
            return true;
        }

        // A ball more than one unit left of the world start, or below y = -2 (y + 1 < -1), counts
        // as finished.
        if(cannonball.position.x + kClipOffset < worldStartPos)
        {
            return true;
        }
        else if(cannonball.position.y + kClipOffset < -1.0f)
        {
            return true;
        }
        else if(cannonball.renderer.enabled == false)
        {
            return true;
        }

        return false;
    }

    void FireCannon()
    {
        Vector3 spawnPosition = m_CannonFirePoint.position;

        Transform cannonBall = ObjectPool.Instance.GetFreeObject(sm_CannonBallObjectHash);
        if(cannonBall)
        {
            Transform effectTransform = ParticleManager.SharedManager.TriggerEffect(s_CannonFireParticleEffect, spawnPosition, Color.white, false, 0);
            
            if (effectTransform)
            {
                // Parented to the fire point so the muzzle effect follows the barrel as it turns.
                effectTransform.transform.parent = m_CannonFirePoint;
                effectTransform.eulerAngles = new Vector3(-m_Transform.eulerAngles.z, 90, 0);
            }

            SFXManager.SharedManager.m_CannonSound.Play(SFXManager.SharedManager.SFXVolume, GameController.SharedController.CalculateSoundPan(spawnPosition.x));

            // The pooled ball is detached, activated and reset before the force is applied, so it
            // starts at the fire point with no leftover rotation.
            cannonBall.parent = null;
            cannonBall.gameObject.SetActive(true);
            cannonBall.position = spawnPosition;
            cannonBall.localEulerAngles = Vector3.zero;
            
            // Force is applied along the barrel's negative right axis, scaled by m_FiringForce,
            // and the torque adds spin.
            cannonBall.rigidbody2D.AddForce(m_Transform.right * -m_FiringForce);
            cannonBall.rigidbody2D.AddTorque(m_FiringTorque);
            
            // Tracked so that UpdateCannonBalls can return it to the pool later.
            m_CannonBalls.Add(cannonBall);
        }
    }
}
