/// <summary>
/// Declares no members, so implementing it requires nothing.
/// </summary>
public interface IEncyclopediaEntry
{
}
