/*
 * Tracks, for a fixed set of two recommendation slots, which were shown, clicked and are still in
 * use, and reports each set as a count of flags set; Reset clears all three.
 */
namespace ServerSide.UserInfoComponents
{
	public class RecommendationStatistics
	{
		public const int SLOTS_COUNT = 2;
		private bool[] _showedSlots = new bool[SLOTS_COUNT];
		private bool[] _clickedSlots = new bool[SLOTS_COUNT];
		private bool[] _usedSlots = new bool[SLOTS_COUNT];

		public int ShowedCount
		{
			get { return Count(_showedSlots); }
		}

		public int ClickedCount
		{
			get { return Count(_clickedSlots); }
		}

		public int UsedCount
		{
			get { return Count(_usedSlots); }
		}


		public void Reset()
		{
			for (int i = 0; i < SLOTS_COUNT; i++)
			{
				_showedSlots[i] = false;
				_clickedSlots[i] = false;
				_usedSlots[i] = false;
			}
		}

		/// <summary>
		/// The index must be 0 or 1; any other value throws IndexOutOfRangeException.
		/// </summary>
		public void ShowSlot(int index)
		{
			_showedSlots[index] = true;
		}

		/// <summary>
		/// Clicking marks a slot both clicked and used; UnselectSlot later clears only the used
		/// flag, so ClickedCount keeps counting it.
		/// </summary>
		public void ClickSlot(int index)
		{
			_clickedSlots[index] = true;
			_usedSlots[index] = true;
		}

		public void UnselectSlot(int index)
		{
			_usedSlots[index] = false;
		}

		private int Count(bool[] array)
		{
			int result = 0;
			foreach (bool b in array)
			{
				if (b)
				{
					result++;
				}
			}

			return result;
		}
	}
}
