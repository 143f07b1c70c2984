/*
 * Broadcasts a configured Messenger message, optionally after a delay. When type asks for it,
 * param is first parsed as an int or a float.
 */
using UnityEngine;

public class MessageTool : MonoBehaviour
{
	public enum Type
	{
		None,
		Int,
		Float,
		String
	}
	
	public string param;
	public float delay;
	public string message = "Set_XP";
	public Type type = Type.Int;
	
	public void Execute()
	{
		if(delay > 0)
			Invoke("Go", delay);
		else
			Go ();
	}
	
	private void Go()
	{

		switch(type)
		{
		case Type.None:
			Messenger.Broadcast(message);
			break;
		case Type.Int:
			// int.Parse throws on a param that is not a whole number, and the message is then not
			// sent.
			Messenger.Broadcast<int>(message,int.Parse(param));
			break;
		case Type.String:
			Messenger.Broadcast<string>(message,param);
			break;
		case Type.Float:
			Messenger.Broadcast<float>(message,float.Parse(param));
			break;
		default:
			break;
		}
		
	}
}
