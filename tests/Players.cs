// Drives play's worlds as the players do: console lines in, screens and logs out.
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Players
{
    readonly StringWriter output = new StringWriter();

    protected Session Start(params string[] names)
    {
        var s = new Session(names, output);
        s.Run("wait 0.1");
        return s;
    }

    /// <summary>Runs one line and returns what it printed.</summary>
    protected string Screen(Session s, string line)
    {
        int at = output.GetStringBuilder().Length;
        s.Run(line);
        return output.ToString().Substring(at);
    }

    /// <summary>Runs lines separated by ';', each of which the console must understand.</summary>
    protected void Play(Session s, string lines)
    {
        foreach (var line in lines.Split(';')) Assert.DoesNotMatch(@"(?m)^\? ", Screen(s, line));
    }

    protected static T In<T>(Session s, string name, Func<T> read)
    {
        T value = default;
        s[name].Run(() => value = read());
        return value;
    }

    protected static void Do(Session s, string name, Action act) => In(s, name, () => { act(); return 0; });

    /// <summary>Bob, a Mechanic, makes the room and is the master; Alice, a Defender, joins; both in the game.</summary>
    protected Session Game()
    {
        var s = Start("alice", "bob");
        Play(s, "alice type NameInput Alice; bob type NameInput Bob; bob click LobbyButton; bob click MechanicButton; wait 0.1");
        Play(s, "alice click LobbyButton; alice click DefenderButton; wait 4");
        return s;
    }
}
