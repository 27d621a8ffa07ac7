/*
 * Translation hooks return the given text unchanged; any context is ignored.
 */
namespace DMXLIB.I18N
{
	public class T
	{
		public static string _(string text)
		{
			return (text);
		}

		public static string _p(string context, string text)
		{
			return (text);
		}
	}

}
