/*
 * Tints the chat border Image with the colour of the player at the transform root, only when that
 * player is local, keeping the border's own alpha.
 */
using Assets.Scripts.Effects;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.PlayerRelated.Equipment.Colour
{
	public class ChatBorderColourSetter : NetworkBehaviour
	{
		[SerializeField]
		private Image border;

		private PlayerColours colours;

		private void OnColourChanged(Color newColour)
		{
			if (!colours.isLocalPlayer)
				return;

			newColour.a = border.color.a;
			border.color = newColour;
		}

		private void OnDestroy()
		{
			if (colours != null)
				colours.OnColourChanged -= OnColourChanged;
		}

		private void Start()
		{
			colours = transform.root.GetComponent<PlayerColours>();
			// Applies the current colour once before subscribing to later changes.
			OnColourChanged(colours.GetPlayersColor());
			colours.OnColourChanged += OnColourChanged;
		}
	}
}
