/*
 * Base component for a projectile effect fired from source toward destination. It holds the timing
 * values, the muzzle, hit, fizzle and crit prefabs, the audio clips, and three callbacks that
 * subclasses raise (Phaser raises all three). ReserveEffects asks ObjectPool to reserve count
 * instances of this object and of each effect prefab under poolName.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    // Data
    public delegate void EventHandler();

    [HideInInspector]
    public Transform source;
    [HideInInspector]
    public Transform destination;

    [Header("Settings")]
    public float speed;
    public float duration;
    public float fireDelay;

    [Header("Basic FX")]
    public GameObject muzzleFlash;
    public GameObject hit;
    public GameObject fizzle;
    public AudioClip soundFire;
    public AudioClip soundHit;

    [Header("Critical FX")]
    public GameObject critHit;
    public AudioClip soundCrit;

    /// <summary>
    /// These are invoked by subclasses as the effect reaches, leaves and finishes its target.
    /// </summary>
    public EventHandler OnBeginHit;
    public EventHandler OnEndHit;
    public EventHandler OnFinished;

    public virtual void OnCameraCut() { }
    public virtual void OnFireStart() { }

    public void ReserveEffects(int count, string poolName)
    {
        ObjectPool.ReserveMore(gameObject, count, poolName);
        ObjectPool.ReserveMoreIfNotNull(fizzle, count, poolName);
        ObjectPool.ReserveMoreIfNotNull(hit, count, poolName);
        ObjectPool.ReserveMoreIfNotNull(muzzleFlash, count, poolName);
        ObjectPool.ReserveMoreIfNotNull(critHit, count, poolName);
    }
}
