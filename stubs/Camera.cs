// Stand-in for UnityEngine.Camera: Camera.main (the enabled camera tagged MainCamera), perspective and
// orthographic projection math for WorldToViewportPoint and ScreenPointToRay. Nothing is drawn.
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public RenderTexture targetTexture;
		/// <summary>
		/// Read-only and always taken from Screen here, even when targetTexture is set; Unity's
		/// aspect can be assigned and otherwise follows the render target's size.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main
		{
			get { return Engine.SceneComponents().OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera"); }
		}

		// Nothing is drawn: the target texture keeps its blank pixels.
		public void Render() { }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
			if (halfH == 0f) return new Vector3(0.5f, 0.5f, local.z);
			float halfW = halfH * aspect;
			return new Vector3(0.5f + 0.5f * local.x / halfW, 0.5f + 0.5f * local.y / halfH, local.z);
		}

		public Ray ScreenPointToRay(Vector3 pos)
		{
			float vx = pos.x / Screen.width * 2f - 1f, vy = pos.y / Screen.height * 2f - 1f;
			if (orthographic)
			{
				Vector3 o = transform.position + transform.rotation * new Vector3(vx * orthographicSize * aspect, vy * orthographicSize, nearClipPlane);
				return new Ray(o, transform.forward);
			}
			float tanH = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 dir = transform.rotation * new Vector3(vx * tanH * aspect, vy * tanH, 1f);
			return new Ray(transform.position + dir * nearClipPlane, dir);
		}
	}
}
