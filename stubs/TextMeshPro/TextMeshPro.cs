// Stand-in for TextMesh Pro's TextMeshPro (before 1.0): keeps the text, colour and font size; the bounds come from a plain layout of the text.
using UnityEngine;

namespace TMPro
{
	[RequireComponent(typeof(MeshRenderer))]
	public class TextMeshPro : MonoBehaviour
	{
		[SerializeField] string m_text = "";
		[SerializeField] Color m_fontColor = Color.white;
		[SerializeField] float m_fontSize = 36f;
		Bounds m_bounds;

		public string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public Color color
		{
			get { return m_fontColor; }
			set { m_fontColor = value; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		public int sortingOrder
		{
			get { return GetComponent<Renderer>().sortingOrder; }
			set { GetComponent<Renderer>().sortingOrder = value; }
		}

		public int sortingLayerID
		{
			get { return GetComponent<Renderer>().sortingLayerID; }
			set { GetComponent<Renderer>().sortingLayerID = value; }
		}

		// The mesh's local bounds as of the last ForceMeshUpdate.
		public Bounds bounds
		{
			get { return m_bounds; }
		}

		// Lays the text out with no font metrics: centred lines, each character half an em wide, a line one em high,
		// and an em of fontSize / 10 world units.
		public void ForceMeshUpdate()
		{
			float em = m_fontSize / 10f;
			string[] lines = (m_text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = Mathf.Max(longest, line.Length);
			m_bounds = new Bounds(Vector3.zero, new Vector3(longest * em / 2f, longest == 0 ? 0f : lines.Length * em, 0f));
		}
	}
}
