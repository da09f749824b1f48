namespace Assets.Scripts.PlayerRelated.Control
{
	public class OpponentPositionReceive
	{
		public static void Setup()
		{
		}
	}
}
