using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine stand-in and the game's Messenger are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
	// The tests may be built outside the checkout, where the engine cannot find Resources/ by itself.
	[ModuleInitializer]
	internal static void PointAtResources()
	{
		Engine.ResourcesRoot = Path.GetFullPath(Path.Combine(SourceFolder(), "..", "Resources"));
	}

	static string SourceFolder([CallerFilePath] string path = "")
	{
		return Path.GetDirectoryName(path);
	}
}
