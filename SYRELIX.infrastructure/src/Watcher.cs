using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// Guard checks for the arguments services and presenters receive in their constructors.
    /// </summary>
    public static class Watcher
    {
        /// <summary>
        /// Checks each argument named by a lambda such as <c>() => messageService</c>, and throws one
        /// ArgumentNullException naming every argument that is null.
        /// </summary>
        /// <param name="arguments">One lambda per argument, each returning the argument.</param>
        /// <exception cref="ArgumentNullException">One or more arguments are null.</exception>
        public static void AssertNotNull(params Expression<Func<object>>[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            var nullNames = new List<string>();
            foreach (var argument in arguments)
            {
                if (argument == null)
                {
                    throw new ArgumentNullException("arguments");
                }

                var member = GetMember(argument.Body);
                if (GetValue(member, argument) == null)
                {
                    nullNames.Add(member != null ? member.Member.Name : argument.Body.ToString());
                }
            }

            if (nullNames.Count > 0)
            {
                string names = string.Join(", ", nullNames);
                throw new ArgumentNullException(names, "Argument(s) must not be null: " + names);
            }
        }

        #region ** helpers

        /// <summary>
        /// The member access inside the lambda; a value type argument arrives wrapped in a Convert.
        /// </summary>
        private static MemberExpression GetMember(Expression body)
        {
            var unary = body as UnaryExpression;
            if (unary != null && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }
            return body as MemberExpression;
        }

        /// <summary>
        /// A captured argument is a field of the closure object, read directly; anything else is
        /// evaluated by compiling the lambda.
        /// </summary>
        private static object GetValue(MemberExpression member, Expression<Func<object>> argument)
        {
            var closure = member != null ? member.Expression as ConstantExpression : null;
            var field = member != null ? member.Member as FieldInfo : null;
            if (closure != null && field != null)
            {
                return field.GetValue(closure.Value);
            }
            return argument.Compile()();
        }

        #endregion
    }
}
