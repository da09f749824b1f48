/*
 * Server-side spawner that keeps the arena stocked with experience pickups and three kinds of
 * power-up. Start does nothing on clients. On the server it sets the static instance, creates one
 * tracking set per kind and starts six repeating timers for spawning and cleanup. Each spawner
 * checks its set against a capacity, picks a random point inside the four bound objects, spawns
 * the object over the network and parents it under the container. Power-ups also get a random
 * lifetime, and RemovePowerUp lets other code drop one from tracking.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

using Assets.Scripts.Experience;

namespace Assets.Scripts
{
	public class ResourceSpawnManager : NetworkBehaviour
	{
		/// <summary>
		/// Distance kept from each bound object so nothing spawns right on the edge.
		/// </summary>
		[SerializeField]
		private float inset = 5f;

		[Header("Bounds")]
		[SerializeField]
		private GameObject right;

		[SerializeField]
		private GameObject left;

		[SerializeField]
		private GameObject top;

		[SerializeField]
		private GameObject bottom;

		[SerializeField]
		private GameObject container;

		#region Experience
		[SerializeField]
		private GameObject resourceSmall;

		[Header("XP")]
		[SerializeField]
		private float regenerationTimeSmall = 0.05f;

		[SerializeField]
		private int spawnedInXpCapacity = 300;

		private HashSet<GameObject> experienceListSmall;
		#endregion Experience

		#region Shields
		[SerializeField]
		private GameObject shieldObject;

		private HashSet<GameObject> shields;
		#endregion Sheilds

		#region Healths
		[SerializeField]
		private GameObject healthObject;

		private HashSet<GameObject> healths;
		#endregion Sheilds

		#region Speeds
		[SerializeField]
		private GameObject speedObject;

		private HashSet<GameObject> speeds;
		#endregion Sheilds

		#region PowerUps
		[SerializeField]
		private int powerUpPerUnit = 5;

		[SerializeField]
		[Header("Shields")]
		private float regenerationTimeShield = 5f;

		[SerializeField]
		[Header("Healths")]
		private float regenerationTimeHealth = 5f;

		[Header("Speeds")]
		[SerializeField]
		private float regenerationTimeSpeed = 5f;

		/// <summary>
		/// One capacity shared by shields, healths and speeds, with each kind counted separately.
		/// </summary>
		[SerializeField]
		private int spawnedInPowerUpCapacity = 5;

		[SerializeField]
		private float powerUpCleanTime = 60f;

		[SerializeField]
		private float xpCleanUpTime = 180f;

		[SerializeField]
		private float minPowerUpLifeTime = 60f;

		[SerializeField]
		private float maxPowerUpLifeTime = 120f;

		public static ResourceSpawnManager spawnManagerInstance;

		public int PowerUpPerUnit
		{
			get { return powerUpPerUnit; }
		}

		public int SpawnedInPowerUpCapacity
		{
			get { return spawnedInPowerUpCapacity; }
			set { spawnedInPowerUpCapacity = value; }
		}

		#endregion PowerUps

		private void Start()
		{
			// On clients nothing is set up: the tracking sets stay null and no timers run.
			if (!NetworkServer.active)
			{
				return;
			}

			spawnManagerInstance = this;
			experienceListSmall = new HashSet<GameObject>();
			shields = new HashSet<GameObject>();
			healths = new HashSet<GameObject>();
			speeds = new HashSet<GameObject>();

			// The timers name their methods by string, so renaming any of these methods stops its
			// timer without a compile error.
			InvokeRepeating("GenerateExperienceSmall", regenerationTimeSmall, regenerationTimeSmall);
			InvokeRepeating("GenerateShield", regenerationTimeShield, regenerationTimeShield);
			InvokeRepeating("GenerateHealth", regenerationTimeHealth, regenerationTimeHealth);
			InvokeRepeating("GenerateSpeed", regenerationTimeSpeed, regenerationTimeSpeed);
			InvokeRepeating("CleanUpExperience", xpCleanUpTime, xpCleanUpTime);
			InvokeRepeating("CleanUpPowerUps", powerUpCleanTime, powerUpCleanTime);
		}

		private void CleanUpExperience()
		{
			// Unity treats destroyed objects as equal to null, so destroyed pickups stay counted
			// against capacity until this runs.
			experienceListSmall.RemoveWhere(xp => xp == null);
		}

		private void CleanUpPowerUps()
		{
			shields.RemoveWhere(powerup => powerup == null);
			healths.RemoveWhere(powerup => powerup == null);
			speeds.RemoveWhere(powerup => powerup == null);
		}

		#region Experience
		public void GenerateExperienceSmall()
		{
			if (experienceListSmall.Count >= spawnedInXpCapacity)
			{
				return;
			}

			// With left at x = -50, right at 50 and an inset of 5, x is drawn from -45 to 45; y
			// works the same way between bottom and top.
			float randPosX = Random.Range (left.transform.position.x + inset, right.transform.position.x - inset),
			      randPosY = Random.Range (bottom.transform.position.y + inset, top.transform.position.y - inset);

			var pos = new Vector3 (randPosX, randPosY, 0f);

			var xp = SpawnXp (pos);
			experienceListSmall.Add (xp);
			xp.transform.parent = container.transform;
		}

		/// <summary>
		/// Callers can pass false to skip DestroyOverTime; GenerateExperienceSmall uses the default
		/// of true.
		/// </summary>
		public GameObject SpawnXp(Vector3 position, bool destroyOverTime = true)
		{
			var resourcePickupXpInstanceSmall = Instantiate(resourceSmall, position, Quaternion.identity);

			var exp = resourcePickupXpInstanceSmall.GetComponent<ExperienceScript>();
			exp.NaturallySpawned = true;
			exp.ForceEnabled();
			if (destroyOverTime)
			{
				exp.DestroyOverTime();
			}

			NetworkServer.Spawn (resourcePickupXpInstanceSmall);

			exp.enabled = false;

			return resourcePickupXpInstanceSmall;
		}
		#endregion Experience

		private Vector3 GeneratePowerupSpawn()
		{
			float randPosX = Random.Range(left.transform.position.x + inset, right.transform.position.x - inset);
			float randPosY = Random.Range(bottom.transform.position.y + inset, top.transform.position.y - inset);
			return new Vector3(randPosX, randPosY, 0f);
		}

		/// <summary>
		/// Instantiated on the server and spawned to clients; tracking and lifetime are left to the
		/// caller.
		/// </summary>
		public GameObject SpawnPowerup (GameObject powerup, Vector3 position)
		{
			var powerupInstance = Instantiate (powerup, position, Quaternion.identity);
			NetworkServer.Spawn (powerupInstance);
			return powerupInstance;
		}

		#region Spawnables
		private void ManageNewPowerup(GameObject powerup, HashSet<GameObject> list)
		{
			// Lifetime is random between the min and max, 60 to 120 seconds by default, and
			// Destroy is scheduled for that delay.
			float lifeTime = Random.Range(minPowerUpLifeTime, maxPowerUpLifeTime);
			Destroy(powerup, lifeTime);
			list.Add(powerup);
			powerup.transform.parent = container.transform;
		}

		public void RemovePowerUp(GameObject powerup)
		{
			// The caller need not know the kind: HashSet.Remove does nothing for the sets that
			// lack the object.
			shields.Remove(powerup);
			healths.Remove(powerup);
			speeds.Remove(powerup);
		}

		private void GenerateShield()
		{
			// Shields, speeds and healths all follow the same pattern: skip when the set is at
			// capacity, otherwise spawn at a random point and start tracking.
			if (shields.Count >= spawnedInPowerUpCapacity)
			{
				return;
			}

			Vector3 pos = GeneratePowerupSpawn();
			var shield = SpawnPowerup(shieldObject, pos);
			ManageNewPowerup(shield, shields);
		}

		private void GenerateSpeed()
		{
			if (speeds.Count >= spawnedInPowerUpCapacity)
			{
				return;
			}

			Vector3 pos = GeneratePowerupSpawn();
			var spd = SpawnPowerup(speedObject, pos);
			ManageNewPowerup(spd, speeds);
		}

		private void GenerateHealth()
		{
			if (healths.Count >= spawnedInPowerUpCapacity)
			{
				return;
			}

			Vector3 pos = GeneratePowerupSpawn();
			var hlth = SpawnPowerup(healthObject, pos);
			ManageNewPowerup(hlth, healths);
		}
		#endregion Spawnables
	}
}
