/*
 * Runs one scene from the command line. It checks that scenes has a method of that name and opens
 * the scene with the sign-in id and owner ids. Each stdin line that is neither blank nor a #
 * comment then goes to exec, and any result is printed.
 */
using System;
using System.Linq;

// dotnet run --project example -- <scene> <loginid> <owner> [<owner>…], then one action a line on stdin
public static class program
{
    public static int Main(string[] args)
    {
        if (args.Length < 3 || typeof(scenes).GetMethod(args[0]) == null)
        {
            Console.Error.WriteLine("usage: example <scan|reservation|users|stats|tools|tvas> <loginid> <owner> [<owner>...]");
            return 2;
        }
        scene s = scene.open(args[0], int.Parse(args[1]), args.Skip(2).Select(int.Parse).ToArray());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.StartsWith("#"))
                continue;
            string output = s.exec(line);
            if (output != null)
                Console.WriteLine(output);
        }
        return 0;
    }
}
