/*
 * Holds one achievement's id, its progress count and its completed flag.
 */
namespace PlayerProfileNS
{
	public class Achievement
	{
		public string id;
		public int progress;
		public bool completed;
	}
}
