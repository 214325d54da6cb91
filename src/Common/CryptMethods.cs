namespace IXSALIA.Industrial.Timemaster.Common
{
	/// <summary>
	/// Verschlüsselung für Werte in den XML-Dateien. Jede Methode ist ihre eigene Umkehrung:
	/// zweimal angewandt ergibt sie den Ausgangstext. Ziffern bleiben Ziffern, Buchstaben bleiben Buchstaben.
	/// </summary>
	public static class CryptMethods
	{
		private const int CryptKey = 7;
		private const int LicCryptKey = 3;

		public static string CryptString(string text)
		{
			return Crypt(text, CryptKey);
		}

		public static string LicCryptString(string text)
		{
			return Crypt(text, LicCryptKey);
		}

		private static string Crypt(string text, int key)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				int k = key + 5 * i;
				char c = chars[i];
				if (c >= '0' && c <= '9')
					chars[i] = Mirror(c, '0', 10, k);
				else if (c >= 'a' && c <= 'z')
					chars[i] = Mirror(c, 'a', 26, k);
				else if (c >= 'A' && c <= 'Z')
					chars[i] = Mirror(c, 'A', 26, k);
			}
			return new string(chars);
		}

		// spiegelt das Zeichen innerhalb seines Bereichs an k: zweimal gespiegelt ergibt es das Zeichen selbst
		private static char Mirror(char c, char first, int count, int k)
		{
			return (char)(first + ((k - (c - first)) % count + count) % count);
		}
	}
}
