// Stands in for Android starting the app from the launcher or a notification: usage
//   AndroidHost [--compet <id>] [--data <dir>] [--locale fr_FR] [--tz Europe/Paris]
// A shared --data folder lets several launches share one install.
using System;
using Stubs.Host;

string compet = null, data = null, locale = null, timeZone = null;
for (int i = 0; i < args.Length; i += 2)
{
	var value = i + 1 < args.Length ? args[i + 1] : null;
	switch (value == null ? null : args[i])
	{
		case "--compet": compet = value; break;
		case "--data": data = value; break;
		case "--locale": locale = value; break;
		case "--tz": timeZone = value; break;
		default: Console.Error.WriteLine("usage: AndroidHost [--compet <id>] [--data <dir>] [--locale fr_FR] [--tz Europe/Paris]"); return 2;
	}
}
AndroidHostRunner.Setup(data, locale, timeZone);
AndroidHostRunner.Launch<RalreRel.Droid.MainActivity>(compet);
Console.Write(AndroidHostRunner.DescribeScreen());
return 0;
