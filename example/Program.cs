using System;

/// <summary>
/// The console start: builds the story scene, or the quiz scene with the argument "quiz", then plays
/// it from the commands on standard input until the input ends or the game quits.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "quiz")
            Scenes.BuildQuiz();
        else
            Scenes.BuildStory();

        var host = new Host(Console.Out);
        Console.WriteLine(Host.Usage);
        host.Run(Console.In);
    }
}
