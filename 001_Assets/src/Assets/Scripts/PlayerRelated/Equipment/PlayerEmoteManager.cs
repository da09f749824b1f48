/*
 * Gives the player's chat the emote set of the equipped emote product, falling back to
 * defaultEmotes when none is equipped. On a change it waits up to five seconds for the product's
 * bundle to appear in ProductDataLoader.ProductToBundleMap, then loads the definition under the
 * same id and casts it to EmoteDefinition.
 */
using System.Collections;
using Assets.Scripts.Bundles;
using Assets.Scripts.Player.Control;
using Assets.Scripts.Purchasing;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Equipment
{
	public class PlayerEmoteManager : PlayerEquipmentBase
	{
		[SerializeField]
		private EmoteDefinition defaultEmotes;

		private PlayerChat chat;

		protected override IEnumerator OnChanged(string newEquip)
		{
			SetPlayerChat();
			if (chat != null)
			{
				if (string.IsNullOrEmpty(newEquip))
				{
					SetEmotes(defaultEmotes);
					yield break;
				}

				var endTime = Time.time + 5f;
				// Polls once per frame; if the id is still missing after five seconds the emotes
				// stay unchanged.
				while (!ProductDataLoader.ProductToBundleMap.ContainsKey(newEquip))
				{
					if (Time.time > endTime)
						yield break;
					yield return null;
				}

				var emotePack = (EmoteDefinition)ProductDataLoader.ProductToBundleMap[newEquip].Value.LoadAsset<ObvitecProductDefinition>(newEquip);

				SetEmotes(emotePack);
			}
		}

		private void SetPlayerChat()
		{
			if (chat == null)
				chat = GetComponent<PlayerChat>();
		}

		private void SetEmotes(EmoteDefinition emotes)
		{
			chat.SetEmotes(emotes);
		}

		protected override void Start()
		{
			base.Start();
			if (!NetworkClient.active)
				return;

			SetPlayerChat();

			if (string.IsNullOrEmpty(CurrentEquipId))
				SetEmotes(defaultEmotes);
		}
	}
}
