/*
 * Lists the three AI personality options: offensive, defensive or random.
 */
namespace Server.AI
{
	public enum AIPersonalityType
	{
		Offensive,
		Defensive,
		Random
	}
}
