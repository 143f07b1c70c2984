// Listeners that answer Messenger.Request; the first type argument is the answer's type.
public delegate R RequestCallback<R>();
public delegate R RequestCallback<R, T>(T arg1);
public delegate R RequestCallback<R, T, U>(T arg1, U arg2);
public delegate R RequestCallback<R, T, U, V>(T arg1, U arg2, V arg3);
