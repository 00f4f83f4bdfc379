// Stand-in for Ink.Runtime, the C# ink runtime (not served by the registries): Story, its state, choices
// and variables, handed to the ink runtime in JavaScript (npm inkjs, its dist/ink.js shipped beside the
// program) run in Jint. One engine with ink.js loaded serves every Story.
using System;
using System.Collections.Generic;
using System.IO;
using Jint;
using Jint.Native;

namespace Ink.Runtime
{
	internal static class InkJs
	{
		private static Engine engine;

		// Every call into the shared engine holds this lock.
		internal static readonly object Lock = new object();

		internal static Engine Engine
		{
			get
			{
				if (engine == null)
				{
					engine = new Engine();
					engine.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ink.js")));
				}
				return engine;
			}
		}

		internal static JsValue Call(JsValue target, string method, params JsValue[] arguments)
		{
			return Engine.Invoke(target.Get(method), target, arguments);
		}

		// Numbers come back from JavaScript as doubles; whole ones are given as int, as the C# runtime does.
		internal static object ToObject(JsValue value)
		{
			if (value.IsNull() || value.IsUndefined())
				return null;
			if (value.IsNumber())
			{
				double number = value.AsNumber();
				return number == Math.Floor(number) && Math.Abs(number) <= int.MaxValue ? (int)number : (object)(float)number;
			}
			return value.ToObject();
		}
	}

	public class Story
	{
		internal readonly JsValue story;

		public Story(string json)
		{
			lock (InkJs.Lock)
			{
				story = InkJs.Engine.Construct(InkJs.Engine.GetValue("inkjs").Get("Story"), new JsString(json));
				// The saved state holds every global variable, defaults included, as the C# runtime's did
				// (inkjs leaves defaults out unless its VariablesState class says otherwise).
				story.Get("variablesState").Get("constructor").AsObject().Set("dontSaveDefaultValues", false);
			}
			state = new StoryState(this);
			variablesState = new VariablesState(this);
		}

		public StoryState state { get; }
		public VariablesState variablesState { get; }

		public bool canContinue
		{
			get { lock (InkJs.Lock) return story.Get("canContinue").AsBoolean(); }
		}

		public string Continue()
		{
			lock (InkJs.Lock) return InkJs.Call(story, "Continue").AsString();
		}

		public List<Choice> currentChoices
		{
			get
			{
				lock (InkJs.Lock)
				{
					List<Choice> choices = new List<Choice>();
					JsValue array = story.Get("currentChoices");
					int count = (int)array.Get("length").AsNumber();
					for (int i = 0; i < count; i++)
					{
						JsValue choice = array.Get(i.ToString());
						choices.Add(new Choice { text = choice.Get("text").AsString(), index = (int)choice.Get("index").AsNumber(), pathStringOnChoice = choice.Get("pathStringOnChoice").AsString() });
					}
					return choices;
				}
			}
		}

		public void ChooseChoiceIndex(int choiceIdx)
		{
			lock (InkJs.Lock) InkJs.Call(story, "ChooseChoiceIndex", choiceIdx);
		}
	}

	public class Choice
	{
		public string text { get; set; }
		public int index { get; set; }
		public string pathStringOnChoice { get; set; }
	}

	public class StoryState
	{
		private readonly Story story;

		internal StoryState(Story story) { this.story = story; }

		// The story's state object is read anew each time: the runtime may replace it.
		private JsValue js => story.story.Get("state");

		public string ToJson()
		{
			lock (InkJs.Lock) return InkJs.Call(js, "ToJson").AsString();
		}

		public void LoadJson(string json)
		{
			lock (InkJs.Lock) InkJs.Call(js, "LoadJson", new JsString(json));
		}

		public int VisitCountAtPathString(string pathString)
		{
			lock (InkJs.Lock) return (int)InkJs.Call(js, "VisitCountAtPathString", new JsString(pathString)).AsNumber();
		}
	}

	public class VariablesState
	{
		private readonly Story story;

		internal VariablesState(Story story) { this.story = story; }

		public object this[string variableName]
		{
			get { lock (InkJs.Lock) return InkJs.ToObject(story.story.Get("variablesState").Get(variableName)); }
		}
	}
}
