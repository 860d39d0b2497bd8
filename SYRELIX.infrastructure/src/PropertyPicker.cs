using System;
using System.Linq.Expressions;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// Gets property names from lambdas, so PropertyChanged filters survive a rename.
    /// </summary>
    public static class PropertyPicker
    {
        /// <summary>
        /// Returns the name of the property the lambda reads, e.g. "SelectedDevice" for
        /// <c>() => ViewModel.SelectedDevice</c>.
        /// </summary>
        /// <exception cref="ArgumentException">The lambda does not read a property or field.</exception>
        public static string FromLambda<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            var member = propertyExpression.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression does not read a property.", "propertyExpression");
            }
            return member.Member.Name;
        }
    }
}
