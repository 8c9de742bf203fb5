// Stand-in for the phone platform (Android or iOS with Xamarin.Forms' renderers), which can't run
// here: a console phone that starts the app's own App class, prints its current screen as text and
// takes typed taps. Start it beside the server stand-in:
//   dotnet run --project stubs/Phone -- --server http://127.0.0.1:5080/ [--store FILE] [--photo FILE]
// Commands: type N TEXT, tap N, pick N I, date N yyyy-MM-dd, time N HH:mm, tab N, back,
// answer TEXT, quit.
using PririDor;
using PririDor.Phone;
using Xamarin.Forms;

string Option(string name, string fallback)
{
    var at = Array.IndexOf(args, name);
    return at >= 0 && at + 1 < args.Length ? args[at + 1] : fallback;
}

PhoneHost.Start(Option("--server", null), Option("--store", "priridor.properties.json"), Option("--photo", null));
void Settle()
{
    if (!PhoneHost.Loop.RunUntilIdle(Screen.WaitsOnPerson))
        Console.WriteLine("(the app is still busy)");
}

new App();
Settle();
while (true)
{
    Console.WriteLine();
    Console.WriteLine(Screen.Draw());
    Console.Write("> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() == "quit")
        break;
    try
    {
        var refusal = Screen.Do(line);
        if (refusal != null)
            Console.WriteLine(refusal);
    }
    catch (Exception error)
    {
        Console.WriteLine($"the app failed: {error.Message}");
    }
    Settle();
}
var saving = Application.Current.SavePropertiesAsync();
PhoneHost.Loop.RunUntilIdle(() => saving.IsCompleted);
