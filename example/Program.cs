using System;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;

namespace RunActions
{
    /// <summary>
    /// Plays Windows Installer's part for WIX_LifeView.dll: opens one session over the msi.dll
    /// stand-in, then walks the arguments in order. NAME=VALUE sets a property, and any other
    /// argument names a custom action, which is called with the session.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            Session session = Session.FromHandle((IntPtr)1, false);

            foreach (string sArg in args)
            {
                int nEquals = sArg.IndexOf('=');
                if (nEquals > 0)
                {
                    session[sArg.Substring(0, nEquals)] = sArg.Substring(nEquals + 1);
                    continue;
                }

                MethodInfo action = typeof(WIX_LifeView.CustomActions).GetMethod(sArg, BindingFlags.Public | BindingFlags.Static);
                if (action == null || !action.IsDefined(typeof(CustomActionAttribute), false))
                {
                    Console.Error.WriteLine(sArg + ": no such custom action in WIX_LifeView.dll");
                    return 1;
                }

                ActionResult result;
                try
                {
                    result = (ActionResult)action.Invoke(null, new object[] { session });
                }
                catch (TargetInvocationException E)
                {
                    // As the installer's managed-action host does, an exception counts as Failure.
                    Console.WriteLine(sArg + " threw " + E.InnerException);
                    result = ActionResult.Failure;
                }

                Console.WriteLine(sArg + ": " + result);
            }

            return 0;
        }
    }
}
