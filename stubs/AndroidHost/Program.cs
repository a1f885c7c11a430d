// Stands in for Android starting the app from the launcher or a notification: usage
//   AndroidHost [--compet <id>] [--data <dir>] [--locale fr_FR] [--tz Europe/Paris]
// A shared --data folder lets several launches share one install.
using System;
using Stubs.Host;

string compet = null, data = null, locale = null, timeZone = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
	switch (args[i])
	{
		case "--compet": compet = args[i + 1]; break;
		case "--data": data = args[i + 1]; break;
		case "--locale": locale = args[i + 1]; break;
		case "--tz": timeZone = args[i + 1]; break;
		default: Console.Error.WriteLine("usage: AndroidHost [--compet <id>] [--data <dir>] [--locale fr_FR] [--tz Europe/Paris]"); return 2;
	}
}
AndroidHostRunner.Setup(data, locale, timeZone);
AndroidHostRunner.Launch<RalreRel.Droid.MainActivity>(compet);
Console.Write(AndroidHostRunner.DescribeScreen());
return 0;
