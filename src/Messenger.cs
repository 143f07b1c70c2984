using System;
using System.Collections.Generic;

/// <summary>
/// Messages by name. Each name keeps one delegate (several listeners of the same signature are
/// combined); Broadcast and Request call it with CurrentMessage set to the name.
/// Based on the Unify wiki "Advanced C# Messenger", with requests, CurrentMessage and
/// IsTableClean added.
/// </summary>
public static class Messenger
{
	public static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

	/// <summary>
	/// Messages whose listeners survive Cleanup.
	/// </summary>
	public static List<string> permanentMessages = new List<string>();

	private static string currentMessage;
	private static bool isTableClean;

	/// <summary>
	/// The message being dispatched, so one handler can serve several messages.
	/// </summary>
	public static string CurrentMessage
	{
		get { return currentMessage; }
	}

	/// <summary>
	/// True from Cleanup until a listener is added again; listeners of the old scene need not
	/// remove themselves while it holds.
	/// </summary>
	public static bool IsTableClean
	{
		get { return isTableClean; }
	}

	public static void MarkAsPermanent(string eventType)
	{
		if (!permanentMessages.Contains(eventType))
		{
			permanentMessages.Add(eventType);
		}
	}

	/// <summary>
	/// Removes every listener whose message is not permanent (called before each scene load).
	/// </summary>
	public static void Cleanup()
	{
		List<string> messagesToRemove = new List<string>();
		foreach (KeyValuePair<string, Delegate> pair in eventTable)
		{
			if (!permanentMessages.Contains(pair.Key))
			{
				messagesToRemove.Add(pair.Key);
			}
		}

		foreach (string message in messagesToRemove)
		{
			eventTable.Remove(message);
		}

		isTableClean = true;
	}

	#region Listeners

	/// <summary>
	/// A listener whose signature differs from the ones already on the message cannot be combined
	/// with them; it is left out and the mismatch logged.
	/// </summary>
	private static void OnListenerAdding(string eventType, Delegate listener)
	{
		if (listener == null)
		{
			return;
		}

		Delegate d;
		eventTable.TryGetValue(eventType, out d);
		if (d != null && d.GetType() != listener.GetType())
		{
			DisableLogging.Logger.LogError(string.Format("Messenger: a listener of type {0} for \"{1}\" was not added; the message's listeners are of type {2}.", Describe(listener.GetType()), eventType, Describe(d.GetType())));
			return;
		}

		eventTable[eventType] = Delegate.Combine(d, listener);
		isTableClean = false;
	}

	/// <summary>
	/// Removing a listener that is not there (e.g. after Cleanup) does nothing.
	/// </summary>
	private static void OnListenerRemoving(string eventType, Delegate listener)
	{
		Delegate d;
		if (listener == null || !eventTable.TryGetValue(eventType, out d) || d == null || d.GetType() != listener.GetType())
		{
			return;
		}

		d = Delegate.Remove(d, listener);
		if (d == null)
		{
			eventTable.Remove(eventType);
		}
		else
		{
			eventTable[eventType] = d;
		}
	}

	public static void AddListener(string eventType, Callback handler)
	{
		OnListenerAdding(eventType, handler);
	}

	public static void AddListener<T>(string eventType, Callback<T> handler)
	{
		OnListenerAdding(eventType, handler);
	}

	public static void AddListener<T, U>(string eventType, Callback<T, U> handler)
	{
		OnListenerAdding(eventType, handler);
	}

	public static void AddListener<T, U, V>(string eventType, Callback<T, U, V> handler)
	{
		OnListenerAdding(eventType, handler);
	}

	public static void AddListener<T, U, V, X>(string eventType, Callback<T, U, V, X> handler)
	{
		OnListenerAdding(eventType, handler);
	}

	public static void AddListener<R>(string eventType, RequestCallback<R> handler)
	{
		OnListenerAdding(eventType, handler);
	}

	public static void AddListener<R, T>(string eventType, RequestCallback<R, T> handler)
	{
		OnListenerAdding(eventType, handler);
	}

	public static void AddListener<R, T, U>(string eventType, RequestCallback<R, T, U> handler)
	{
		OnListenerAdding(eventType, handler);
	}

	public static void AddListener<R, T, U, V>(string eventType, RequestCallback<R, T, U, V> handler)
	{
		OnListenerAdding(eventType, handler);
	}

	public static void RemoveListener(string eventType, Callback handler)
	{
		OnListenerRemoving(eventType, handler);
	}

	public static void RemoveListener<T>(string eventType, Callback<T> handler)
	{
		OnListenerRemoving(eventType, handler);
	}

