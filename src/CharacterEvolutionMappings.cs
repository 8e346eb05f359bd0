/// <summary>
/// A character's evolution states; each state's value is the index of the character's definition
/// that holds its art.
/// </summary>
public static class CharacterEvolutionMappings
{
    public enum EvoState
    {
        Normal
    }
}
