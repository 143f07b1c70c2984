using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using Spine.Unity;
using Prime31;

/// <summary>
/// Shared helpers; most can be called as extensions on their first argument.
/// </summary>
public static class Utils
{
	private const int RECENT_THEME_COUNT = 3;

	private static readonly string[] timeUnits = { "d", "h", "m", "s" };

	public static string Localize(this string key)
	{
		return Localization.Get(key);
	}

	/// <summary>
	/// A random element; default(T) when there are none.
	/// </summary>
	public static T GetRandom<T>(this IEnumerable<T> items)
	{
		if (items == null)
		{
			return default(T);
		}

		IList<T> list = items as IList<T>;
		if (list == null)
		{
			list = items.ToList();
		}

		if (list.Count == 0)
		{
			return default(T);
		}
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary>
	/// In place (Fisher-Yates).
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; --i)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	#region Time

	/// <summary>
	/// "1d 4h 30m" style, from the largest unit that is not zero, at most parts units (zero units
	/// after the first are left out). Rich text sets the unit letters smaller, for TextMesh Pro.
	/// </summary>
	public static string SecondsToFormattedTime(this int seconds, bool richText = false, float fontSize = 0f, int parts = 3)
	{
		if (seconds < 0)
		{
			seconds = 0;
		}

		int[] values = { seconds / 86400, seconds % 86400 / 3600, seconds % 3600 / 60, seconds % 60 };
		string unitSize = fontSize > 0f ? Mathf.RoundToInt(fontSize * 0.6f).ToString() : "60%";

		StringBuilder sb = new StringBuilder();
		int first = 0;
		while (first < values.Length - 1 && values[first] == 0)
		{
			++first;
		}

		for (int i = first; i < values.Length && i < first + parts; ++i)
		{
			if (values[i] == 0 && i != first)
			{
				continue;
			}

			if (sb.Length > 0)
			{
				sb.Append(' ');
			}
			sb.Append(values[i]);
			if (richText)
			{
				sb.Append("<size=").Append(unitSize).Append('>').Append(timeUnits[i]).Append("</size>");
			}
			else
			{
				sb.Append(timeUnits[i]);
			}
		}
		return sb.ToString();
	}

	public static string SecondsToFormattedTime(this TimeSpan time, bool richText = false, float fontSize = 0f, int parts = 3)
	{
		return SecondsToFormattedTime((int)time.TotalSeconds, richText, fontSize, parts);
	}

	/// <summary>
	/// Reads a date written with DateTimeOffset.ToString(); an empty or unreadable one is
	/// DateTimeOffset.MinValue (long ago).
	/// </summary>
	public static DateTimeOffset ParseDate(this string date)
	{
		DateTimeOffset result;
		if (string.IsNullOrEmpty(date))
		{
			return DateTimeOffset.MinValue;
		}
		if (DateTimeOffset.TryParse(date, CultureInfo.CurrentCulture, DateTimeStyles.None, out result) ||
			DateTimeOffset.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
		{
			return result;
		}
		return DateTimeOffset.MinValue;
	}

	#endregion

	#region Grids

	/// <summary>
	/// One grid row per item. Existing rows are reused, more are made from the prefab (or, without
	/// one, from the first row), rows left over are hidden; then the grid is repositioned.
	/// </summary>
	public static void PopulateGrid<T>(this IEnumerable<T> items, UIGrid grid, Action<T, Transform> populate, Transform prefab = null)
	{
		Populate(items, grid.transform, null, prefab, populate);
		grid.Reposition();
	}

	public static void PopulateGrid(this UIGrid grid, int count, Action<int, Transform> populate, Transform prefab = null)
	{
		Populate(Enumerable.Range(0, count), grid.transform, null, prefab, populate);
		grid.Reposition();
	}

	/// <summary>
	/// As PopulateGrid, one row per frame; run with StartCoroutine.
	/// </summary>
	public static IEnumerator PopulateGridAsync(this int count, UIGrid grid, Action<int, Transform> populate, Action onDone)
	{
		Transform parent = grid.transform;
		List<Transform> rows = GetRows(parent, null);
		Transform template = rows.Count > 0 ? rows[0] : null;

		int index = 0;
		for (; index < count; ++index)
		{
			Transform row = GetRow(parent, rows, index, template);
			if (row == null)
			{
				break;
			}
			if (populate != null)
			{
				populate(index, row);
			}
			yield return null;
		}

		HideRows(rows, index);
		grid.Reposition();
		if (onDone != null)
		{
			onDone();
		}
	}

	/// <summary>
	/// As PopulateGrid for a UITable; the child named dividerName is not a row and is left as it is.
	/// </summary>
	public static void PopulateTable<T>(this IEnumerable<T> items, string dividerName, UITable table, Action<T, Transform> populate)
	{
		Populate(items, table.transform, dividerName, null, populate);
		table.Reposition();
	}

	private static void Populate<T>(IEnumerable<T> items, Transform parent, string skipName, Transform prefab, Action<T, Transform> populate)
	{
		List<Transform> rows = GetRows(parent, skipName);
		Transform template = prefab != null ? prefab : (rows.Count > 0 ? rows[0] : null);

		int index = 0;
		if (items != null)
		{
			foreach (T item in items)
			{
				Transform row = GetRow(parent, rows, index, template);
				if (row == null)
				{
					DisableLogging.Logger.LogError(string.Format("Utils: {0} has no row to copy, {1} left out.", parent.name, typeof(T).Name));
					break;
				}
				if (populate != null)
				{
					populate(item, row);
				}
				++index;
			}
		}

		HideRows(rows, index);
	}

	private static List<Transform> GetRows(Transform parent, string skipName)
	{
		List<Transform> rows = new List<Transform>();
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform child = parent.GetChild(i);
			if (string.IsNullOrEmpty(skipName) || child.name != skipName)
			{
				rows.Add(child);
			}
		}
		return rows;
	}

