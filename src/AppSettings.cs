/*
 * Holds settings as settable auto-properties with initializer defaults; the three string defaults
 * come from Module1.SERT calls rather than literals.
 */
namespace Obsalin
{
	public class AppSettings
	{
		public string PhoneFormat { get; set; } = global::Module1.SERT("", 2033303789);

		public string FilterPhoneInitial { get; set; } = global::Module1.SERT("Ӻ", 1867515081);

		public bool IsSaveOnlyHasPhone { get; set; } = false;

		/// <summary>
		/// Each Min/Max pair defaults to 1 and 5, and nothing here keeps Min at or below Max.
		/// </summary>
		public int IntervalListMin { get; set; } = 1;

		public int IntervalListMax { get; set; } = 5;

		public int IntervalNextPageMin { get; set; } = 1;

		public int IntervalNextPageMax { get; set; } = 5;

		public int IntervalDetailMin { get; set; } = 1;

		public int IntervalDetailMax { get; set; } = 5;

		public string FilterUrls { get; set; } = global::Module1.SERT("", 1270564740);
	}
}
