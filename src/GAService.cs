/*
 * Holds one lazily created instance. Its tracker stays null until Initialize runs with a context,
 * so GATracker can be used only after that call.
 */
using Android.Content;
using Android.Gms.Analytics;

namespace MivaTec
{
	/// <summary>
	/// The app's analytics: one tracker, started by MainActivity.OnCreate.
	/// </summary>
	public class GAService
	{
		static GAService instance;

		public Tracker GATracker { get; private set; }

		GAService ()
		{
		}

		public static GAService GetGASInstance ()
		{
			if (instance == null) {
				instance = new GAService ();
			}
			return instance;
		}

		public void Initialize (Context context)
		{
			GATracker = GoogleAnalytics.GetInstance (context).NewTracker ("YOUR_GA_TRACKING_ID");
		}
	}
}
