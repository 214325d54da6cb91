namespace IXSALIA.Industrial.Timemaster.Common
{
	public static class SettingsClass
	{
		/// <summary>
		/// GUI-Seite der Hauptseite
		/// </summary>
		public const int PAGE_MAIN = 1;
	}
}
