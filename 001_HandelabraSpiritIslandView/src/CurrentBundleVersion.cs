/// <summary>
/// Static constants for the app's bundle identifier, version string and version code.
/// </summary>
public class CurrentBundleVersion
{
	public static readonly string bundleIdentifier = "com.handelabra.SpiritIsland";
	public static readonly string version = "1.0.1";
	public static readonly int versionCode = 106;

}
