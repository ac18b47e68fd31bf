// Stand-in for Xamarin Insights (namespace Xamarin), crash reporting: plain, it keeps the API key and
// reports nothing.
using Android.Content;

namespace Xamarin
{
	public static class Insights
	{
		internal static string ApiKey { get; private set; }

		public static void Initialize (string apiKey, Context context) { ApiKey = apiKey; }
	}
}
