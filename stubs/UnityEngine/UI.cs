// Stand-in for the Unity engine's UI, event system, events and analytics modules: plain state,
// nothing is drawn or sent. It is not the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = new Color(1, 1, 1, 1);

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
		public Font font;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class ScrollRect : Behaviour
	{
		public RectTransform content;
		public Vector2 normalizedPosition;
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
	}

	/// <summary>
	/// Made by the host for each pointer event.
	/// </summary>
	public class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 delta { get; set; }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok
	}

	/// <summary>
	/// Prints the event.
	/// </summary>
	public static class AnalyticsEvent
	{
		public static AnalyticsResult Custom(string _name, IDictionary<string, object> _data)
		{
			Console.WriteLine("Analytics: " + _name + " " + string.Join(", ", _data.Select(kv => kv.Key + "=" + kv.Value)));
			return AnalyticsResult.Ok;
		}
	}
}