	private static Transform GetRow(Transform parent, List<Transform> rows, int index, Transform template)
	{
		Transform row;
		if (index < rows.Count)
		{
			row = rows[index];
		}
		else
		{
			if (template == null)
			{
				return null;
			}
			row = NGUITools.AddChild(parent.gameObject, template.gameObject).transform;
			rows.Add(row);
		}

		row.gameObject.SetActive(true);
		return row;
	}

	private static void HideRows(List<Transform> rows, int from)
	{
		for (int i = from; i < rows.Count; ++i)
		{
			rows[i].gameObject.SetActive(false);
		}
	}

	#endregion

	#region Transforms and layers

	public static void SetLayer(string layerName, Transform root)
	{
		SetLayer(LayerMask.NameToLayer(layerName), root);
	}

	/// <summary>
	/// The object and all its children.
	/// </summary>
	public static void SetLayer(int layer, Transform root)
	{
		root.gameObject.layer = layer;
		for (int i = 0; i < root.childCount; ++i)
		{
			SetLayer(layer, root.GetChild(i));
		}
	}

	public static int NameToLayerMask(this string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		return layer < 0 ? 0 : 1 << layer;
	}

	public static void SetLocalZ(this Transform transform, float z)
	{
		Vector3 position = transform.localPosition;
		position.z = z;
		transform.localPosition = position;
	}

	public static void SetWorldZ(this Transform transform, float z)
	{
		Vector3 position = transform.position;
		position.z = z;
		transform.position = position;
	}

	/// <summary>
	/// Turns the transform about z so that its x axis points at the target.
	/// </summary>
	public static void LookAt2D(this Transform transform, Vector2 target)
	{
		Vector2 direction = target - (Vector2)transform.position;
		if (direction.sqrMagnitude <= 0f)
		{
			return;
		}
		float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		transform.rotation = Quaternion.Euler(0f, 0f, angle);
	}

	public static void LookAt2D(this Transform transform, Transform target)
	{
		LookAt2D(transform, (Vector2)target.position);
	}

