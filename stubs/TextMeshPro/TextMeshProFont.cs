// Stand-in for TextMesh Pro's TextMeshProFont (before 1.0): the font's glyphs, looked up by character code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public class TextMeshProFont : ScriptableObject
	{
		[SerializeField] List<GlyphInfo> m_glyphInfoList = new List<GlyphInfo>();
		[NonSerialized] Dictionary<int, GlyphInfo> m_characterDictionary;

		public Dictionary<int, GlyphInfo> characterDictionary
		{
			get
			{
				if (m_characterDictionary == null)
				{
					m_characterDictionary = new Dictionary<int, GlyphInfo>();
					foreach (GlyphInfo g in m_glyphInfoList)
						m_characterDictionary[g.id] = g;
				}
				return m_characterDictionary;
			}
		}
	}

	[Serializable]
	public class GlyphInfo
	{
		public int id;
	}
}
