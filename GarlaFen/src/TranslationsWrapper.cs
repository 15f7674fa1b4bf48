/*
 * Looks up a localized label for the current UI culture in the assembly's embedded Translations
 * resources, returning null if the lookup throws.
 */
using System.Text;
using System.Resources;
using System.Globalization;
using System.Reflection;

namespace GarlaFen
{
	class TranslationsWrapper
	{
		public static string GetLabel(string labelName)
		{
			string retVal = string.Empty;

			ResourceManager rm = new ResourceManager("GarlaFen.Localization.Translations", Assembly.GetExecutingAssembly());
			try
			{
				retVal = rm.GetString(labelName, CultureInfo.CurrentUICulture);
			}
			catch
			{
				return null;
			}
			return retVal;

		}

	}
}
