/*
 * Builds short random hotel reviews from phrase tables whose rows are split into positive and
 * negative by star count. While assembling the text, Generate(int) also records each chosen index
 * into sbFormat as a compact code. Generate(string) reads such a code back one character per
 * field. Both methods reuse the same two builders, so each call overwrites the buffers left by the
 * previous call.
 */
using UnityEngine;
using System.Linq;

public class ReviewGenerator : MonoBehaviour {
	private const int POSITIVE = 0;
	private const int NEGATIVE = 1;
	private const int NEUTRAL = 2;
	
	private string[] A = new string[]{"I stayed at", "I just got back from", "Just checked outta"};
	private string[][] B = new string[][]{new string[]{"the best place!", "the greatest hotel!"}, new string[]{"the worst place!", "a total dive."}};
	private string[][] LeadC = new string[][]{new string[]{"It was pretty awesome, and I"}, new string[]{"It was pretty awesome, but I"}};
	private string[][] C = new string[][]{new string[]{"loved it", "was impressed"}, new string[]{"hated it", "couldn't stand it"}};
	private string[] D = new string[]{"The room service was", "The {0} was"};
	private string[] food = new string[]{"cake", "ice cream", "soup", "meat"};
	private string[][] Dmod = new string[][]{new string[]{ "great", "awesome", "fantastic" }, new string[]{ "bad", "terrible", "awful", "the worst" }};
	private string[][] E = new string[][]{new string[]{"A++ would stay again", "B-,k I'd go back with a coupon"}, new string[]{"Overall, I'd rate it {0} yams. And I'm being generous", "You'd have to pay me to return"}};

	private System.Text.StringBuilder sb = new System.Text.StringBuilder();
	private System.Text.StringBuilder sbFormat = new System.Text.StringBuilder();

	/// <summary>
	/// Picks the row by sentiment, then a random entry in it. The entry's index comes back through
	/// i for the code.
	/// </summary>
	string Pick(int index, string[][] array, out int i) {
		string[] a = array[index];
		i = Random.Range(0, a.Length);
		return a[i];
	}

	public string Generate(int stars) {
		// Three or more stars picks the positive rows, and zero to two picks the negative rows.
		int eval = stars > 2 ? POSITIVE : NEGATIVE;

		sb.Length = 0;
		sbFormat.Length = 0;

		// The code starts with the star count, then one digit per pick. For example 4 stars with
		// picks 2,0,0,1, room-phrase 1 with "cake", adjective 2 and ending 0 gives
		// "420011,cake,20".
		sbFormat.Append(stars);

		int i = Random.Range(0, A.Length);

		sb.Append(A[i]).Append(" ");
		sbFormat.Append(i);

		sb.Append(Pick(eval, B, out i)).Append(" ");
		sbFormat.Append(i);

		sb.Append(Pick(eval, LeadC, out i)).Append(" ");
		sbFormat.Append(i);

		sb.Append(Pick(eval, C, out i)).Append(". ");
		sbFormat.Append(i);

		i = Random.Range(0, D.Length);
		string s = D[i];

		// The commas bracket the food word because its length varies, unlike the one-digit fields.
		sbFormat.Append(i).Append(",");

		if(s.Contains("{")) {
			string f = food[Random.Range(0, food.Length)];
			s = string.Format(s, f) as string;
			sbFormat.Append(f);
		}

		sb.Append(s).Append(" ");
		sbFormat.Append(",");

		sb.Append(Pick(eval, Dmod, out i)).Append(". ");
		sbFormat.Append(i);

		string e = Pick(eval, E, out i);
		sbFormat.Append(i);

		// Of the endings, only the first negative one has a {0}, which is filled with the star
		// count.
		if(e.Contains("{")) {
			e = string.Format(e, stars) as string;
		}

		sb.Append(e).Append(".");
		
		return sb.ToString();
	}

	/// <summary>
	/// Each field is one character parsed as a digit, so only indices 0 to 9 fit. int.Parse throws
	/// a FormatException on any other character.
	/// </summary>
	public string Generate(string format) {
		ReviewData data = new ReviewData();

		System.CharEnumerator ce = format.GetEnumerator();

		ce.MoveNext();

		sb.Length = 0;

		int monsterIndex = int.Parse(ce.Current.ToString());
		// FirstOrDefault leaves monster null when no entry has that index.
		data.monster = DatabaseAsset<MonsterData>
							.Where(m => m.index == monsterIndex)
							.FirstOrDefault();
		
		ce.MoveNext();

		int stars = int.Parse(ce.Current.ToString());
		data.stars = stars;

		int ind;

		ce.MoveNext();

		ind = int.Parse(ce.Current.ToString());
		sb.AppendFormat("{0} ", A[ind]);

		ce.MoveNext();

		ind = int.Parse(ce.Current.ToString());
		sb.AppendFormat("{0} ", B[ind]);

		ce.MoveNext();

		ind = int.Parse(ce.Current.ToString());
		sb.AppendFormat("{0} ", LeadC[ind]);

		ce.MoveNext();

		ind = int.Parse(ce.Current.ToString());
		sb.AppendFormat("{0}.", C[ind]);

		ce.MoveNext();

		ind = int.Parse(ce.Current.ToString());
		string s = D[ind];

		ce.MoveNext();

		if(s.Contains("{")) {
			string f = food[Random.Range(0, food.Length)];
			s = string.Format(s, f) as string;
			sbFormat.Append(f);
		}

		return null;
	}
}
