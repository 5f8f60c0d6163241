using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using PureMVC.Interfaces;
using RalleriaHost;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ralleria.Tests
{
	/// <summary>
	/// One run of the program, started the way the host starts it, in a fresh data folder; online
	/// with the server stand-in on a free loopback port, or offline with API_BASE_URL pointing at a
	/// loopback port where nothing listens.
	/// </summary>
	public sealed class AppRun : IDisposable
	{
		/// <summary>Paths of the message box's buttons and caption in the UI tree.</summary>
		public const string MessageBoxButtons = "MessageBoxView/BackPanel/TopSection/ButtonArea/";
		public const string OkButton = MessageBoxButtons + "OKButton";
		public const string YesButton = MessageBoxButtons + "YesButton";
		public const string NoButton = MessageBoxButtons + "NoButton";
		public const string Caption = "MessageBoxView/BackPanel/TopSection/CaptionSection/Caption text=";
		/// <summary>How the tree shows the open web page, and a script the app ran on it.</summary>
		public const string WebPage = "UniWebView web page url=";
		public const string Script = "\n  script: ";

		public readonly string ServerUrl;
		private readonly Process _Server;
		private readonly string _DataRoot;

		public AppRun(bool aOnline = false, string aDataRoot = null, params string[] aServerArgs)
		{
			_DataRoot = aDataRoot ?? Path.Combine(Path.GetTempPath(), "ralleria-test-" + Guid.NewGuid().ToString("N"));
			Host.DataRoot = _DataRoot;
			// A new program has no singletons yet.
			typeof(WebApiProxy).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(alsanex.ralleria.utilities.input.InputController).GetField("_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			ServerUrl = "http://127.0.0.1:" + FreePort();
			if (aOnline)
			{
				_Server = StartServer(ServerUrl, aServerArgs);
			}
			Environment.SetEnvironmentVariable("API_BASE_URL", ServerUrl);
			Main = AppStart.Start();
		}

		public MainBehaviour Main { get; private set; }

		public IFacade Facade { get { return Main.Facade; } }

		public T Proxy<T>(string aName) where T : class
		{
			return Facade == null ? null : Facade.RetrieveProxy(aName) as T;
		}

		public AppStateVOState State
		{
			get { return new AppStateVOState(Proxy<ApplicationStateProxy>(ApplicationStateProxy.NAME)); }
		}

		/// <summary>Runs frames (with real time for the web calls) until the condition holds.</summary>
		public void RunUntil(Func<bool> aCondition, string aWhat, int aTimeoutMs = 30000)
		{
			Stopwatch theClock = Stopwatch.StartNew();
			while (!aCondition())
			{
				if (theClock.ElapsedMilliseconds > aTimeoutMs)
				{
					throw new TimeoutException("Not reached: " + aWhat + "\n" + Host.Tree());
				}
				Host.RunFrame();
				Thread.Sleep(2);
			}
		}

		/// <summary>Runs frames for about that much game time, then a little real time.</summary>
		public void Run(float aSeconds)
		{
			int theFrames = (int)(aSeconds / Host.FrameStep) + 1;
			for (int i = 0; i < theFrames; i++)
			{
				Host.RunFrame();
				Thread.Sleep(2);
			}
		}

		public void WaitForHome()
		{
			RunUntil(() => State.Is(ApplicationState.Home) && Proxy<ProductDataProxy>(ProductDataProxy.NAME).isComplete, "Home with the product data");
		}

		/// <summary>Home, with the first start's welcome box answered "OK".</summary>
		public void WaitForHomePastWelcome()
		{
			WaitForHome();
			Click("WelcomeMessageBoxView/BackPanel/TopSection/ButtonArea/NoButton");
		}

		public string Click(string aPath)
		{
			string theResult = Host.Click(aPath);
			Xunit.Assert.StartsWith("clicked", theResult);
			Run(1f);
			return theResult;
		}

		public void Type(string aPath, string aText)
		{
			Xunit.Assert.StartsWith("typed", Host.Type(aPath, aText));
			Host.RunFrame();
		}

		/// <summary>Drags a finger over the object (Host.Drag, points from its centre), then runs ~1 s of frames.</summary>
		public void Drag(string aPath, float aX1, float aY1, float aX2, float aY2)
		{
			Xunit.Assert.StartsWith("dragged", Host.Drag(aPath, new Vector2(aX1, aY1), new Vector2(aX2, aY2)));
			Run(1f);
		}

		/// <summary>Taps the screen at that offset from the object's centre through the touch input (Host.Touch), then runs ~1 s of frames.</summary>
		public void Touch(string aPath, float aX, float aY)
		{
			Xunit.Assert.StartsWith("touched", Host.Touch(aPath, new Vector2(aX, aY)));
			Run(1f);
		}

		/// <summary>
		/// Swipes a finger across the middle of the screen with the host's swipe command, right to left (a carousel's
		/// next bike or part) or, with a negative count, left to right, that many times.
		/// </summary>
		public void Swipe(int aSteps)
		{
			for (int i = 0; i < Math.Abs(aSteps); i++)
			{
				Xunit.Assert.StartsWith("swiped", Command(aSteps > 0 ? "swipe UI 300 0 -300 0" : "swipe UI -300 0 300 0"));
			}
		}

		/// <summary>Runs a screen-and-touch command line as the host reads it, then ~1 s of frames; returns what it printed.</summary>
		public string Command(string aLine)
		{
			string theResult = Host.Execute(aLine);
			Run(1f);
			return theResult;
		}

		public string Tree { get { return Host.Tree(); } }

		/// <summary>From now on, keeps every notification with one of these names, in order.</summary>
		public System.Collections.Generic.List<INotification> Record(params string[] aNames)
		{
			NoteRecorder theRecorder = new NoteRecorder(aNames);
			Facade.RegisterMediator(theRecorder);
			return theRecorder.Notes;
		}

		private sealed class NoteRecorder : PureMVC.Patterns.Mediator
		{
			public readonly System.Collections.Generic.List<INotification> Notes = new System.Collections.Generic.List<INotification>();
			private readonly string[] _Names;

			public NoteRecorder(string[] aNames) : base("NoteRecorder" + Guid.NewGuid().ToString("N"))
			{
				_Names = aNames;
			}

			public override System.Collections.Generic.IEnumerable<string> ListNotificationInterests { get { return _Names; } }

			public override void HandleNotification(INotification aNote)
			{
				Notes.Add(aNote);
			}
		}

		/// <summary>The program's data folder (Application.persistentDataPath).</summary>
		public string DataPath { get { return Path.Combine(_DataRoot, "persistent"); } }

		/// <summary>Ends the program and keeps its data folder, for a restart.</summary>
		public string Stop()
		{
			Host.Reset();
			return _DataRoot;
		}

		public void Dispose()
		{
			Host.Reset();
			Environment.SetEnvironmentVariable("API_BASE_URL", null);
			if (_Server != null && !_Server.HasExited)
			{
				_Server.Kill(true);
				_Server.WaitForExit();
			}
			try { Directory.Delete(_DataRoot, true); } catch (IOException) { }
		}

		private static int FreePort()
		{
			TcpListener theListener = new TcpListener(System.Net.IPAddress.Loopback, 0);
			theListener.Start();
			int thePort = ((System.Net.IPEndPoint)theListener.LocalEndpoint).Port;
			theListener.Stop();
			return thePort;
		}

		private static Process StartServer(string aUrl, string[] aArgs)
		{
			// tests/Ralleria.Tests/bin/<configuration>/net10.0/ → the repository root
			DirectoryInfo theOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
			string theConfiguration = theOutput.Parent.Name;
			string theRoot = theOutput.Parent.Parent.Parent.Parent.Parent.FullName;
			string theDll = Path.Combine(theRoot, "stubs", "ApiServer", "bin", theConfiguration, "net10.0", "ApiServer.dll");
			ProcessStartInfo theInfo = new ProcessStartInfo("dotnet");
			theInfo.ArgumentList.Add(theDll);
			theInfo.ArgumentList.Add("--urls");
			theInfo.ArgumentList.Add(aUrl);
			foreach (string theArg in aArgs)
			{
				theInfo.ArgumentList.Add(theArg);
			}
			theInfo.RedirectStandardOutput = true;
			theInfo.RedirectStandardError = true;
			Process theServer = Process.Start(theInfo);
			theServer.OutputDataReceived += (s, e) => { };
			theServer.ErrorDataReceived += (s, e) => { };
			theServer.BeginOutputReadLine();
			theServer.BeginErrorReadLine();
			using (HttpClient theClient = new HttpClient())
			{
				Stopwatch theClock = Stopwatch.StartNew();
				while (theClock.ElapsedMilliseconds < 20000)
				{
					try
					{
						if (theClient.GetAsync(aUrl + "/api/SiteSettings").Result.IsSuccessStatusCode)
						{
							return theServer;
						}
					}
					catch (AggregateException) { }
					Thread.Sleep(100);
				}
			}
			theServer.Kill(true);
			throw new TimeoutException("The server stand-in did not start.");
		}
	}

	/// <summary>The application state, for assertions.</summary>
	public sealed class AppStateVOState
	{
		private readonly ApplicationStateProxy _Proxy;

		public AppStateVOState(ApplicationStateProxy aProxy)
		{
			_Proxy = aProxy;
		}

		public bool Is(ApplicationState aState)
		{
			return _Proxy != null && _Proxy.State.State == aState;
		}

		public override string ToString()
		{
			return _Proxy == null ? "(none)" : _Proxy.State.State + "/" + _Proxy.State.SubState;
		}
	}
}
