/// <summary>
/// Mathf for doubles.
/// </summary>
public static class Mathd
{
    public static double Max(double a, double b)
    {
        return a > b ? a : b;
    }
}
