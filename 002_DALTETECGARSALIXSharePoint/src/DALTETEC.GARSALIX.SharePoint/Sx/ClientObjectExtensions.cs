namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using System;
    using System.Linq.Expressions;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// GetPropertyName accepts only x =&gt; x.Prop, or the Convert node the compiler adds when a
    /// value-type property is boxed to object. Any other expression shape throws
    /// InvalidCastException.
    /// </summary>
    public static class ClientObjectExtensions
    {
        /// <summary>
        /// Checks whether the specified property of the specified client object is available 
        /// or was explicitly instantiated without issuing a forced query to the server.
        /// </summary>
        /// <typeparam name="T">The type of the client object.</typeparam>
        /// <param name="clientObject">The client object to check.</param>
        /// <param name="property">Expression with the property to check.</param>
        /// <returns>True if the specified property is available or instantiated, false otherwise.</returns>
        public static bool IsPropertyAvailableOrInstantiated<T>(this T clientObject, Expression<Func<T, object>> property) where T: ClientObject
        {
            // Get the name of the property
            var propertyName = GetPropertyName(property);

            // Check if the property is a collection
            var propertyIsCollection = typeof(ClientObjectCollection).IsAssignableFrom(property.Body.Type);

            // If property is not a collection, just call IsPropertyAvailable
            if (!propertyIsCollection) {
                // Neither check queries the server. The choice follows the static type of the
                // expression body, so a collection property is tested by instantiation rather than
                // by loaded value.
                return clientObject.IsPropertyAvailable(propertyName);
            }

            // The property is a collection, call IsObjectPropertyInstantiated instead
            return clientObject.IsObjectPropertyInstantiated(propertyName);
        }

        /// <summary>
        /// Returns the name of the property specified in an expression.
        /// </summary>
        /// <typeparam name="T">The type of the object containing the property.</typeparam>
        /// <param name="expression">Expression with the property.</param>
        /// <returns>The name of the property.</returns>
        public static string GetPropertyName<T>(Expression<Func<T, object>> expression)
        {
            // Check if the body of the lambda expression is a member expression 
            if (expression.Body is MemberExpression) {
                // Body is a member expression, return the property name
                return ((MemberExpression)expression.Body).Member.Name;
            }

            // Cast the body of the lambda expression to an unary expression
            var body = (UnaryExpression)expression.Body;

            // Return the name of the expression operand
            return ((MemberExpression)body.Operand).Member.Name;
        }
    }
}
