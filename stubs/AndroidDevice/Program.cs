// Stand-in for an Android phone with the app installed: boots the app as Android does and hands
// the device's screen and input to the console. Not a device or emulator.
//   dotnet run --project stubs/AndroidDevice -- --data <device folder> [--api <level>]
using System.Reflection;
using DeviceStandIn;

string data = Option("--data") ?? throw new ArgumentException("--data <device folder> is required");
int api = int.Parse(Option("--api") ?? "34");

Phone.Boot(Assembly.Load("CollegeLiveApp"), data, api);
Phone.Do("show");
Console.WriteLine("commands: " + Phone.Help);
for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
{
    Phone.Do(line);
}

string Option(string name)
{
    int at = Array.IndexOf(args, name);
    return at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
}
