namespace EMMA
{
	/// <summary>
	/// A mutable pair: unlike Tuple, its items can be changed in place (CallInMs counts down Item1).
	/// </summary>
	class Pair<T1, T2>
	{
		public T1 Item1 { get; set; }
		public T2 Item2 { get; set; }

		public Pair(T1 item1, T2 item2)
		{
			Item1 = item1;
			Item2 = item2;
		}
	}
}
