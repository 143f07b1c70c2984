using System;

// The start: does Unity's part for the first scene ("Start") and steps the engine stand-in's frames.
public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("Monster hotel: the engine stand-in is not yet built.");
		return 0;
	}
}
