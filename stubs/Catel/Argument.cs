// Stand-in for Catel's argument checks (Catel is not served by the package registry).
using System;
using System.Linq.Expressions;

namespace Catel
{
    public static class Argument
    {
        public static void IsNotNull(string paramName, object paramValue)
        {
            if (paramValue == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        public static void IsNotNull<T>(Expression<Func<T>> expression)
        {
            var member = (MemberExpression)expression.Body;
            IsNotNull(member.Member.Name, expression.Compile()());
        }
    }
}
