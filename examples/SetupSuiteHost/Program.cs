/*
 * Runs one public instance method of CustomActions, chosen by name, that takes an object and
 * returns uint. It passes the method a SuiteExtension filled from the NAME=value arguments, then
 * prints the return code and every property in ordinal key order. Missing arguments, an unknown
 * action or a malformed argument print to standard error and return 2.
 */
using System;
using System.Linq;
using System.Reflection;
using SetupHelperCommon;

namespace SetupSuiteHost
{
    /// <summary>
    /// Runs one install-suite action of SetupHelperCommon the way the suite does: by name, on the
    /// suite extension, then prints the return code and the properties.
    /// Usage: SetupSuiteHost ActionName [NAME=value ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: SetupSuiteHost ActionName [NAME=value ...]");
                return 2;
            }

            // GetMethod matches only the overload with one object parameter. The uint check then
            // rejects a method of that shape that returns something else.
            MethodInfo action = typeof(CustomActions).GetMethod(args[0], BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(object) }, null);
            if (action == null || action.ReturnType != typeof(uint))
            {
                Console.Error.WriteLine($"No suite action named {args[0]}. Suite actions:");
                foreach (MethodInfo method in typeof(CustomActions).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m.ReturnType == typeof(uint) && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(object)))
                {
                    Console.Error.WriteLine("  " + method.Name);
                }

                return 2;
            }

            SuiteExtension extension = new SuiteExtension();
            foreach (string arg in args.Skip(1))
            {
                int equals = arg.IndexOf('=');
                // This check rejects both a missing = and an empty name such as =x. The value may
                // be empty, as in NAME=.
                if (equals <= 0)
                {
                    Console.Error.WriteLine($"Not a NAME=value argument: {arg}");
                    return 2;
                }

                // Splits at the first =, so A=b=c sets A to b=c.
                extension.set_Property(arg.Substring(0, equals), arg.Substring(equals + 1));
            }

            // An exception thrown by the action arrives wrapped in a TargetInvocationException.
            uint returnCode = (uint)action.Invoke(new CustomActions(), new object[] { extension });

            Console.WriteLine($"Return code: {returnCode}");
            Console.WriteLine("Properties:");
            foreach (var property in extension.Properties.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                Console.WriteLine($"  {property.Key}={property.Value}");
            }

            return 0;
        }
    }
}
