// The headless phone that stands in for an Android device: it loads MivaTec, launches its
// MainLauncher activity, reads the commands of README.md on stdin, one a line, and
// prints the screen for `screen` and `expect`. `--data DIR` keeps the phone's data folder.
using System;
using StandIn;

namespace PhoneProgram
{
	static class Program
	{
		static int Main (string [] args)
		{
			string data = args.Length > 1 && args [0] == "--data" ? args [1] : null;
			using (var phone = new Phone (typeof (MivaTec.MainActivity).Assembly, data)) {
				Console.Out.Flush ();
				string line;
				bool launched = false;
				while ((line = Console.ReadLine ()) != null) {
					if (!launched && line.Trim () != "offline" && line.Trim () != "online") {
						phone.Launch ();
						launched = true;
					}
					try {
						Console.Write (phone.Run (line));
					} catch (Exception e) {
						Console.WriteLine ("error: " + e.Message);
					}
				}
				if (!launched)
					phone.Launch ();
			}
			return 0;
		}
	}
}
