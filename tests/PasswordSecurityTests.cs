/*
 * Checks that PasswordSecurity.CreateHash repeats for the same password and salt, and changes when
 * either one changes.
 */
using Xunit;

public class PasswordSecurityTests
{
	[Fact]
	public void HashMatchesOnlyTheSamePasswordAndSalt()
	{
		string salt = PasswordSecurity.GenerateSalt();
		string hash = PasswordSecurity.CreateHash("monster", salt);

		Assert.Equal(hash, PasswordSecurity.CreateHash("monster", salt));
		Assert.NotEqual(hash, PasswordSecurity.CreateHash("monsters", salt));
		Assert.NotEqual(hash, PasswordSecurity.CreateHash("monster", PasswordSecurity.GenerateSalt()));
	}
}
