public static class MathUtils
{
    /// <summary>
    /// Maps value from the range inMin..inMax onto outMin..outMax, without clamping; for example
    /// 8.5 in 5..12 onto 12..22 gives 17.
    /// </summary>
    public static float Map(float value, float inMin, float inMax, float outMin, float outMax)
    {
        return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
    }
}
