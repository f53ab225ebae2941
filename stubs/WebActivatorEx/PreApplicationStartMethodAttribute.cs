// Stands in for WebActivatorEx (not served by NuGet here): [assembly: WebActivatorEx.PreApplicationStartMethod(type,
// method)] and the start that runs those methods. ASP.NET runs ActivationManager.Run before the application starts
// (System.Web's own PreApplicationStartMethod on this assembly); it calls the static method that every assembly in
// the application's bin folder names with the attribute.
using System;
using System.IO;
using System.Reflection;
using System.Web;

[assembly: System.Web.PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PreApplicationStartMethodAttribute : Attribute
    {
        public PreApplicationStartMethodAttribute(Type type, string methodName)
        {
            Type = type;
            MethodName = methodName;
        }

        public Type Type { get; }
        public string MethodName { get; }

        public void InvokeMethod() => Type.GetMethod(MethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
    }

    public static class ActivationManager
    {
        static bool hasRun;

        public static void Run()
        {
            if (hasRun) return;
            hasRun = true;
            string bin = HttpRuntime.BinDirectory ?? AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(bin, "*.dll"))
            {
                Assembly assembly;
                try { assembly = Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                catch (BadImageFormatException) { continue; }
                foreach (PreApplicationStartMethodAttribute start in assembly.GetCustomAttributes(typeof(PreApplicationStartMethodAttribute), false))
                    start.InvokeMethod();
            }
        }
    }
}
