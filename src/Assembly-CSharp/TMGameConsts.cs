/*
 * A static flag is shared across the program, and Reset puts it back to true, matching its
 * initializer.
 */
#region Using directives


#endregion

public static class TMGameConsts
{
    public static void Reset()
    {
        useGracePeriod = true;
    }

    public static bool useGracePeriod = true;
}
