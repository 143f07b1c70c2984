// Stand-in for Vectrosity 5's VectorLine, LineType and Joins: keeps a line's points and settings, fills curves and finds points along it; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous,
		Discrete,
		Points
	}

	public enum Joins
	{
		Fill,
		Weld,
		None
	}

	public class VectorLine
	{
		static Canvas s_canvas;

		string name;
		List<Vector2> points2;
		List<Vector3> points3;
		Texture texture;
		float lineWidth;
		LineType lineType;
		public Color color = Color.white;
		public Joins joins;
		public bool active = true;
		public bool continuousTexture;
		public float textureScale;
		public int layer;
		int m_drawStart, m_drawEnd;

		public VectorLine(string name, List<Vector2> points, Texture texture, float width, LineType lineType = LineType.Discrete, Joins joins = Joins.None)
		{
			points2 = points;
			Setup(name, texture, width, lineType, joins);
		}

		public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType = LineType.Discrete, Joins joins = Joins.None)
		{
			points3 = points;
			Setup(name, texture, width, lineType, joins);
		}

		void Setup(string name, Texture texture, float width, LineType lineType, Joins joins)
		{
			this.name = name;
			this.texture = texture;
			lineWidth = width;
			this.lineType = lineType;
			this.joins = joins;
			m_drawEnd = Count - 1;
			if (s_canvas == null)
				SetupVectorCanvas();
		}

		// The canvas the lines go on; null once it has been destroyed.
		public static Canvas canvas
		{
			get { return s_canvas; }
		}

		public static void SetupVectorCanvas()
		{
			if (s_canvas != null)
				return;
			s_canvas = new GameObject("VectorCanvas").AddComponent<Canvas>();
			s_canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}

		public int drawStart
		{
			get { return m_drawStart; }
			set { m_drawStart = Mathf.Clamp(value, 0, Mathf.Max(0, Count - 1)); }
		}

		public int drawEnd
		{
			get { return m_drawEnd; }
			set { m_drawEnd = Mathf.Clamp(value, 0, Mathf.Max(0, Count - 1)); }
		}

		int Count
		{
			get { return points2 != null ? points2.Count : points3.Count; }
		}

		Vector3 Point(int i)
		{
			return points2 != null ? (Vector3)points2[i] : points3[i];
		}

		public int GetSegmentNumber()
		{
			return lineType == LineType.Continuous ? Mathf.Max(0, Count - 1) : Count / 2;
		}

		void Segment(int s, out Vector3 a, out Vector3 b)
		{
			int i = lineType == LineType.Continuous ? s : s * 2;
			a = Point(i);
			b = Point(i + 1);
		}

		public float GetLength()
		{
			float length = 0f;
			for (int s = 0; s < GetSegmentNumber(); s++)
			{
				Vector3 a, b;
				Segment(s, out a, out b);
				length += Vector3.Distance(a, b);
			}
			return length;
		}

		// The point that lies the given distance along the line from its first point (clamped to the line's ends).
		public Vector2 GetPoint(float distance)
		{
			int segments = GetSegmentNumber();
			if (segments == 0)
				return Count > 0 ? (Vector2)Point(0) : Vector2.zero;
			Vector3 a = Vector3.zero, b = Vector3.zero;
			for (int s = 0; s < segments; s++)
			{
				Segment(s, out a, out b);
				float d = Vector3.Distance(a, b);
				if (distance <= d)
					return Vector3.Lerp(a, b, d > 0f ? Mathf.Max(0f, distance) / d : 0f);
				distance -= d;
			}
			return b;
		}

		// Fills the points with a cubic Bezier curve from anchor1 to anchor2 (control1 pulls at the start, control2 at the end).
		public void MakeCurve(Vector3 anchor1, Vector3 control1, Vector3 anchor2, Vector3 control2)
		{
			int segments = GetSegmentNumber();
			for (int s = 0; s < segments; s++)
			{
				int i = lineType == LineType.Continuous ? s : s * 2;
				Set(i, Bezier(anchor1, control1, control2, anchor2, (float)s / segments));
				if (lineType != LineType.Continuous)
					Set(i + 1, Bezier(anchor1, control1, control2, anchor2, (float)(s + 1) / segments));
			}
			if (lineType == LineType.Continuous && segments > 0)
				Set(segments, anchor2);
		}

		static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			float u = 1f - t;
			return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
		}

		void Set(int i, Vector3 p)
		{
			if (points2 != null)
				points2[i] = p;
			else
				points3[i] = p;
		}

		// Normals only matter for lit rendering, which the stand-in does not do.
		public void AddNormals()
		{
		}

		// Nothing is rendered: the line's points and settings are all there is.
		public void Draw()
		{
		}

		public void Draw3D()
		{
		}
	}
}
