using System;
using System.IO;
using UnityEngine;

// The start: does the engine's part for the snake game (builds the main scene, runs the frame loop with the console).
public static class Program
{
    // Player [--script FILE] [--port N] [--prefs FILE] [--data DIR] [--echo]
    public static int Main(string[] args)
    {
        string script = null, prefs = null, data = null;
        int port = 8480;
        bool echo = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--script": script = args[++i]; break;
                case "--port": port = int.Parse(args[++i]); break;
                case "--prefs": prefs = args[++i]; break;
                case "--data": data = args[++i]; break;
                case "--echo": echo = true; break;
            }
        }

        SnakeScene.Build(port, data, prefs);
        TextReader input = script != null ? new StreamReader(script) : Console.In;
        EngineHost.RunConsole(input, echo || script != null);
        SnakeScene.Stop();
        return 0;
    }
}
