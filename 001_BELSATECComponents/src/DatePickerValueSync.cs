/*
 * Keeps a DatePicker and a string date field of the view model in step. On the first DataContext
 * it finds the ActiveField and its DateEdit widget, either through a TableCell or directly, shows
 * the field as SelectedDate, and writes the picked date back when the calendar closes. The
 * DateEdit decides the text form: a Format built from dd, ddd, mm, mmm, y, yy and yyyy tokens or,
 * when Format is empty, a DbDate code. Two-digit years take their century from the first character
 * of Century.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Text.RegularExpressions;

using BELSATEC.ViewModels;
using BELSATEC.Core;

namespace BELSATEC.Components
{
	public class DatePickerValueSync : Behavior<DatePicker>
	{
		/// <summary>
		/// Take(1) binds only on the first DataContext notification; a later DataContext change
		/// does not rebind.
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();

			// wait for the view model to be created
			this.AssociatedObject.FromDependencyProperty("DataContext").Take(1).Subscribe(_ => BindToViewModel());
		}

		private ActiveField _valueField;
		private DateEdit _dateEdit;

		private void BindToViewModel()
		{
			// In a table, the cell's Value is the field and the column's widget decides the
			// format; otherwise the DataContext itself must be the field. Nothing is bound or
			// hooked unless both the field and a DateEdit are found.
			TableCell cell = this.AssociatedObject.DataContext as TableCell;
			if (cell != null)
			{
				_valueField = cell.Value;
				_dateEdit = cell.Column.Widget as DateEdit;
			}
			else
			{
				_valueField = this.AssociatedObject.DataContext as ActiveField;
				if (_valueField != null)
					_dateEdit = _valueField.Widget as DateEdit;
			}
			if (_valueField != null && _dateEdit != null)
			{
				this.AssociatedObject.SelectedDate = ConvertToDate((String)_valueField.Value, _dateEdit);
				// The subscription ends on Unloaded, and each Loaded makes it again, first showing the
				// value the field has then; _selfUpdate stops the echo of a value this behavior just
				// wrote.
				var valueChanges = _valueField.FromNotifyPropertyChanged("Value").TakeUntil(Observable.FromEventPattern(this.AssociatedObject, "Unloaded"));
				// Switch drops the previous inner subscription whenever a new one arrives; the
				// outer StartWith supplies the first inner sequence before any Loaded event fires.
				Observable.FromEventPattern(this.AssociatedObject, "Loaded").Select(e => valueChanges.StartWith((EventPattern<EventArgs>)null)).StartWith(valueChanges).Switch().Subscribe(_ =>
				{
					if (_selfUpdate == false)
						this.AssociatedObject.SelectedDate = ConvertToDate((String)_valueField.Value, _dateEdit);
				});
				// Only a closed calendar writes back; no other DatePicker change is sent to the
				// field here.
				this.AssociatedObject.CalendarClosed += DatePicker_CalendarClosed;
			}
		}

		private bool _selfUpdate;
		private void DatePicker_CalendarClosed(object sender, RoutedEventArgs e)
		{
			// BeginInvoke runs the write later on the dispatcher instead of inside the
			// CalendarClosed handler.
			this.AssociatedObject.Dispatcher.BeginInvoke(() =>
			{
				_selfUpdate = true;
				// A cleared date becomes an empty string.
				_valueField.Value = ConvertFromDate(this.AssociatedObject.SelectedDate, _dateEdit);
				_selfUpdate = false;
			});
		}

		#region Convert Helpers

		/// <summary>
		/// Empty text gives no date, and so does text that fails to parse. Century must hold at
		/// least one character, because its first character picks the rule in CenturyToYear.
		/// </summary>
		private static DateTime? ConvertToDate(String value, DateEdit dateEdit)
		{
			if (String.IsNullOrEmpty(value))
				return null;
			if (String.IsNullOrEmpty(dateEdit.Format))
				return DbDateToDate(value, dateEdit.DbDate, dateEdit.Century[0]);
			return FormatToDate(value, dateEdit.Format, dateEdit.Century[0]);
		}
		private static String ConvertFromDate(DateTime? dt, DateEdit dateEdit)
		{
			if (dt == null)
				return String.Empty;
			if (String.IsNullOrEmpty(dateEdit.Format))
				return DateToDbDate((DateTime)dt, dateEdit.DbDate);
			return DateToFormat((DateTime)dt, dateEdit.Format);
		}

		/// <summary>
		/// FormatRegexPattern backslash-escapes regex special characters, then each token becomes a
		/// named group. For "dd.mm.yyyy" the pattern is
		/// (?'dd'\d{1,2})\.(?'mm'\d{1,2})\.(?'yyyy'\d{1,4}). "5.3.24" then gives day 5, month 3 and
		/// year "24", which is two digits and so goes through CenturyToYear.
		/// </summary>
		private static DateTime? FormatToDate(string value, string format, char century)
		{
			String sRegEx = FormatRegexPattern.Replace(format, @"\$&");
			String sPattern = FormatPattern.Replace(sRegEx, m =>
			{
				Group mg = m.Groups[0];
				if (mg.Value == "dd")
					return "(?'dd'\\d{1,2})";
				if (mg.Value == "ddd")
					return "(?'ddd'Mon|Tue|Wed|Thu|Fri|Sat|Sun)";
				if (mg.Value == "mm")
					return "(?'mm'\\d{1,2})";
				if (mg.Value == "mmm")
					return "(?'mmm'Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)";
				if (mg.Value == "y")
					return "(?'y'\\d{1,4})";
				if (mg.Value == "yy")
					return "(?'yy'\\d{1,4})";
				if (mg.Value == "yyyy")
					return "(?'yyyy'\\d{1,4})";
				return String.Empty;
			});
			// The pattern is not anchored, so the first match anywhere in the text is used.
			MatchCollection mc = Regex.Matches(value, sPattern);
			if (mc.Count > 0)
			{
				// Parts missing from the format default to today's day, month or year; a matched
				// ddd weekday is not used.
				String sDate, sMonth, sYear;
				DateTime dt = DateTime.Now;
				sDate = Convert.ToString(dt.Day);
				sMonth = Convert.ToString(dt.Month);
				sYear = Convert.ToString(dt.Year);
				GroupCollection mgs = mc[0].Groups;
				if (mgs["dd"].Success)
					sDate = mgs["dd"].Value;
				if (mgs["mm"].Success)
					sMonth = mgs["mm"].Value;
				else if (mgs["mmm"].Success)
					sMonth = mmm2mm[mgs["mmm"].Value];
				if (mgs["yyyy"].Success)
					sYear = mgs["yyyy"].Value;
				else if (mgs["yy"].Success)
					sYear = mgs["yy"].Value;
				else if (mgs["y"].Success)
					sYear = mgs["y"].Value;
				// A one-digit year is padded to two digits before the century is added; three- and
				// four-digit years are taken as written.
				switch (sYear.Length)
				{
					case 1:
						sYear = CenturyToYear("0" + sYear, century);
						break;
					case 2:
						sYear = CenturyToYear(sYear, century);
						break;
				}
				try
				{
					// An impossible date, such as day 31 in February, makes the constructor throw,
					// and the method then returns null.
					return new DateTime(Convert.ToInt32(sYear), Convert.ToInt32(sMonth), Convert.ToInt32(sDate));
				}
				catch (Exception) { }
			}
			return null;
		}
		/// <summary>
		/// Longer tokens come first in the alternation, so "ddd" is not read as "dd" plus a stray
		/// "d", and "yyyy" is not read as two "yy".
		/// </summary>
		private static Regex FormatPattern = new Regex("ddd|dd|mmm|mm|yyyy|yy|y");
		private static Regex FormatRegexPattern = new Regex(@"\\|\||\^|\$|\.|\?|\+|\*|\(|\)|\{|\}|\[|\]");

		/// <summary>
		/// Literal text in the format is copied unchanged. For ddd, Sunday (DayOfWeek 0) gives (0 +
		/// 6) % 7 + 1 = 7, so "07" is looked up in ddd2dd and becomes "Sun".
		/// </summary>
		private static string DateToFormat(DateTime dt, string format)
		{
			return FormatPattern.Replace(format, m =>
			{
				Group mg = m.Groups[0];
				if (mg.Value == "dd")
					return String.Format("{0:d2}", dt.Day);
				if (mg.Value == "ddd")
				{
					String day = String.Format("{0:d2}", ((int)dt.DayOfWeek + 6) % 7 + 1);
					KeyValuePair<String, String> dayName = ddd2dd.First(e => e.Value == day);
					return dayName.Key;
				}
				if (mg.Value == "mm")
					return String.Format("{0:d2}", dt.Month);
				if (mg.Value == "mmm")
				{
					String month = String.Format("{0:d2}", dt.Month);
					KeyValuePair<String, String> monthName = mmm2mm.First(e => e.Value == month);
					return monthName.Key;
				}
				if (mg.Value == "y")
					return String.Format("{0}", dt.Year);
				if (mg.Value == "yy")
					return String.Format("{0:d2}", dt.Year % 100);
				if (mg.Value == "yyyy")
					return String.Format("{0:d4}", dt.Year);
				return String.Empty;
			});
		}
		/// <summary>
		/// Turns a two-digit year string into a full year string by the rule that century names;
		/// any other character throws ArgumentException.
		/// </summary>
		private static string CenturyToYear(string value, char century)
		{
			switch (century)
			{
				case 'C':	//		Current Century
				{
					DateTime dt = DateTime.Now;
					int iNow = dt.Year;
					int iCentury = ((iNow / 100) * 100) + Convert.ToInt32(value);
					// With the year 2026, "80" gives 2080, which is more than 50 years ahead, so it
					// is moved a century back to 1980.
					return String.Format("{0}", (Math.Abs(iCentury - iNow) <= 50 ? iCentury : iCentury - Math.Sign(iCentury - iNow) * 100));
				}
				// With a current year of 2026, "30" gives 2030, and "10", being below 26, gives
				// 2110.
				case 'F':	//		Future Century
					{
						DateTime today = DateTime.Now;
						int thisYear = today.Year;
						return String.Format("{0}{1}", (Convert.ToInt32(value) >= thisYear % 100 ? thisYear / 100 : (thisYear / 100) + 1), value);
					}
				// With a current year of 2026, "10" gives 2010, and "30", being above 26, gives
				// 1930.
				case 'P':	//		Past Century
					{
						DateTime today = DateTime.Now;
						int thisYear = today.Year;
						return String.Format("{0}{1}", (Convert.ToInt32(value) <= thisYear % 100 ? thisYear / 100 : (thisYear / 100) - 1), value);
					}
				case 'R':	//		Real Year
					int year = DateTime.Now.Year;
					return String.Format("{0}{1}", year / 100, value);
				default:
					throw new ArgumentException("Bad century value!", "century");
			}
		}

		/// <summary>
		/// The first four DbDate characters order the parts as D, M or Y, and the character after Y
		/// counts the year digits. The fifth character is the separator, and "C1" in characters six
		/// and seven shifts the year by 1911. "DMY4-" gives the pattern
		/// (?'D'\d{1,2})-(?'M'\d{1,2})-(?'Y'[-+]?\d{1,4}).
		/// </summary>
		private static DateTime? DbDateToDate(string value, string dbDate, char century)
		{
			//	get date separator
			//	null, '0'			-> no separator
			//	'A'-'z'				-> itself
			//	'.'					-> period
			String sSeparator = "/";
			if (dbDate.Length > 4)
			{
				switch (dbDate[4])
				{
					case '0':
						sSeparator = String.Empty;
						break;
					case '.':
						// A period must be escaped to match itself; any other separator character
						// goes into the pattern as written.
						sSeparator = @"\.";
						break;
					default:
						sSeparator = Convert.ToString(dbDate[4]);
						break;
				}
			}
			bool isC1 = dbDate.Length >= 7 && dbDate.Substring(5, 2) == "C1";
			//	create regx pattern
			StringBuilder sbPattern = new StringBuilder();
			//	process date format pattern - DMY (day-month-year format)
			for (int n = 0; n < dbDate.Length && n < 4; n++)
			{
				if (n > 0)
					sbPattern.Append(sSeparator);
				switch (dbDate[n])
				{
					case 'D':
						sbPattern.Append(@"(?'D'\d{1,2})");
						break;
					case 'M':
						sbPattern.Append(@"(?'M'\d{1,2})");
						break;
					case 'Y':
						sbPattern.Append(@"(?'Y'[-+]?\d{1,4})");
						// Skips the digit after Y, which is read only when formatting.
						n++;
						break;
				}
			}
			MatchCollection mc = Regex.Matches(value, sbPattern.ToString());
			if (mc.Count > 0)
			{
				String sDate, sMonth, sYear;
				DateTime dt = DateTime.Now;
				sDate = Convert.ToString(dt.Day);
				sMonth = Convert.ToString(dt.Month);
				sYear = Convert.ToString(dt.Year);
				GroupCollection mgs = mc[0].Groups;
				if (mgs["D"].Success)
					sDate = mgs["D"].Value;
				if (mgs["M"].Success)
					sMonth = mgs["M"].Value;
				if (mgs["Y"].Success)
					sYear = mgs["Y"].Value;
				if (isC1)
				{
					// C1 adds 1911 to the parsed year whatever its length, so "113" becomes 2024,
					// and no century rule is applied.
					sYear = Convert.ToString(Convert.ToInt32(sYear) + 1911);
				}
				else
				{
					switch (sYear.Length)
					{
						case 1:
							sYear = CenturyToYear("0" + sYear, century);
							break;
						case 2:
							sYear = CenturyToYear(sYear, century);
							break;
					}
				}
				try
				{
					return new DateTime(Convert.ToInt32(sYear), Convert.ToInt32(sMonth), Convert.ToInt32(sDate));
				}
				catch (Exception) { }
			}
			return null;
		}
		private static string DateToDbDate(DateTime dt, string dbDate)
		{
			//	get date seprator
			String sSeparator = dbDate.Length > 4 ? (dbDate[4] == '0' ? String.Empty : Convert.ToString(dbDate[4])) : "/";
			bool isC1 = dbDate.Length >= 7 && dbDate.Substring(5, 2) == "C1";
			int base1911 = isC1 == true ? 1911 : 0;

			//	process date format pattern (day-month-year)
			StringBuilder sbValue = new StringBuilder();
			for (int n = 0; n < dbDate.Length && n < 4; n++)
			{
				if (n > 0)
					sbValue.Append(sSeparator);
				switch (dbDate[n])
				{
					case 'D':
						sbValue.Append(String.Format("{0:d2}", dt.Day));
						break;
					case 'M':
						sbValue.Append(String.Format("{0:d2}", dt.Month));
						break;
					case 'Y':
						{
							int year = dt.Year - base1911;
							n++;
							// The digit after Y picks the width: 2 writes the year modulo 100, 3
							// and 4 pad to that many digits, and a Y at the end counts as 4. Any
							// other character writes no year. For day 5, month 3 and year 2024,
							// "DMY2-" gives "05-03-24", and "Y3MD/C1" gives "113/03/05".
							char nextChar = n < dbDate.Length ? dbDate[n] : '4';
							switch (nextChar)
							{
								case '2':
									sbValue.Append(String.Format("{0:d2}", year % 100));
									break;
								case '3':
									sbValue.Append(String.Format("{0:d3}", year));
									break;
								case '4':
									sbValue.Append(String.Format("{0:d4}", year));
									break;
							}
						}
						break;
				}
			}
			return sbValue.ToString();
		}

		#endregion

		#region Convert Dictionary

		/// <summary>
		/// Used both ways: parsing looks up a matched month name, and formatting searches for the
		/// entry whose value is the two-digit month.
		/// </summary>
		private static readonly Dictionary<String, String> mmm2mm = new Dictionary<String, String>()
			{
				{"Jan", "01"}, {"Feb", "02"}, {"Mar", "03"}, {"Apr", "04"}, {"May", "05"}, {"Jun", "06"},
				{"Jul", "07"}, {"Aug", "08"}, {"Sep", "09"}, {"Oct", "10"}, {"Nov", "11"}, {"Dec", "12"}
			};

		/// <summary>
		/// Only formatting reads this table, by searching for the entry that holds the computed
		/// weekday number.
		/// </summary>
		private static readonly Dictionary<String, String> ddd2dd = new Dictionary<String, String>()
			{
				{"Mon", "01"}, {"Tue", "02"}, {"Wed", "03"}, {"Thu", "04"}, {"Fri", "05"}, {"Sat", "06"}, {"Sun", "07"}
			};

		#endregion
	}
}
