/*
 * Wraps a UILabel so plain text keeps the label's own color while inline color tags still apply:
 * that color is captured as a tag and the label itself is set to white.
 */
using UnityEngine;
using System.Text;

[RequireComponent (typeof(UILabel))]
public class ColorizedLabel : MonoBehaviour{
	private UILabel label;

	private StringBuilder dialogueBuilder = new StringBuilder(256);
	private string ogTextColor;

	public string text { get { return label.text; } set { Set(value); } }

	void Init(){
		label = GetComponent<UILabel>();
		ogTextColor = string.Format("[{0}]", NGUIText.EncodeColor(label.color));
		label.color = Color.white;
	}

	void Start(){
		if(label==null){
			Init();
		}
	}


	/// <summary>
	/// With the captured tag written as [C], "Hi [ff0000]Bob[-]!" becomes "[C]Hi
	/// [-][ff0000]Bob[-][C]![-]": the default color closes before a tag and reopens after each [-].
	/// </summary>
	public string Encode(string text){
		dialogueBuilder.Length = 0;
		dialogueBuilder.Append(ogTextColor);
		bool needsColor = true;
		for(int i =0; i< text.Length; i++){
			char c = text[i];
			if(c=='[' && needsColor){
				dialogueBuilder.AppendFormat("{0}{1}","[-]",c);
				needsColor = false;
			}else if(c==']' && text[i-1]=='-'){
				needsColor = true;
				dialogueBuilder.AppendFormat("{0}{1}",c,ogTextColor);
			}else{
				dialogueBuilder.Append(c);
			}
		}
		dialogueBuilder.Append("[-]");
		return dialogueBuilder.ToString();
	}

	public void Set(string text){
		if(label==null){
			Init();
		}
		label.text = string.IsNullOrEmpty(text)? string.Empty : Encode(text.Trim());
	}
}
