/*
 * Plain holder for a receipt's store, transaction id and payload.
 */
namespace Assets.Scripts.Purchasing
{
	public class Receipt
	{
		public string Store;

		public string TransactionID;

		public string Payload;
	}
}
