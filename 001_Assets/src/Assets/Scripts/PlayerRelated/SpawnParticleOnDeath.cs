using Assets.Scripts.Developer.RequestProcessors;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Spawns a particle object on destroy
/// </summary>
public class SpawnParticleOnDeath : MonoBehaviour
{
    //Particle reference
    [SerializeField]
    private GameObject particlePrefab;

    //Time to destory the object
    [SerializeField]
    private float destroyTime;

    /// <summary>
    /// Skipped on a dedicated server and during shutdown, so no visuals are created there. The
    /// particle removes itself after destroyTime seconds.
    /// </summary>
    void OnDestroy()
    {
        //Server doesnt need to destroy unless it is host
        if (!NetworkClient.active || ShutdownProcessor.shuttingDown) return;

        //Spawn the particle at the objects position and rotation
        GameObject particleInstance = Instantiate(particlePrefab,transform.position, transform.rotation);

        //Destroy the spawned object
        Destroy(particleInstance, destroyTime);
    }
}
