/// <summary>
/// Two-valued team identifier with the members A and B.
/// </summary>
public enum Team
{
    A,
    B
}
