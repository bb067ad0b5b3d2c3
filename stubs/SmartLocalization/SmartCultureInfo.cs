// Stand-in for SmartLocalization's SmartCultureInfo (plug-in; one supported language).
namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode;
		public string nativeName;

		public SmartCultureInfo(string languageCode, string nativeName)
		{
			this.languageCode = languageCode;
			this.nativeName = nativeName;
		}
	}
}
