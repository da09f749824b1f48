/*
 * Holds one equipment category's chosen product id as a SyncVar and runs the subclass's OnChanged
 * coroutine on clients whenever it changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Equipment
{
	public class PlayerEquipmentBase : NetworkBehaviour
	{
		[SerializeField]
		protected Purchasing.ProductCategory category;

		[SyncVar(hook = "ChangeHook")]
		private string currentEquipId;

		public void SetEquipId(string equipId)
		{
			currentEquipId = equipId;
		}

		public string CurrentEquipId { get { return currentEquipId; } }

		protected virtual IEnumerator OnChanged(string newEquip)
		{
			yield break;
		}

		protected void ChangeHook(string newEquip)
		{
			currentEquipId = newEquip;
			// Only the latest change's coroutine runs; an earlier wait is cancelled.
			StopAllCoroutines();
			StartCoroutine(OnChanged(newEquip));
		}

		protected virtual void Awake()
		{
			if (NetworkServer.active)
			{
				// On the server, the manager's callback for this category writes the SyncVar,
				// which then replicates to clients.
				GetComponent<PlayerEquipmentManager>().Register(category, SetEquipId);
			}
		}

		protected virtual void Start()
		{
			if (NetworkClient.active)
			{
				ChangeHook(currentEquipId);
			}
		}
	}
}
