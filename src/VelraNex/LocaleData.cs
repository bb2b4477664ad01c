/*
 * Holds one selectable language: its key and the text shown in the interface.
 */
namespace VelraNex
{
	public class LocaleData
	{
		private string key;
		private string strUI;
		public string Key
		{
			get
			{
				return key;
			}
			set
			{
				key = value;
			}
		}
		public string StrUI
		{
			get
			{
				return strUI;
			}
			set
			{
				strUI = value;
			}
		}
	}
}
