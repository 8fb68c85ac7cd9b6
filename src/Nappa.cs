/// <summary>
/// Character that uses BaseCharacter's behaviour unchanged, adding nothing of its own.
/// </summary>
public class Nappa : BaseCharacter {
}
