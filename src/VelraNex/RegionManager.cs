/*
 * Loads the language list and the UI strings from embedded comma-separated resources and keeps
 * them in static shared collections. ParseLanguageCSV fills LocaleList and picks a default from
 * the system culture when the stored choice is 999. It then loads the strings for the chosen
 * locale. UpdateStringData rebuilds LanguageData from one column of the string table, keyed by the
 * numeric code in the first column. GetString and the font helpers read the result.
 */
using VelraNex.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelraNex
{
	public class RegionManager
	{
		private static List<LocaleData> _localeList = new List<LocaleData>();
		private static Dictionary<int, string> _languageData = new Dictionary<int, string>();

		public static List<LocaleData> LocaleList
		{
			get { return _localeList; }
			set { _localeList = value; }
		}
		public static Dictionary<int, string> LanguageData
		{
			get { return _languageData; }
			set { _languageData = value; }
		}

		/// <summary>
		/// Returns null when the index is out of range, including when the list has not been
		/// loaded.
		/// </summary>
		public static LocaleData GetLocaleData(int index)
		{
			if (index >= 0 && index < LocaleList.Count)
			{
				return LocaleList[index];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Falls back to "en" whenever the stored language index does not match a loaded locale.
		/// </summary>
		public static string GetCurrentLocaleKey()
		{
			LocaleData data = GetLocaleData(App.m_AppData.lang);
			if (data != null)
			{
				return data.Key;
			}
			else
			{
				return "en";
			}
		}

		/// <summary>
		/// Each row is number, key and display text, split on plain commas with no quoting. The
		/// number is 1-based, so a match on row "3" gives default index 2.
		/// </summary>
		public static void ParseLanguageCSV()
		{
			LocaleList.Clear();
			CultureInfo currentCI = CultureInfo.CurrentCulture;

			int defaultIndex = 0;
			using (StringReader reader = new StringReader(Properties.Resources.localelist))
			{
				string[] headerString = reader.ReadLine().Split(',');


				string lineString;
				while ((lineString = reader.ReadLine()) != null)
				{
					string[] valueString = lineString.Split(',');

					LocaleData data = new LocaleData();
					string index = valueString[0];
					data.Key = valueString[1];
					data.StrUI = valueString[2];

					if (currentCI.TwoLetterISOLanguageName == data.Key)
					{
						defaultIndex = int.Parse(index) - 1;
					}
					LocaleList.Add(data);
				}
			}
			// 999 marks a language that has not been chosen yet, and only then is the
			// system-culture match applied.
			if (App.m_AppData.lang == 999)
			{
				App.m_AppData.lang = defaultIndex;
			}
			UpdateStringData(GetCurrentLocaleKey());
		}
		/// <summary>
		/// Picks the column whose header equals lanKey and maps each row's code to that column's
		/// text. An empty cell falls back to column 1, and the literal sequence "\n" becomes a
		/// newline. If no header matches, index equals the header count, so rows are added only
		/// when they have more columns than the header. Duplicate codes make Add throw.
		/// </summary>
		public static void UpdateStringData(string lanKey)
		{
			LanguageData.Clear();

			using (StringReader reader = new StringReader(Properties.Resources.language))
			{
				string[] headerString = reader.ReadLine().Split(',');

				int index = 0;
				for (; index < headerString.Length; index++)
				{
					if (lanKey.Equals(headerString[index]))
					{
						break;
					}
				}

				string lineString;
				while ((lineString = reader.ReadLine()) != null)
				{
					string[] valueString = lineString.Split(new char[] { ',' });

					if (valueString.Length > 0)
					{
						int codeIndex = int.Parse(valueString[0]);
						if (valueString.Length > index)
						{
							string ret = valueString[index];
							if (ret.Equals(string.Empty))
							{
								ret = valueString[1];
							}
							ret = ret.Replace("\\n", "\n");
							LanguageData.Add(codeIndex, ret);
						}
						
					}
				}
			}
		}

		/// <summary>
		/// Returns string.Empty for an unknown code.
		/// </summary>
		public static string GetString(int index)
		{
			string data = string.Empty;
			if (LanguageData.ContainsKey(index))
			{
				LanguageData.TryGetValue(index, out data);
			}
			return data;
		}

		public static string NowFontPath()
		{
			return GetFontPath(App.m_AppData.lang);
		}

		public static string GetFontPath(string key)
		{
			string retPath = string.Empty;
			
			if (key.Equals("th"))
			{
				retPath = "/VelraNex;component/Font/#WN Sans Thai Medium";
			}
			else if (key.Equals("zh-Hant"))
			{
				retPath = "/VelraNex;component/Font/#Noto Sans CJK TC Medium";
			}
			else if (key.Equals("zh-Hans"))
			{
				retPath = "/VelraNex;component/Font/#Noto Sans CJK SC Medium";
			}
			else if (key.Equals("ja"))
			{
				retPath = "/VelraNex;component/Font/#Noto Sans CJK JP Medium";
			}
			else if (key.Equals("ko"))
			{
				retPath = "/VelraNex;component/Font/#WN Sans KR Medium";
			}
			else
			{
				retPath = "/VelraNex;component/Font/#WN Sans SemiCondensed Medium";
			}
			
			return retPath;
		}

		/// <summary>
		/// Ignores index and uses the current locale key.
		/// </summary>
		public static string GetFontPath(int index)
		{
			return GetFontPath(GetCurrentLocaleKey());
		}

		/// <summary>
		/// Reloads the strings and sends the font for the current locale to the main window. The
		/// stored language must already be set before calling.
		/// </summary>
		public static void UpdateFontFamily(int index)
		{
			string key = GetCurrentLocaleKey();
			UpdateStringData(key);

			string fontPath = GetFontPath(key);

			MainWindow.Instance.UpdateFontFamily(fontPath);
		}
	}
}
