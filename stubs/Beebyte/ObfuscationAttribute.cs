// Stand-in for Beebyte Obfuscator's [Obfuscation] attribute: marks code the obfuscator leaves alone; it has no effect here.
using System;

namespace Beebyte.Obfuscator
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
	public sealed class ObfuscationAttribute : Attribute
	{
		public bool Exclude { get; set; } = true;
		public bool ApplyToMembers { get; set; } = true;
		public bool ExcludeApplication { get; set; }
	}
}