	public static Color SetAlpha(this Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	/// <summary>
	/// The world point at the centre of the main camera's view (z = 0).
	/// </summary>
	public static Vector3 GetScreenWorldCenter()
	{
		Vector3 center = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
		center.z = 0f;
		return center;
	}

	#endregion

	#region Maths

	/// <summary>
	/// Point t (0..1) of the Bezier curve through p0 with controls p1, p2 ending at p3.
	/// </summary>
	public static Vector3 CalculateBezierPointQuad(this Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1f - t;
		return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
	}

	/// <summary>
	/// Where the line through ps1 and pe1 crosses the line through ps2 and pe2. Throws when they are
	/// parallel.
	/// </summary>
	public static Vector2 LineIntersectionPoint(Vector2 ps1, Vector2 pe1, Vector2 ps2, Vector2 pe2)
	{
		float a1 = pe1.y - ps1.y;
		float b1 = ps1.x - pe1.x;
		float c1 = a1 * ps1.x + b1 * ps1.y;

		float a2 = pe2.y - ps2.y;
		float b2 = ps2.x - pe2.x;
		float c2 = a2 * ps2.x + b2 * ps2.y;

		float delta = a1 * b2 - a2 * b1;
		if (delta == 0f)
		{
			throw new InvalidOperationException("Lines are parallel");
		}
		return new Vector2((b2 * c1 - b1 * c2) / delta, (a1 * c2 - a2 * c1) / delta);
	}

	public static int CountBitsSet(this int value)
	{
		int count = 0;
		uint bits = (uint)value;
		while (bits != 0)
		{
			bits &= bits - 1;
			++count;
		}
		return count;
	}

	#endregion

	#region Game

	/// <summary>
	/// Plays the first animation whose name ends with the suffix (e.g. "monster_idle" for "idle").
	/// </summary>
	public static void SetAnimationBySuffix(this SkeletonAnimation animation, string suffix, bool loop)
	{
		if (animation == null || animation.skeleton == null)
		{
			return;
		}

		Spine.SkeletonData data = animation.skeleton.Data;
		foreach (Spine.Animation a in data.Animations)
		{
			if (a.Name.EndsWith(suffix))
			{
				animation.state.SetAnimation(0, a, loop);
				return;
			}
		}

		// A skeleton may name the animation by the suffix alone.
		Spine.Animation exact = data.FindAnimation(suffix);
		if (exact != null)
		{
			animation.state.SetAnimation(0, exact, loop);
		}
	}

	/// <summary>
	/// Furniture of the most recently unlocked themes the player has (legendary ones aside); before
	/// any, the furniture unlocked at the player's level.
	/// </summary>
	public static List<FurnitureData> GetRecentFurniture()
	{
		List<string> themes = FurnitureAsset.AvailableThemes
			.Where(t => t.rarity != "legendary")
			.OrderByDescending(t => t.UnlockLevel)
			.Take(RECENT_THEME_COUNT)
			.Select(t => t.key)
			.ToList();

		List<FurnitureData> furniture = DatabaseAsset<FurnitureData>.Where(f => themes.Contains(f.theme)).ToList();
		if (furniture.Count == 0)
		{
			int level = Messenger.Request<int>("Get_Level");
			furniture = DatabaseAsset<FurnitureData>.Where(f => f.LevelUnlocked <= level && !IsTempTheme(f.theme)).ToList();
		}
		return furniture;
	}

	private static bool IsTempTheme(string key)
	{
		ThemeData theme = DatabaseAsset<ThemeData>.Get(key);
		return theme != null && theme.temp;
	}

	/// <summary>
	/// Gives the player one piece from the list, of the rarity named by the drop if the list has
	/// any, and returns it.
	/// </summary>
	public static FurnitureData AwardFurnitureFromList(this List<FurnitureData> furniture, string rarity)
	{
		List<FurnitureData> matches = furniture.Where(f => f.rarity == rarity).ToList();
		FurnitureData data = GetRandom(matches.Count > 0 ? matches : furniture);
		if (data != null)
		{
			FurnitureAsset.AddFurniture(data);
		}
		return data;
	}

	/// <summary>
	/// A native alert with one button; onClose runs when it is pressed.
	/// </summary>
	public static void ShowAlert(string title, string message, string button, EventDelegate.Callback onClose)
	{
		if (onClose != null)
		{
			Action<string> clicked = null;
			clicked = (string pressed) =>
			{
				EtceteraAndroidManager.alertButtonClickedEvent -= clicked;
				onClose();
			};
			EtceteraAndroidManager.alertButtonClickedEvent += clicked;
		}
		EtceteraAndroid.showAlert(title, message, button, null);
	}

	/// <summary>
	/// Opens the app's page in the system settings (permissions), through the game's Android
	/// plug-in.
	/// </summary>
	public static void OpenAppSettings()
	{
		AndroidJavaClass plugin = new AndroidJavaClass("com.seltarix.MonstersAndroid.MonstersAndroid");
		plugin.CallStatic("openAppSettings");
	}

	#endregion
}
