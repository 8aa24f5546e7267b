// Stand-in for the Unity engine: camera, raycasts against box colliders, textures (decoded and
// encoded by StbImageSharp and StbImageWriteSharp), sprites, fonts, animators, particles, audio
// and WWW downloads. Nothing is rendered. It is not the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float? fixedAspect;

		public float fieldOfView = 60;
		public RenderTexture targetTexture;

		public float aspect
		{
			get { return fixedAspect ?? (float)Screen.width / Screen.height; }
			set { fixedAspect = value; }
		}

		/// <summary>
		/// The first active camera tagged "MainCamera".
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.all)
				{
					Camera cam = go.GetComponent<Camera>();
					if (cam != null && cam.enabled && go.tag == "MainCamera" && go.activeInHierarchy)
						return cam;
				}
				return null;
			}
		}

		/// <summary>
		/// A perspective ray from the camera's world pose through a screen point.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 _position)
		{
			float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			float x = (2 * _position.x / Screen.width - 1) * tan * Screen.width / Screen.height;
			float y = (2 * _position.y / Screen.height - 1) * tan;
			return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 _origin, Vector3 _direction)
		{
			origin = _origin;
			direction = _direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
	}

	public class Collider : Behaviour
	{
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		/// <summary>
		/// The nearest axis-aligned box on a layer of the mask within the distance.
		/// </summary>
		public static bool Raycast(Ray _ray, out RaycastHit _hit, float _maxDistance, int _layerMask)
		{
			_hit = new RaycastHit { distance = float.MaxValue };
			foreach (GameObject go in GameObject.all)
			{
				BoxCollider box = go.GetComponent<BoxCollider>();
				// Only BoxCollider counts here, and the box ignores the object's rotation; Unity
				// also hits other collider types and turns box colliders with their transform.
				if (box == null || !box.enabled || !go.activeInHierarchy || ((1 << go.layer) & _layerMask) == 0)
					continue;
				Vector3 scale = go.transform.lossyScale;
				Vector3 centre = go.transform.position + Vector3.Scale(scale, box.center);
				Vector3 half = Vector3.Scale(scale, box.size) * 0.5f;
				// Because near starts at zero, a ray whose origin lies inside a box hits it at
				// distance zero here, while Unity's raycast does not report a collider the ray
				// starts in.
				float near = 0, far = _maxDistance;
				if (Slab(_ray.origin.x, _ray.direction.x, centre.x, Math.Abs(half.x), ref near, ref far)
					&& Slab(_ray.origin.y, _ray.direction.y, centre.y, Math.Abs(half.y), ref near, ref far)
					&& Slab(_ray.origin.z, _ray.direction.z, centre.z, Math.Abs(half.z), ref near, ref far)
					&& near < _hit.distance)
				{
					_hit = new RaycastHit { collider = box, distance = near, point = _ray.origin + _ray.direction * near };
				}
			}
			return _hit.collider != null;
		}

		static bool Slab(float _origin, float _dir, float _centre, float _half, ref float _near, ref float _far)
		{
			if (Math.Abs(_dir) < 1e-7f)
				return Math.Abs(_origin - _centre) <= _half;
			float t1 = (_centre - _half - _origin) / _dir;
			float t2 = (_centre + _half - _origin) / _dir;
			_near = Math.Max(_near, Math.Min(t1, t2));
			_far = Math.Min(_far, Math.Max(t1, t2));
			return _near <= _far;
		}
	}

	public enum TextureFormat
	{
		ARGB32 = 5
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int _width, int _height, int _depth)
		{
			width = _width;
			height = _height;
		}
	}

	public class Texture2D : Texture
	{
		byte[] pixels;

		public Texture2D(int _width, int _height)
		{
			width = _width;
			height = _height;
			pixels = new byte[_width * _height * 4];
		}

		public Texture2D(int _width, int _height, TextureFormat _format, bool _mipChain) : this(_width, _height)
		{
		}

		/// <summary>
		/// Decodes PNG or JPEG and takes its size; false if the bytes are no image.
		/// </summary>
		public bool LoadImage(byte[] _data)
		{
			try
			{
				var image = StbImageSharp.ImageResult.FromMemory(_data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				width = image.Width;
				height = image.Height;
				pixels = image.Data;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public byte[] EncodeToPNG()
		{
			using (var stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot)
		{
			// The pivot argument is dropped here; a Unity sprite keeps it.
			return new Sprite { texture = _texture, rect = _rect };
		}
	}

	public class Font : Object
	{
		readonly HashSet<char> characters = new HashSet<char>();

		public Font(string _name)
		{
			name = _name;
		}

		public void RequestCharactersInTexture(string _characters)
		{
			characters.UnionWith(_characters);
		}

		public bool HasCharacter(char _c)
		{
			// Only characters requested earlier count here, whereas Unity answers from the glyphs
			// of the font itself.
			return characters.Contains(_c);
		}
	}

	/// <summary>
	/// Keeps its parameters; there is no state machine.
	/// </summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public void SetBool(string _name, bool _value) { parameters[_name] = _value; }
		public bool GetBool(string _name) { return parameters.TryGetValue(_name, out object v) && v is bool b && b; }
		public void SetInteger(string _name, int _value) { parameters[_name] = _value; }
		public int GetInteger(string _name) { return parameters.TryGetValue(_name, out object v) && v is int i ? i : 0; }
		/// <summary>
		/// The trigger stays true until it is set again, because no transition consumes it as one
		/// does in Unity.
		/// </summary>
		public void SetTrigger(string _name) { parameters[_name] = true; }
	}

	public struct AnimatorStateInfo
	{
	}

	/// <summary>
	/// The host calls these where an animator state would.
	/// </summary>
	public class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) { }
		public virtual void OnStateExit(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) { }
		public virtual void OnStateUpdate(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) { }
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }

		public bool Play()
		{
			isPlaying = true;
			return true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class ParticleSystem : Component
	{
		bool emissionEnabled = true;
		MinMaxCurve emissionRate;

		public struct MinMaxCurve
		{
			public float constant;

			public static implicit operator MinMaxCurve(float _constant)
			{
				return new MinMaxCurve { constant = _constant };
			}
		}

		/// <summary>
		/// Writes through to its particle system.
		/// </summary>
		public struct EmissionModule
		{
			internal ParticleSystem system;

			public bool enabled
			{
				get { return system.emissionEnabled; }
				set { system.emissionEnabled = value; }
			}

			public MinMaxCurve rateOverTime
			{
				get { return system.emissionRate; }
				set { system.emissionRate = value; }
			}
		}

		public EmissionModule emission
		{
			get { return new EmissionModule { system = this }; }
		}
	}

	public class AudioListener : Behaviour
	{
		public static bool pause;
	}

	public class Canvas : Behaviour
	{
	}

	/// <summary>
	/// A real GET of the URL (or a read of a file:// URL), done when constructed.
	/// </summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		public byte[] bytes { get; private set; }
		public string error { get; private set; }

		public WWW(string _url)
		{
			try
			{
				if (_url.StartsWith("file://"))
				{
					bytes = File.ReadAllBytes(new Uri(_url).LocalPath);
					return;
				}
				// The request blocks the caller until the reply or a failure, whereas Unity's WWW
				// runs in the background and is polled through isDone or yielded on.
				using (HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, _url)))
				{
					bytes = response.Content.ReadAsByteArrayAsync().Result;
					if (!response.IsSuccessStatusCode)
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public string text
		{
			get { return bytes != null ? System.Text.Encoding.UTF8.GetString(bytes) : string.Empty; }
		}

		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				if (bytes != null)
					t.LoadImage(bytes);
				return t;
			}
		}
	}
}
