// The start: the game around the plug-in, played by typed commands, one a line. The plug-in's log comes out as it
// goes; each command then says what it did.
using System;
using System.Globalization;
using System.IO;
using Example;

// Also the reply to any command that no case in Run matches, such as one with the wrong number of
// words.
const string Help = "commands: mission | hub | kill enemy|melee|boss NAME|abomination|ally | health X | wait SECONDS | screen FILE.png"
    + " | rewards [inprogress] | stats | mouse X Y | click | key f8 | show | quit";

using var world = new World();
Console.WriteLine(Help);
// Runs until input ends, when ReadLine gives null, or until a line's first word is quit; blank
// lines are skipped.
for (string? line; (line = Console.ReadLine()) != null;)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    if (words[0] == "quit") break;
    // Only a bad number (FormatException from float.Parse) or an unreadable screen file
    // (IOException) is printed, and the loop goes on; any other exception ends the program.
    try { Console.WriteLine(Run(words)); }
    catch (Exception e) when (e is FormatException or IOException) { Console.WriteLine(e.Message); }
}

string Run(string[] words)
{
    // Parses with the invariant culture, so "0.5" reads the same on any machine. A bad number
    // throws before the World call it feeds, so the world is left unchanged.
    float Number(int n) => float.Parse(words[n], CultureInfo.InvariantCulture);
    // The word count is matched too, so "health" without a value, or "kill" alone, gets the help
    // text.
    switch (words[0], words.Length)
    {
        case ("mission", 1): world.Mission(); return "> a mission level";
        case ("hub", 1): world.Hub(); return "> the hub";
        case ("kill", >= 2) when words[1] is "enemy" or "melee" or "boss" or "abomination" or "ally":
            // The name is every word after the kind, joined: "kill boss Big Rat" gives "Big Rat",
            // and "kill enemy" gives an empty name.
            world.Kill(words[1], string.Join(' ', words[2..]));
            return $"> killed: {string.Join(' ', words[1..])}";
        case ("health", 2): world.Health(Number(1)); return $"> health {Number(1)}";
        // World.Wait rounds to whole 1/30 s frames: "wait 1" runs 30 of them and "wait 0.01" runs
        // none.
        case ("wait", 2): return $"> {world.Wait(Number(1))} frames";
        case ("screen", 2): return world.ShowPicture(words[1]) ? $"> the screen shows {words[1]}" : $"> {words[1]} is not a picture";
        case ("rewards", 1): world.OpenRewards(); return "> reward screen open (mission over)";
        case ("rewards", 2) when words[1] == "inprogress": world.OpenRewards(inProgress: true); return "> reward screen open (mission in progress)";
        case ("stats", 1): world.OpenStats(); return "> stats screen open";
        case ("mouse", 3): world.Mouse(Number(1), Number(2)); return $"> pointer at {Number(1)},{Number(2)} (from the next wait)";
        case ("click", 1): world.Click(); return "> click (on the next wait's first frame)";
        case ("key", 2) when words[1] == "f8": world.Key(); return "> F8 (on the next wait's first frame)";
        case ("show", 1): return string.Join(Environment.NewLine, world.Show()) is { Length: > 0 } shown ? shown : "> no window open";
        default: return Help;
    }
}
