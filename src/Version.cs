/// <summary>
/// Holds a version string, "1.0.0" unless overwritten, in a static, writable field.
/// </summary>
public class Version
{
    public static string m_Version = "1.0.0";
}
