// The host: does Unity's part for the app. It starts the app (AppStart), runs frames in real time
// and, between frames, carries out the screen-and-touch commands read from standard input, until
// "quit" or the end of the input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace RalleriaHost
{
	public static class Program
	{
		public static int Main(string[] aArgs)
		{
			BlockingCollection<string> theCommands = new BlockingCollection<string>();
			Thread theReader = new Thread(() =>
			{
				string theLine;
				while ((theLine = Console.ReadLine()) != null)
				{
					theCommands.Add(theLine);
				}
				theCommands.CompleteAdding();
			});
			theReader.IsBackground = true;

			AppStart.Start();
			theReader.Start();

			Stopwatch theClock = Stopwatch.StartNew();
			long theFrames = 0;
			while (true)
			{
				string theCommand;
				while (theCommands.TryTake(out theCommand))
				{
					if (theCommand.Trim() == "quit")
					{
						Host.Reset();
						return 0;
					}
					string theOutput = Host.Execute(theCommand);
					if (!string.IsNullOrEmpty(theOutput))
					{
						Console.WriteLine(theOutput);
					}
				}
				if (theCommands.IsCompleted)
				{
					break;
				}

				Host.RunFrame();
				theFrames++;
				int theWait = (int)(theFrames * Host.FrameStep * 1000 - theClock.ElapsedMilliseconds);
				if (theWait > 0)
				{
					Thread.Sleep(theWait);
				}
			}
			Host.Reset();
			return 0;
		}
	}
}
