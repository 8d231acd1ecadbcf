// The phone console: dotnet run --project example -- DEVICE_FOLDER
// Starts the app's launcher activity on the stand-in phone, prints the screen, then reads one command a line
// (see README) and prints the screen after each.
using System;
using Host;

// With no argument the device folder is "device".
var phone = new Phone(args.Length > 0 ? args[0] : "device", typeof(WellaTor.MainActivity).Assembly);
phone.Start();
Console.Write(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    // At most two pieces, the command word and everything after it, so "text name hello world"
    // gives "text" and "name hello world".
    var words = line.Trim().Split(' ', 2);
    var rest = words.Length > 1 ? words[1] : "";
    var parts = rest.Split(' ');
    Console.WriteLine("> " + line);
    try
    {
        switch (words[0])
        {
            case "": continue;
            case "tap": phone.Tap(rest); break;
            // For that example parts[0] is "name" and the text is the rest after it with leading
            // spaces trimmed, "hello world", with inner spaces kept.
            case "text": phone.Text(parts[0], rest.Substring(parts[0].Length).TrimStart()); break;
            case "input": phone.Input(rest); break;
            case "button": phone.Button(rest); break;
            // A missing number gives IndexOutOfRangeException and a non-number gives
            // FormatException; both are caught below and printed as errors.
            case "row": phone.Row(parts[0], int.Parse(parts[1])); break;
            case "pick": phone.Pick(parts[0], int.Parse(parts[1]), int.Parse(parts[2])); break;
            case "keys": phone.Keys(rest); break;
            // "cancel" passes null, which stands for the user backing out of the scanner or
            // camera.
            case "scan": phone.Scan(rest == "cancel" ? null : rest); break;
            case "photo": phone.Photo(rest == "cancel" ? null : rest); break;
            case "allow": phone.Answer(true); break;
            case "deny": phone.Answer(false); break;
            case "wifi": phone.Wifi(rest == "on"); break;
            case "back": phone.Back(); break;
            case "wait": phone.Wait(); break;
            // continue, as for a blank line, skips printing the screen.
            default: Console.WriteLine("error: unknown command " + words[0]); continue;
        }
    }
    catch (Exception e) when (e is PhoneException || e is Android.Content.Res.Resources.NotFoundException || e is FormatException || e is IndexOutOfRangeException)
    {
        Console.WriteLine("error: " + e.Message);
        continue;
    }
    // Reached only after a command that ran without a caught error.
    Console.Write(phone.Screen());
}
