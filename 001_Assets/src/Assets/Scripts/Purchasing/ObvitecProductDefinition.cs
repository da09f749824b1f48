/*
 * Inspector-set data for one purchasable item, loaded from its asset bundle by product id;
 * disabled items are skipped when bundles are processed.
 */
using UnityEngine;

namespace Assets.Scripts.Purchasing
{
	public class ObvitecProductDefinition : ScriptableObject
	{
		[SerializeField]
		private string iapName;

		[SerializeField]
		private Sprite icon;

		[SerializeField]
		private bool disabled;

		public bool Disabled
		{
			get { return disabled; }
		}

		public string IapName
		{
			get { return iapName; }
		}

		public Sprite Icon
		{
			get { return icon; }
		}
	}
}
