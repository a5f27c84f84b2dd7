namespace BusinessWorkBench
{
	/// <summary>
	/// 展商（Actor表）
	/// </summary>
	public class TActor
	{
		public string AtrID;
	}
}
