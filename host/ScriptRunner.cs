/*
 * Reads the host's commands, one a line: frames N, until STAGE [N], click NAME, key KEY,
 * swipe left|right|up|down, touch X Y, pause, resume, console LINE (typed into the debug console),
 * say TEXT, print NAME, quit.
 * Lines starting with # are comments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ScriptRunner
{
	const int DefaultUntilFrames = 3000;
	readonly TextWriter _out;

	public ScriptRunner(TextWriter output)
	{
		_out = output;
	}

	public int Run(TextReader script)
	{
		string line;
		while((line = script.ReadLine()) != null)
		{
			line = line.Trim();
			if(line.Length == 0 || line.StartsWith("#"))
				continue;
			_out.WriteLine("> " + line);
			if(!Execute(line))
				break;
		}
		return 0;
	}

	/// <summary>Runs one command; false when the run must stop.</summary>
	public bool Execute(string line)
	{
		string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		string argument = words.Length > 1 ? words[1].Trim() : "";
		switch(words[0])
		{
			case "frames":
				return Frames(argument.Length > 0 ? int.Parse(argument) : 1);
			case "until":
				return Until(argument);
			case "click":
				return Click(argument);
			case "key":
				EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), argument, true));
				return Frames(2);
			case "swipe":
				return Swipe(argument);
			case "touch":
				string[] xy = argument.Split(' ');
				EngineHost.SetMouse(new Vector2(float.Parse(xy[0]), float.Parse(xy[1])), true);
				Frames(1);
				EngineHost.SetMouse(new Vector2(float.Parse(xy[0]), float.Parse(xy[1])), false);
				return Frames(1);
			case "pause":
				EngineHost.SendApplicationPause(true);
				EngineHost.SendApplicationFocus(false);
				return Frames(1);
			case "resume":
				EngineHost.SendApplicationPause(false);
				EngineHost.SendApplicationFocus(true);
				return Frames(1);
			case "console":
				DebugConsole console = UnityEngine.Object.FindObjectOfType<DebugConsole>();
				if(console == null)
					_out.WriteLine("no debug console");
				else
					console.Execute(argument);
				return Frames(1);
			case "say":
				_out.WriteLine(argument);
				return true;
			case "print":
				Print(argument);
				return true;
			case "quit":
				return false;
			default:
				_out.WriteLine("unknown command: " + words[0]);
				return true;
		}
	}

	bool Frames(int count)
	{
		for(int i = 0; i < count; ++i)
		{
			EngineHost.Frame();
			if(EngineHost.QuitRequested)
			{
				_out.WriteLine("application quit");
				return false;
			}
		}
		return true;
	}

	/// <summary>Runs frames until a stage of that object or type name is active.</summary>
	bool Until(string argument)
	{
		string[] words = argument.Split(' ');
		int max = words.Length > 1 ? int.Parse(words[1]) : DefaultUntilFrames;
		for(int i = 0; i < max; ++i)
		{
			if(FindActiveStage(words[0]) != null)
			{
				_out.WriteLine("stage " + words[0] + " active after " + i + " frames");
				return true;
			}
			if(!Frames(1))
				return false;
		}
		_out.WriteLine("stage " + words[0] + " not active after " + max + " frames");
		return true;
	}

	static AbstractStage FindActiveStage(string name)
	{
		return EngineHost.AllObjects
			.SelectMany(go => go.GetComponents<AbstractStage>())
			.FirstOrDefault(s => s.StageIsActive && (s.name == name || s.GetType().Name == name));
	}

	bool Click(string name)
	{
		GameObject target = FindActive(name);
		if(target == null)
		{
			_out.WriteLine("no active object named " + name);
			return true;
		}
		UICamera.SimulateClick(target);
		return Frames(2);
	}

	/// <summary>A swipe is a press, a move over a few frames and a release.</summary>
	bool Swipe(string direction)
	{
		Vector2 start = new Vector2(Screen.width / 2f, Screen.height / 2f);
		Vector2 delta;
		switch(direction)
		{
			case "left": delta = Vector2.left; break;
			case "right": delta = Vector2.right; break;
			case "up": delta = Vector2.up; break;
			default: delta = Vector2.down; break;
		}
		float length = Screen.height / 3f;
		EngineHost.SetMouse(start, true);
		Frames(1);
		for(int i = 1; i <= 4; ++i)
		{
			EngineHost.SetMouse(start + delta * (length * i / 4f), true);
			Frames(1);
		}
		EngineHost.SetMouse(start + delta * length, false);
		return Frames(2);
	}

	/// <summary>The first active object of that name; "ANCESTOR/NAME" takes one under an object named ANCESTOR.</summary>
	static GameObject FindActive(string name)
	{
		int slash = name.LastIndexOf('/');
		string ancestor = slash < 0 ? "" : name.Substring(0, slash);
		name = name.Substring(slash + 1);
		return EngineHost.AllObjects.FirstOrDefault(go => go != null && go.activeInHierarchy && go.name == name
			&& (ancestor.Length == 0 || HasAncestor(go.transform, ancestor)));
	}

	static bool HasAncestor(Transform t, string name)
	{
		for(t = t.parent; t != null; t = t.parent)
		{
			if(t.name == name)
				return true;
		}
		return false;
	}

	/// <summary>print stages | print NAME (the labels, hidden ones marked, slider values and playing sounds under the object, its stages).</summary>
	void Print(string name)
	{
		if(name == "stages")
		{
			foreach(AbstractStage stage in EngineHost.AllObjects.SelectMany(go => go.GetComponents<AbstractStage>()).Where(s => s.StageIsActive))
				_out.WriteLine("active stage: " + stage.name + " (" + stage.GetType().Name + ")");
			return;
		}
		GameObject target = FindActive(name) ?? EngineHost.AllObjects.FirstOrDefault(go => go != null && go.name == name);
		if(target == null)
		{
			_out.WriteLine("no object named " + name);
			return;
		}
		_out.WriteLine(name + ": " + (target.activeInHierarchy ? "active" : "inactive"));
		_out.WriteLine("  position " + target.transform.position);
		foreach(AbstractStage stage in target.GetComponents<AbstractStage>())
			_out.WriteLine("  stage " + stage.GetType().Name + (stage.StageIsActive ? " active" : " inactive"));
		foreach(UILabel label in target.GetComponentsInChildren<UILabel>(true))
			_out.WriteLine("  label " + label.name + ": " + label.text + (label.gameObject.activeInHierarchy ? "" : " (hidden)"));
		foreach(UISprite sprite in target.GetComponentsInChildren<UISprite>())
			_out.WriteLine("  shown " + sprite.name);
		foreach(UIProgressBar bar in target.GetComponentsInChildren<UIProgressBar>(true))
			_out.WriteLine("  value " + bar.name + ": " + bar.value);
		foreach(AudioSource source in target.GetComponentsInChildren<AudioSource>(true).Where(a => a.isPlaying))
			_out.WriteLine("  playing " + source.clip.name + " volume " + source.volume.ToString("0.00"));
	}
}
