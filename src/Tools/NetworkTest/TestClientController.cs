/*
 * Spawns simulated network clients for load testing, configured from the command line and editable
 * through an on-screen form. Start reads --terrorId, --fightIndex, --count and --delay. It quits
 * when the count is not positive or the delay is negative, and otherwise calls Run. Run either
 * creates every client at once (delay 0) or leaves Update to create one client per delay interval,
 * and Update also ticks every created client each frame. The _runningClients counter both names
 * new clients and bounds the timed spawning, and the GUI button resets it before running again.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using Newtonsoft.Json;
using ServerSide;
using UnityEngine;
using UnityEngine.Networking;

namespace Tools.NetworkTest
{
	public partial class TestClientController : MonoBehaviour
	{
		/// <summary>
		/// Matches the signature of int.TryParse and float.TryParse, so one generic GetValue serves
		/// both field types.
		/// </summary>
		private delegate bool Parser<T>(string s, out T output);
		private Vector2 _elementSize;
		private JsonSerializer _serializer;
		private List<TestClient> _clients;
		private float _delay;
		private float _timer;
		private int _terrorId;
		private int _fightIndex;
		private int _count;
		private int _runningClients;
		private bool _isRunning;

		public TestClientController()
		{
			_elementSize = new Vector2(200f, 30f);
			_serializer = new JsonSerializer();
			_clients = new List<TestClient>();
			// A negative delay means no --delay was given, and Start then quits, so the delay
			// argument is effectively required.
			_delay = -1.0f;
			// A negative terror id runs clients without a friend client, which the form labels as
			// pvp.
			_terrorId = -1;
			_count = 1;
		}

		public void Start()
		{
			Singleton<DoOnMainThread>.Instance.Init();
			NetworkTransport.Init();

			Application.targetFrameRate = 30;
			List<string> commandLineArgs = Utils.ListOfStringsFromCommandLine();
			string value = string.Empty;
			if (Utils.GetArgument(commandLineArgs, "--terrorId", ref value))
			{
				_terrorId = int.Parse(value);
			}

			if (Utils.GetArgument(commandLineArgs, "--fightIndex", ref value))
			{
				_fightIndex = int.Parse(value);
			}

			if (Utils.GetArgument(commandLineArgs, "--count", ref value))
			{
				_count = int.Parse(value);
			}

			if (Utils.GetArgument(commandLineArgs, "--delay", ref value))
			{
				_delay = int.Parse(value);
			}

			if (_count <= 0 || _delay < 0)
			{
				Application.Quit();
				return;
			}

			Run();
		}

		private void Run()
		{
			_isRunning = true;
			// With a positive delay, spawning is left to Update; the timer starts at 0, so the
			// first client is created on the next Update.
			if (_delay > 0)
			{
				_timer = 0;
				return;
			}

			for (int i = 0; i < _count; i++)
			{
				RunClient();
			}
		}

		public void OnDestroy()
		{
			foreach (TestClient client in _clients)
			{
				client.Stop();
			}
		}

		public void OnGUI()
		{
			_count = GetValue("Client count ", _count, 0);
			_delay = GetValue("Running delay ", _delay, 1);
			_terrorId = GetValue("Terror id (-1 for pvp) ", _terrorId, 2);

			if (GUI.Button(GetPosition(3, 0), "Start clients"))
			{
				_runningClients = 0;
				Run();
			}
		}

		private int GetValue(string text, int value, int line)
		{
			return GetValue(text, value, line, int.TryParse);
		}

		private float GetValue(string text, float value, int line)
		{
			return GetValue(text, value, line, float.TryParse);
		}

		private T GetValue<T>(string text, T value, int line, Parser<T> parser)
		{
			GUI.Label(GetPosition(line, 0), text);
			// The text field is redrawn from the current value each frame, and input that fails to
			// parse leaves the value unchanged.
			string str = GUI.TextField(GetPosition(line, 1), value.ToString());
			T output;
			if (parser(str, out output))
			{
				return output;
			}

			return value;
		}

		private Rect GetPosition(int line, int column)
		{
			return GetRect(10f + column * _elementSize.x, _elementSize.y * line, _elementSize);
		}

		private void Update()
		{
			if (!_isRunning)
			{
				return;
			}

			for (int i = 0; i < _clients.Count; i++)
			{
				if (_clients[i] != null)
				{
					_clients[i].Update();
				}
			}

			// Timed spawning stops once _runningClients reaches _count. A terror run creates two
			// clients per RunClient, so count 4 yields two pairs here, while the loop in Run calls
			// RunClient count times.
			if (_delay <= 0 || _runningClients >= _count)
			{
				return;
			}

			_timer -= ServerSide.Time.GameTime.DeltaTime;
			if (_timer > 0)
			{
				return;
			}

			RunClient();
			_timer = _delay;
		}

		private void RunClient()
		{
			// The friend client is created first, so with terrorId 5 and _runningClients 0 the
			// friend is test-client-0 and the main client is test-client-1.
			TestClient friendClient = _terrorId < 0 ? null : CreateClient();
			TestClient client = CreateClient();
			client.Run(_terrorId, _fightIndex, friendClient);
		}

		private TestClient CreateClient()
		{
			TestClient client = new TestClient("test-client-" + _runningClients);
			_clients.Add(client);
			_runningClients++;
			return client;
		}

		private Rect GetRect(float x, float y, Vector2 size)
		{
			return new Rect(new Vector2(x, y), size);
		}
	}
}
