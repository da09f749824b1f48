using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated
{
	public class PlayerStats : NetworkBehaviour
	{
		[SyncVar]
		public bool isBoosted;

        //Other scripts may read this
        public float RotateSpeed
        {
            get { return rotateSpeed; }
        }

        /// <summary>
        /// Effective speed is speedMultiplier * normalSpeed; with normalSpeed 5 and boost 1.5 that
        /// is 7.5 while boosted and 5 afterwards.
        /// </summary>
        [SerializeField]
		private float normalSpeed;
		//value player will move and jump to multiply by 
		[SyncVar]
		private float speedMultiplier;
		//tracks if player is alive or not
		[SyncVar]
		private bool isAlive;

		[SerializeField]
		private float rotateSpeed;


		//speed the player is boosted to
		[SerializeField]
		private float boost;
		//time player is boosted
		private float boostTime;

		private void Awake()
		{
            isAlive = true;
            speedMultiplier = 1f;
        }

		//sets the speed multiplier value
		public void SetSpeedMultiplier(float _speed)
		{
			speedMultiplier = _speed;
		}

        //Returns the movement speed scaled by the current speed multiplier
        public float GetSpeed()
        {
            return speedMultiplier*normalSpeed;
        }

		//boosts the players speed
		public void Boost(float time)
		{
			isBoosted = true;
			boostTime = time;
			// A boost replaces the multiplier rather than stacking, and a second Boost restarts
			// the timer with the full time.
			speedMultiplier = boost;
		}

		//checks if the player is boosted
		public bool GetIsBoosted()
		{
			return isBoosted;
		}

		//Server will try to count down the boost time
		[ServerCallback]
		private void Update()
		{
            if (!NetworkServer.active) return;

			//If player is boosted, decrease the boosttime
			if (isBoosted)
			{
				// Only the server counts down; at zero the multiplier returns to 1, which also
				// drops any value set by SetSpeedMultiplier.
				boostTime -= Time.deltaTime;
				//If player is no longer boosted, reset speed and boost variables
				if (boostTime <= 0)
				{
					boostTime = 0f;
					isBoosted = false;
					speedMultiplier = 1f;
				}
			}
		}
	}
}
