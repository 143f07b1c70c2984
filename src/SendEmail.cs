/*
 * Component with a private Send method taking an email subject and body.
 */
using UnityEngine;

public class SendEmail : MonoBehaviour {
	
	private void Send(string subject, string body)
	{
	}
}
