/*
 * Reports whether a method has no IL body and is both public and static, as extern P/Invoke
 * declarations are.
 */
using System.Reflection;

namespace DISNet
{
    public static class Extensions
    {
        public static bool IsExtern(this MethodInfo method)
        {
            if (method.GetMethodBody() != null)
                return false;

            return method.IsStatic && method.IsPublic;
        }
    }
}
