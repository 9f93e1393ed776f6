/*
 * Exposes the Android resource ID constants under the app's namespace.
 */
namespace TennisPadel;

public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant { }
