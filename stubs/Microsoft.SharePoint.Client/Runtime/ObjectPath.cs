// Stand-in for the CSOM object paths and actions (the <ObjectPaths> and <Actions> of a ProcessQuery request).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Xml;

namespace Microsoft.SharePoint.Client
{
    /// <summary>How the server finds an object: a static property, a property or method of a parent, a constructor or an identity.</summary>
    public abstract class ObjectPath
    {
        internal ObjectPath(ClientRuntimeContext context, ObjectPath parent)
        {
            this.Id = context.NextId();
            this.Parent = parent;
        }

        internal int Id { get; private set; }

        internal ObjectPath Parent { get; private set; }

        internal void Collect(Dictionary<int, ObjectPath> paths)
        {
            for (ObjectPath path = this; path != null; path = path.Parent)
            {
                paths[path.Id] = path;
                path.CollectParameters(paths);
            }
        }

        internal virtual void CollectParameters(Dictionary<int, ObjectPath> paths)
        {
        }

        internal abstract void WriteTo(XmlWriter writer);

        protected void WriteStart(XmlWriter writer, string name)
        {
            writer.WriteStartElement(name, ClientRuntimeContext.ClientQueryNamespace);
            writer.WriteAttributeString("Id", this.Id.ToString(CultureInfo.InvariantCulture));
            if (this.Parent != null)
            {
                writer.WriteAttributeString("ParentId", this.Parent.Id.ToString(CultureInfo.InvariantCulture));
            }
        }
    }

    internal sealed class ObjectPathStaticProperty : ObjectPath
    {
        private readonly string typeId;
        private readonly string name;

        public ObjectPathStaticProperty(ClientRuntimeContext context, string typeId, string name)
            : base(context, null)
        {
            this.typeId = typeId;
            this.name = name;
        }

        internal override void WriteTo(XmlWriter writer)
        {
            this.WriteStart(writer, "StaticProperty");
            writer.WriteAttributeString("TypeId", this.typeId);
            writer.WriteAttributeString("Name", this.name);
            writer.WriteEndElement();
        }
    }

    internal sealed class ObjectPathProperty : ObjectPath
    {
        private readonly string name;

        public ObjectPathProperty(ClientRuntimeContext context, ObjectPath parent, string name)
            : base(context, parent)
        {
            this.name = name;
        }

        internal override void WriteTo(XmlWriter writer)
        {
            this.WriteStart(writer, "Property");
            writer.WriteAttributeString("Name", this.name);
            writer.WriteEndElement();
        }
    }

    internal sealed class ObjectPathMethod : ObjectPath
    {
        private readonly string name;
        private readonly object[] parameters;

        public ObjectPathMethod(ClientRuntimeContext context, ObjectPath parent, string name, params object[] parameters)
            : base(context, parent)
        {
            this.name = name;
            this.parameters = parameters ?? new object[0];
        }

        internal override void CollectParameters(Dictionary<int, ObjectPath> paths)
        {
            ClientValueWriter.CollectPaths(this.parameters, paths);
        }

        internal override void WriteTo(XmlWriter writer)
        {
            this.WriteStart(writer, "Method");
            writer.WriteAttributeString("Name", this.name);
            ClientValueWriter.WriteParameters(writer, this.parameters);
            writer.WriteEndElement();
        }
    }

    internal sealed class ObjectPathConstructor : ObjectPath
    {
        private readonly string typeId;
        private readonly object[] parameters;

        public ObjectPathConstructor(ClientRuntimeContext context, string typeId, params object[] parameters)
            : base(context, null)
        {
            this.typeId = typeId;
            this.parameters = parameters ?? new object[0];
        }

        internal override void CollectParameters(Dictionary<int, ObjectPath> paths)
        {
            ClientValueWriter.CollectPaths(this.parameters, paths);
        }

        internal override void WriteTo(XmlWriter writer)
        {
            this.WriteStart(writer, "Constructor");
            writer.WriteAttributeString("TypeId", this.typeId);
            ClientValueWriter.WriteParameters(writer, this.parameters);
            writer.WriteEndElement();
        }
    }

    /// <summary>An object the server named by its _ObjectIdentity_ in an earlier answer.</summary>
    internal sealed class ObjectPathIdentity : ObjectPath
    {
        private readonly string name;

        public ObjectPathIdentity(ClientRuntimeContext context, string name)
            : base(context, null)
        {
            this.name = name;
        }

        internal override void WriteTo(XmlWriter writer)
        {
            this.WriteStart(writer, "Identity");
            writer.WriteAttributeString("Name", this.name);
            writer.WriteEndElement();
        }
    }

    /// <summary>One action of a request; the answer carries its result under its id.</summary>
    internal abstract class ClientAction
    {
        internal int Id { get; set; }

        internal abstract void CollectPaths(Dictionary<int, ObjectPath> paths);

        internal abstract void WriteTo(XmlWriter writer);

        internal virtual void SetResult(object value)
        {
        }
    }

    /// <summary>Reads properties of an object (and of its child items when it is a collection).</summary>
    internal sealed class QueryAction : ClientAction
    {
        private readonly ClientObject clientObject;
        private readonly ClientQuery query;

        public QueryAction(ClientObject clientObject, ClientQuery query)
        {
            this.clientObject = clientObject;
            this.query = query;
        }

        internal override void CollectPaths(Dictionary<int, ObjectPath> paths)
        {
            this.clientObject.Path.Collect(paths);
        }

        internal override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("Query", ClientRuntimeContext.ClientQueryNamespace);
            writer.WriteAttributeString("Id", this.Id.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ObjectPathId", this.clientObject.Path.Id.ToString(CultureInfo.InvariantCulture));
            this.query.WriteTo(writer, "Query");
            if (this.query.ChildItemQuery != null)
            {
                this.query.ChildItemQuery.WriteTo(writer, "ChildItemQuery");
            }
            writer.WriteEndElement();
        }

        internal override void SetResult(object value)
        {
            this.clientObject.LoadFromJson(value);
        }
    }

    /// <summary>Calls a method of an object on the server; its return value goes into a <see cref="ClientResult{T}"/>.</summary>
    internal sealed class MethodAction : ClientAction
    {
        private readonly ObjectPath path;
        private readonly string name;
        private readonly object[] parameters;
        private readonly Action<object> setResult;

        public MethodAction(ObjectPath path, string name, object[] parameters, Action<object> setResult)
        {
            this.path = path;
            this.name = name;
            this.parameters = parameters ?? new object[0];
            this.setResult = setResult;
        }

        internal override void CollectPaths(Dictionary<int, ObjectPath> paths)
        {
            this.path.Collect(paths);
            ClientValueWriter.CollectPaths(this.parameters, paths);
        }

        internal override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("Method", ClientRuntimeContext.ClientQueryNamespace);
            writer.WriteAttributeString("Name", this.name);
            writer.WriteAttributeString("Id", this.Id.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ObjectPathId", this.path.Id.ToString(CultureInfo.InvariantCulture));
            ClientValueWriter.WriteParameters(writer, this.parameters);
            writer.WriteEndElement();
        }

        internal override void SetResult(object value)
        {
            if (this.setResult != null)
            {
                this.setResult(value);
            }
        }
    }

    /// <summary>Calls a static method of a server type.</summary>
    internal sealed class StaticMethodAction : ClientAction
    {
        private readonly string typeId;
        private readonly string name;
        private readonly object[] parameters;

        public StaticMethodAction(string typeId, string name, params object[] parameters)
        {
            this.typeId = typeId;
            this.name = name;
            this.parameters = parameters ?? new object[0];
        }

        internal override void CollectPaths(Dictionary<int, ObjectPath> paths)
        {
            ClientValueWriter.CollectPaths(this.parameters, paths);
        }

        internal override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("StaticMethod", ClientRuntimeContext.ClientQueryNamespace);
            writer.WriteAttributeString("TypeId", this.typeId);
            writer.WriteAttributeString("Name", this.name);
            writer.WriteAttributeString("Id", this.Id.ToString(CultureInfo.InvariantCulture));
            ClientValueWriter.WriteParameters(writer, this.parameters);
            writer.WriteEndElement();
        }
    }

    /// <summary>The properties asked for one object: scalar names, child objects and, for a collection, its items.</summary>
    internal sealed class ClientQuery
    {
        public ClientQuery()
        {
            this.ScalarProperties = new List<string>();
            this.ChildProperties = new Dictionary<string, ClientQuery>();
        }

        public bool SelectAllProperties { get; set; }

        public List<string> ScalarProperties { get; private set; }

        public Dictionary<string, ClientQuery> ChildProperties { get; private set; }

        public ClientQuery ChildItemQuery { get; set; }

        /// <summary>Adds what one retrieval expression (x => x.A, x => x.A.B, x => x.Include(...), x => x.A.Include(...)) asks for.</summary>
        public static void Parse(Expression body, ParameterExpression parameter, ClientQuery query)
        {
            body = StripConvert(body);

            MethodCallExpression call = body as MethodCallExpression;
            if (call != null && (call.Method.Name == "Include" || call.Method.Name == "IncludeWithDefaultProperties"))
            {
                ClientQuery target = ResolveTarget(call.Arguments[0], parameter, query);
                if (target.ChildItemQuery == null)
                {
                    target.ChildItemQuery = new ClientQuery { SelectAllProperties = call.Method.Name == "IncludeWithDefaultProperties" };
                }

                NewArrayExpression lambdas = call.Arguments[1] as NewArrayExpression;
                if (lambdas != null)
                {
                    foreach (Expression item in lambdas.Expressions)
                    {
                        LambdaExpression lambda = StripQuote(item) as LambdaExpression;
                        if (lambda != null)
                        {
                            Parse(lambda.Body, lambda.Parameters[0], target.ChildItemQuery);
                        }
                    }
                }
                return;
            }

            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new NotSupportedException("Unsupported retrieval expression: " + body);
            }

            ClientQuery owner = ResolveTarget(member.Expression, parameter, query);
            if (typeof(ClientObject).IsAssignableFrom(member.Type))
            {
                ClientQuery child = GetChild(owner, member.Member.Name);
                child.SelectAllProperties = true;
                if (typeof(ClientObjectCollection).IsAssignableFrom(member.Type) && child.ChildItemQuery == null)
                {
                    child.ChildItemQuery = new ClientQuery { SelectAllProperties = true };
                }
            }
            else if (!owner.ScalarProperties.Contains(member.Member.Name))
            {
                owner.ScalarProperties.Add(member.Member.Name);
            }
        }

        private static ClientQuery ResolveTarget(Expression expression, ParameterExpression parameter, ClientQuery query)
        {
            expression = StripConvert(expression);
            if (expression == parameter || expression is ParameterExpression)
            {
                return query;
            }

            MemberExpression member = expression as MemberExpression;
            if (member == null)
            {
                throw new NotSupportedException("Unsupported retrieval expression: " + expression);
            }

            return GetChild(ResolveTarget(member.Expression, parameter, query), member.Member.Name);
        }

        private static ClientQuery GetChild(ClientQuery owner, string name)
        {
            ClientQuery child;
            if (!owner.ChildProperties.TryGetValue(name, out child))
            {
                child = new ClientQuery();
                owner.ChildProperties.Add(name, child);
            }

            return child;
        }

        private static Expression StripConvert(Expression expression)
        {
            while (expression != null && (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked))
            {
                expression = ((UnaryExpression)expression).Operand;
            }

            return expression;
        }

        private static Expression StripQuote(Expression expression)
        {
            while (expression != null && expression.NodeType == ExpressionType.Quote)
            {
                expression = ((UnaryExpression)expression).Operand;
            }

            return expression;
        }

        internal void WriteTo(XmlWriter writer, string elementName)
        {
            writer.WriteStartElement(elementName, ClientRuntimeContext.ClientQueryNamespace);
            writer.WriteAttributeString("SelectAllProperties", this.SelectAllProperties ? "true" : "false");
            writer.WriteStartElement("Properties", ClientRuntimeContext.ClientQueryNamespace);

            foreach (string name in this.ScalarProperties)
            {
                writer.WriteStartElement("Property", ClientRuntimeContext.ClientQueryNamespace);
                writer.WriteAttributeString("Name", name);
                writer.WriteAttributeString("ScalarProperty", "true");
                writer.WriteEndElement();
            }

            foreach (KeyValuePair<string, ClientQuery> child in this.ChildProperties)
            {
                writer.WriteStartElement("Property", ClientRuntimeContext.ClientQueryNamespace);
                writer.WriteAttributeString("Name", child.Key);
                writer.WriteAttributeString("SelectAll", child.Value.SelectAllProperties ? "true" : "false");
                child.Value.WriteTo(writer, "Query");
                if (child.Value.ChildItemQuery != null)
                {
                    child.Value.ChildItemQuery.WriteTo(writer, "ChildItemQuery");
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }

    /// <summary>A value object sent as a parameter (a CAML query, a keyword query, ...).</summary>
    public abstract class ClientValueObject
    {
        internal abstract string TypeId { get; }

        internal abstract void WriteProperties(XmlWriter writer);

        internal static void WriteProperty(XmlWriter writer, string name, object value)
        {
            writer.WriteStartElement("Property", ClientRuntimeContext.ClientQueryNamespace);
            writer.WriteAttributeString("Name", name);
            ClientValueWriter.WriteValue(writer, value);
            writer.WriteEndElement();
        }
    }

    /// <summary>Writes parameter values in the request XML.</summary>
    internal static class ClientValueWriter
    {
        public static void CollectPaths(object[] parameters, Dictionary<int, ObjectPath> paths)
        {
            foreach (object parameter in parameters)
            {
                ClientObject clientObject = parameter as ClientObject;
                if (clientObject != null)
                {
                    clientObject.Path.Collect(paths);
                }
            }
        }

        public static void WriteParameters(XmlWriter writer, object[] parameters)
        {
            writer.WriteStartElement("Parameters", ClientRuntimeContext.ClientQueryNamespace);
            foreach (object parameter in parameters)
            {
                writer.WriteStartElement("Parameter", ClientRuntimeContext.ClientQueryNamespace);
                WriteValue(writer, parameter);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public static void WriteValue(XmlWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteAttributeString("Type", "Null");
            }
            else if (value is ClientObject)
            {
                writer.WriteAttributeString("ObjectPathId", ((ClientObject)value).Path.Id.ToString(CultureInfo.InvariantCulture));
            }
            else if (value is ClientValueObject)
            {
                ClientValueObject valueObject = (ClientValueObject)value;
                writer.WriteAttributeString("TypeId", valueObject.TypeId);
                valueObject.WriteProperties(writer);
            }
            else if (value is string)
            {
                writer.WriteAttributeString("Type", "String");
                writer.WriteString((string)value);
            }
            else if (value is Guid)
            {
                writer.WriteAttributeString("Type", "Guid");
                writer.WriteString(((Guid)value).ToString("B"));
            }
            else if (value is bool)
            {
                writer.WriteAttributeString("Type", "Boolean");
                writer.WriteString((bool)value ? "true" : "false");
            }
            else if (value is Enum)
            {
                writer.WriteAttributeString("Type", "Enum");
                writer.WriteString(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (value is int || value is long || value is short)
            {
                // This stub labels short and long values with the Int32 type name, while the CSOM
                // client library labels them Int16 and Int64.
                writer.WriteAttributeString("Type", "Int32");
                writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is IEnumerable)
            {
                writer.WriteAttributeString("Type", "Array");
                foreach (object item in (IEnumerable)value)
                {
                    writer.WriteStartElement("Object", ClientRuntimeContext.ClientQueryNamespace);
                    WriteValue(writer, item);
                    writer.WriteEndElement();
                }
            }
            else
            {
                writer.WriteAttributeString("Type", "String");
                writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
