/*
 * Process-wide singleton that loads the shared JavaScript library from an embedded resource of its
 * own assembly and keeps the decoded text. The resource name is the assembly name followed by a
 * filename constant. The bytes are read through ResourcesUtility and decoded as UTF-8.
 */
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using System.Reflection;
using System.Text;

sealed class ScriptCache
{
	private readonly ResourcesUtility resourcesUtility;
	private string commonJavaScriptCode;

	private ScriptCache()
	{
		this.resourcesUtility = new ResourcesUtility();
	}

	private static readonly ScriptCache instance = new ScriptCache();

	private ResourcesUtility GetResources()
	{
		return this.resourcesUtility;
	}

	public static ScriptCache GetInstance()
	{
		return instance;
	}

	public string LoadScript()
	{
		// After the first load the resource is not read again. ScriptEngineAdapter calls this
		// method inside its own lock.
		if (this.commonJavaScriptCode != null)
		{
			return this.commonJavaScriptCode;
		}

		var epressionsAssm = GetAssembly();
		var resourceString = GetResourceName(epressionsAssm);
		byte[] resourceContent = GetResources().GetResourceByteArray(epressionsAssm, resourceString);
		this.commonJavaScriptCode = DecodeUtf8(resourceContent);
		return this.commonJavaScriptCode;
	}

	private string DecodeUtf8(byte[] byteArray)
	{
		return Encoding.UTF8.GetString(byteArray);
	}

	private Assembly GetAssembly()
	{
		return this.GetType().Assembly;
	}

	private string GetResourceName(Assembly assembly)
	{
		return assembly.GetName().Name + ConstsJavaScriptEngineBase.CommonJSFilename;
	}
}
