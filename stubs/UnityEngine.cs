// Plain stand-in for the Unity engine, which can't be had here: only the members that the
// scripts call, plus what the host program in example/ needs to do Unity's part (creating
// objects, adding components, sending messages, setting the key pressed this frame).
// No rendering, physics or audio device: the host pulls the audio itself.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private bool destroyed;

		public virtual string name { get; set; }

		/// <summary>Destroying a GameObject destroys its components and its children.</summary>
		public static void Destroy(Object obj)
		{
			obj.destroyed = true;
			GameObject go = obj as GameObject;
			if (go == null) return;
			GameObject.all.Remove(go);
			foreach (Component c in go.components)
				c.destroyed = true;
			foreach (GameObject child in GameObject.all.FindAll(g => g.transform.parent == go.transform))
				Destroy(child);
		}

		public static implicit operator bool(Object obj)
		{
			return obj != null && !obj.destroyed;
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		public readonly Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			all.Add(this);
		}

		/// <summary>The newest live object of that name.</summary>
		public static GameObject Find(string name)
		{
			return all.FindLast(g => g.name == name);
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
				if (c is T t) return t;
			return null;
		}

		/// <summary>Adds the component and runs its Awake, as Unity does.</summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			Call(c, "Awake", new object[0]);
			return c;
		}

		/// <summary>Runs the named method, private or public, on every component that has it.</summary>
		public void SendMessage(string methodName, params object[] args)
		{
			foreach (Component c in components.ToArray())
				Call(c, methodName, args);
		}

		private static void Call(Component c, string methodName, object[] args)
		{
			MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null && m.GetParameters().Length == args.Length)
				m.Invoke(c, args);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component
	{
		public Transform parent;
	}

	public class MonoBehaviour : Component { }

	public class Collider : Component { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	public struct Vector3
	{
		public float x, y, z;
	}

	public struct Ray
	{
		public Vector3 origin, direction;
	}

	public struct RaycastHit
	{
		public Collider collider;
	}

	/// <summary>There is no screen here: the camera casts its ray from the point it is given.</summary>
	public class Camera : MonoBehaviour
	{
		public static Camera main = new Camera();

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray { origin = position };
		}
	}

	/// <summary>There is no physics world here: no ray hits anything.</summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			return false;
		}
	}

	public enum KeyCode
	{
		None, Escape, Z, S, X, D, C, V, G, B, H, N, J, M, Comma, L, Period, Semicolon, Slash, RightShift
	}

	public static class Input
	{
		public static Vector3 mousePosition;
		/// <summary>Set by the host for the frame in which a key goes down.</summary>
		public static KeyCode keyDown = KeyCode.None;

		public static bool GetKeyDown(KeyCode key)
		{
			return key == keyDown;
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int Clamp(int value, int min, int max) { return Math.Clamp(value, min, max); }
		public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
	}

	public enum AudioSpeakerMode { Mono, Stereo }

	public static class AudioSettings
	{
		public static int outputSampleRate = 48000;
		public static AudioSpeakerMode speakerMode = AudioSpeakerMode.Stereo;

		public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
		{
			bufferLength = 1024;
			numBuffers = 4;
		}
	}

	public class AudioClip : Object
	{
		public int samples, channels, frequency;
		public float[] data;
		public float length { get { return (float)samples / frequency; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
				data = new float[lengthSamples * channels] };
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			Array.Copy(data, 0, this.data, offsetSamples * channels, data.Length);
			return true;
		}
	}
}
