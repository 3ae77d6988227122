// Stand-in for a Synology NAS's DSM web API and WebDAV server: serves a local folder as the NAS.
// dotnet run --project stubs/NasStandIn -- --root <folder> --user <name> --password <pw> [--otp <code>]
using NasStandIn;

string Argument(string name) => args.SkipWhile(arg => arg != name).Skip(1).FirstOrDefault()
    ?? throw new ArgumentException($"Missing {name}. Usage: --root <folder> --user <name> --password <pw> [--otp <code>]");

var otp = args.Contains("--otp") ? Argument("--otp") : null;
await StandIn.Build(new StandInOptions(Argument("--root"), Argument("--user"), Argument("--password"), otp)).RunAsync();
