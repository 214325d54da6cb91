/*
 * Maps booking codes 1, 2, 4 and 8 to short German names; any other code, such as 3, comes back as
 * its number.
 */
namespace IXSALIA.Industrial.Timemaster.Common
{
	public static class BookingTypeConstants
	{
		/// <summary>
		/// Kurzname der Buchungsart, sonst die Nummer
		/// </summary>
		public static string BookingTypeToString(int bookingType)
		{
			switch (bookingType)
			{
				case 1: return "Kommen";
				case 2: return "Gehen";
				case 4: return "B.A. Gehen";
				case 8: return "B.A. Kommen";
				default: return bookingType.ToString();
			}
		}
	}
}
