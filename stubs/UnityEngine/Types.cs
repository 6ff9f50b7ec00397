// Stand-in for the Unity engine (not the real engine): value types, logging, the application and the assets the scripts touch.
using System;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 down { get { return new Vector3(0, -1, 0); } }
		public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		static Quaternion AngleAxis(float degrees, float ax, float ay, float az)
		{
			double half = degrees * Math.PI / 360.0;
			float s = (float)Math.Sin(half);
			return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
		}

		// Unity's order: a rotation about z, then about x, then about y.
		public static Quaternion Euler(Vector3 euler)
		{
			return AngleAxis(euler.y, 0, 1, 0) * AngleAxis(euler.x, 1, 0, 0) * AngleAxis(euler.z, 0, 0, 1);
		}

		public override string ToString() { return string.Format("({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w); }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color red { get { return new Color(1, 0, 0, 1); } }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Log(null, message); }
		public static void LogWarning(object message) { Engine.Log("Warning", message); }
		public static void LogError(object message) { Engine.Log("Error", message); }
	}

	public static class Application
	{
		/// <summary>
		/// This stub is always true here, while Unity gives false in a built player.
		/// </summary>
		public static bool isEditor { get { return true; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static void Quit() { Engine.QuitRequested = true; }
	}

	public class Texture : Object { }

	public class Texture2D : Texture
	{
		/// <summary>Stand-in only: the bytes LoadImage kept (nothing is decoded).</summary>
		public byte[] imageData { get; private set; }

		public Texture2D(int width, int height) { }

		public bool LoadImage(byte[] data)
		{
			imageData = data;
			// Any non-empty data counts as success because nothing is decoded here, while Unity
			// returns false for bytes that are not a valid image.
			return data != null && data.Length > 0;
		}
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public class MeshRenderer : Component
	{
		Material shared;
		public Material material { get { return shared ?? (shared = new Material()); } set { shared = value; } }
	}

	public class Camera : Component { }

	public static class JsonUtility
	{
		class PublicFieldsOnly : Newtonsoft.Json.Serialization.DefaultContractResolver
		{
			protected override System.Collections.Generic.List<System.Reflection.MemberInfo> GetSerializableMembers(Type objectType)
			{
				return base.GetSerializableMembers(objectType).FindAll(m => m is System.Reflection.FieldInfo);
			}
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new PublicFieldsOnly() };

		/// <summary>
		/// Only public fields are written in this stub, while Unity's JsonUtility also writes
		/// private fields marked [SerializeField].
		/// </summary>
		public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }
	}
}
