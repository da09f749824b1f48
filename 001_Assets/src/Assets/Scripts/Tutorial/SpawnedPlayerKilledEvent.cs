/*
 * When a player spawns from the given spawn point, its death is forwarded to a serialized
 * UnityEvent. The hook is set up in Awake, so only spawns after Awake are covered.
 */
using Assets.Scripts.PlayerRelated;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Tutorial
{
    public class SpawnedPlayerKilledEvent : MonoBehaviour
    {
        [SerializeField] private UnityEvent OnKilledEvent;
        [SerializeField] private PrefabSpawnPoint spawner;

        private void Awake()
        {
            spawner.OnSpawn += spawned => spawned.GetComponent<PlayerHealthManager>().OnDeath += OnKilledEvent.Invoke;
        }
    }
}
