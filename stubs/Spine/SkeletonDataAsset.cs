// Stand-in for spine-unity's SkeletonDataAsset: reads bone, skin, animation (duration = last key time) and event names from the skeleton's JSON; with no JSON it is a placeholder.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		public TextAsset skeletonJSON;
		[NonSerialized] SkeletonData skeletonData;

		public SkeletonData GetSkeletonData(bool quiet)
		{
			// quiet is ignored here; spine-unity returns null for a missing skeleton JSON and logs
			// an error unless quiet, whereas this stub gives placeholder data.
			if (skeletonData == null)
				skeletonData = skeletonJSON == null || string.IsNullOrEmpty(skeletonJSON.text) ? new SkeletonData { placeholder = true } : Read(skeletonJSON.text);
			return skeletonData;
		}

		SkeletonData Read(string json)
		{
			SkeletonData data = new SkeletonData();
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				JsonElement root = doc.RootElement, e;
				if (root.TryGetProperty("bones", out e) && e.ValueKind == JsonValueKind.Array)
				{
					foreach (JsonElement b in e.EnumerateArray())
					{
						string parent = Text(b, "parent", null);
						// A parent name not listed earlier gives the bone a null parent here,
						// while spine-csharp throws when the parent bone is not found.
						data.bones.Add(new BoneData(Text(b, "name", ""), parent == null ? null : data.bones.Find(x => x.name == parent)));
					}
				}
				if (root.TryGetProperty("skins", out e))
				{
					if (e.ValueKind == JsonValueKind.Object)
					{
						foreach (JsonProperty p in e.EnumerateObject())
							data.skins.Add(new Skin(p.Name));
					}
					else if (e.ValueKind == JsonValueKind.Array)
					{
						foreach (JsonElement s in e.EnumerateArray())
							data.skins.Add(new Skin(Text(s, "name", "")));
					}
				}
				Dictionary<string, EventData> events = new Dictionary<string, EventData>();
				if (root.TryGetProperty("events", out e) && e.ValueKind == JsonValueKind.Object)
				{
					foreach (JsonProperty p in e.EnumerateObject())
					{
						EventData eventData = new EventData(p.Name);
						eventData.String = Text(p.Value, "string", null);
						events[p.Name] = eventData;
					}
				}
				if (root.TryGetProperty("animations", out e) && e.ValueKind == JsonValueKind.Object)
				{
					foreach (JsonProperty p in e.EnumerateObject())
					{
						Animation animation = new Animation(p.Name, LastTime(p.Value));
						JsonElement keys;
						if (p.Value.ValueKind == JsonValueKind.Object && p.Value.TryGetProperty("events", out keys) && keys.ValueKind == JsonValueKind.Array)
						{
							foreach (JsonElement k in keys.EnumerateArray())
							{
								string eventName = Text(k, "name", "");
								EventData eventData;
								if (!events.TryGetValue(eventName, out eventData))
									events[eventName] = eventData = new EventData(eventName);
								Spine.Event fired = new Spine.Event(Number(k, "time", 0f), eventData);
								fired.String = Text(k, "string", fired.String);
								animation.events.Add(fired);
							}
							animation.events.Sort((a, b) => a.Time.CompareTo(b.Time));
						}
						data.animations.Add(animation);
					}
				}
			}
			return data;
		}

		static float LastTime(JsonElement e)
		{
			float last = 0f;
			if (e.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty p in e.EnumerateObject())
				{
					if (p.Name == "time" && p.Value.ValueKind == JsonValueKind.Number)
						last = Math.Max(last, p.Value.GetSingle());
					else
						last = Math.Max(last, LastTime(p.Value));
				}
			}
			else if (e.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement item in e.EnumerateArray())
					last = Math.Max(last, LastTime(item));
			}
			return last;
		}

		static string Text(JsonElement e, string key, string fallback)
		{
			JsonElement v;
			return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : fallback;
		}

		static float Number(JsonElement e, string key, float fallback)
		{
			JsonElement v;
			return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : fallback;
		}
	}
}
