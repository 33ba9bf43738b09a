// The start: a world per name given (none: one world, "player"), scene 0 in each, then one console
// line at a time from standard input until it ends.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        var session = new Session(args.Length > 0 ? args : new[] { "player" }, Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected && line.Trim().Length > 0 && !line.TrimStart().StartsWith("#")) Console.WriteLine("> " + line);
            session.Run(line);
        }
    }
}