	public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler)
	{
		OnListenerRemoving(eventType, handler);
	}

	public static void RemoveListener<T, U, V>(string eventType, Callback<T, U, V> handler)
	{
		OnListenerRemoving(eventType, handler);
	}

	public static void RemoveListener<R>(string eventType, RequestCallback<R> handler)
	{
		OnListenerRemoving(eventType, handler);
	}

	public static void RemoveListener<R, T>(string eventType, RequestCallback<R, T> handler)
	{
		OnListenerRemoving(eventType, handler);
	}

	public static void RemoveListener<R, T, U>(string eventType, RequestCallback<R, T, U> handler)
	{
		OnListenerRemoving(eventType, handler);
	}

	#endregion

	#region Dispatch

	/// <summary>
	/// The listeners of a message as the asked delegate type; null when nobody listens, or when
	/// they have another signature (logged).
	/// </summary>
	private static D Find<D>(string eventType) where D : Delegate
	{
		Delegate d;
		if (!eventTable.TryGetValue(eventType, out d) || d == null)
		{
			return null;
		}

		D listeners = d as D;
		if (listeners == null)
		{
			DisableLogging.Logger.LogError(string.Format("Messenger: \"{0}\" was sent as {1}, but its listeners are of type {2}.", eventType, Describe(typeof(D)), Describe(d.GetType())));
		}
		return listeners;
	}

	private static string Describe(Type delegateType)
	{
		string name = delegateType.Name;
		int tick = name.IndexOf('`');
		if (tick >= 0)
		{
			name = name.Substring(0, tick);
		}

		Type[] args = delegateType.GetGenericArguments();
		if (args.Length == 0)
		{
			return name;
		}

		string[] argNames = new string[args.Length];
		for (int i = 0; i < args.Length; ++i)
		{
			argNames[i] = args[i].Name;
		}
		return string.Format("{0}<{1}>", name, string.Join(",", argNames));
	}

	public static void Broadcast(string eventType)
	{
		Callback callback = Find<Callback>(eventType);
		if (callback == null)
		{
			return;
		}

		string previous = currentMessage;
		currentMessage = eventType;
		try
		{
			callback();
		}
		finally
		{
			currentMessage = previous;
		}
	}

	public static void Broadcast<T>(string eventType, T arg1)
	{
		Callback<T> callback = Find<Callback<T>>(eventType);
		if (callback == null)
		{
			return;
		}

		string previous = currentMessage;
		currentMessage = eventType;
		try
		{
			callback(arg1);
		}
		finally
		{
			currentMessage = previous;
		}
	}

	public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
	{
		Callback<T, U> callback = Find<Callback<T, U>>(eventType);
		if (callback == null)
		{
			return;
		}

		string previous = currentMessage;
		currentMessage = eventType;
		try
		{
			callback(arg1, arg2);
		}
		finally
		{
			currentMessage = previous;
		}
	}

	public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3)
	{
		Callback<T, U, V> callback = Find<Callback<T, U, V>>(eventType);
		if (callback == null)
		{
			return;
		}

		string previous = currentMessage;
		currentMessage = eventType;
		try
		{
			callback(arg1, arg2, arg3);
		}
		finally
		{
			currentMessage = previous;
		}
	}

	public static void Broadcast<T, U, V, X>(string eventType, T arg1, U arg2, V arg3, X arg4)
	{
		Callback<T, U, V, X> callback = Find<Callback<T, U, V, X>>(eventType);
		if (callback == null)
		{
			return;
		}

		string previous = currentMessage;
		currentMessage = eventType;
		try
		{
			callback(arg1, arg2, arg3, arg4);
		}
		finally
		{
			currentMessage = previous;
		}
	}

	/// <summary>
	/// The listener's answer (the last one's, if several listen); default(R) when nobody listens.
	/// </summary>
	public static R Request<R>(string eventType)
	{
		RequestCallback<R> callback = Find<RequestCallback<R>>(eventType);
		if (callback == null)
		{
			return default(R);
		}

		string previous = currentMessage;
		currentMessage = eventType;
		try
		{
			return callback();
		}
		finally
		{
			currentMessage = previous;
		}
	}

	/// <summary>
	/// Short form for requests keyed by a string, e.g. Request&lt;int&gt;("GetIntProperty", key).
	/// </summary>
	public static R Request<R>(string eventType, string arg1)
	{
		return Request<R, string>(eventType, arg1);
	}

	public static R Request<R, T>(string eventType, T arg1)
	{
		RequestCallback<R, T> callback = Find<RequestCallback<R, T>>(eventType);
		if (callback == null)
		{
			return default(R);
		}

		string previous = currentMessage;
		currentMessage = eventType;
		try
		{
			return callback(arg1);
		}
		finally
		{
			currentMessage = previous;
		}
	}

	public static R Request<R, T, U>(string eventType, T arg1, U arg2)
	{
		RequestCallback<R, T, U> callback = Find<RequestCallback<R, T, U>>(eventType);
		if (callback == null)
		{
			return default(R);
		}

		string previous = currentMessage;
		currentMessage = eventType;
		try
		{
			return callback(arg1, arg2);
		}
		finally
		{
			currentMessage = previous;
		}
	}

	public static R Request<R, T, U, V>(string eventType, T arg1, U arg2, V arg3)
	{
		RequestCallback<R, T, U, V> callback = Find<RequestCallback<R, T, U, V>>(eventType);
		if (callback == null)
		{
			return default(R);
		}

		string previous = currentMessage;
		currentMessage = eventType;
		try
		{
			return callback(arg1, arg2, arg3);
		}
		finally
		{
			currentMessage = previous;
		}
	}

	#endregion
}
