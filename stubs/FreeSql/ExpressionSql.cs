// Stand-in for FreeSql's expression parser (FreeSql package, not served): a Where lambda as SQL.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using FreeSql.Internal.Model;

namespace FreeSql.Internal
{
    /// <summary>
    /// Translates the forms the project writes: ==, !=, &amp;&amp;, || and string.Contains on an entity
    /// property. A part that doesn't read the entity (a constant, a local, a field of a closure) is
    /// evaluated and sent as a parameter; a null value compares with IS NULL / IS NOT NULL.
    /// </summary>
    internal static class ExpressionSql
    {
        public static string Translate(LambdaExpression lambda, TableInfo table, List<object> values) =>
            new Translator(lambda.Parameters[0], table, values).Predicate(lambda.Body);

        private class Translator
        {
            private readonly ParameterExpression _entity;
            private readonly TableInfo _table;
            private readonly List<object> _values;

            public Translator(ParameterExpression entity, TableInfo table, List<object> values)
            {
                _entity = entity;
                _table = table;
                _values = values;
            }

            /// <summary>A condition; one that doesn't read the entity is decided here (1 = 1 or 1 = 0).</summary>
            public string Predicate(Expression e) => ReadsEntity(e) ? Sql(e) : (bool)Evaluate(e) ? "1 = 1" : "1 = 0";

            public string Sql(Expression e)
            {
                if (!ReadsEntity(e))
                    return AdoProvider.Param(Evaluate(e), _values);
                switch (e.NodeType)
                {
                    case ExpressionType.AndAlso:
                    case ExpressionType.OrElse:
                        var logical = (BinaryExpression)e;
                        return "(" + Predicate(logical.Left) + (e.NodeType == ExpressionType.AndAlso ? " AND " : " OR ") + Predicate(logical.Right) + ")";
                    case ExpressionType.Equal:
                    case ExpressionType.NotEqual:
                        var compare = (BinaryExpression)e;
                        var equal = e.NodeType == ExpressionType.Equal;
                        if (IsNull(compare.Right))
                            return Sql(compare.Left) + (equal ? " IS NULL" : " IS NOT NULL");
                        if (IsNull(compare.Left))
                            return Sql(compare.Right) + (equal ? " IS NULL" : " IS NOT NULL");
                        return Sql(compare.Left) + (equal ? " = " : " <> ") + Sql(compare.Right);
                    case ExpressionType.Convert:
                    case ExpressionType.ConvertChecked:
                        return Sql(((UnaryExpression)e).Operand);
                    // Only a property read straight off the lambda's parameter becomes a column
                    // here; FreeSql also follows navigation properties such as a.Parent.Name
                    // through joins.
                    case ExpressionType.MemberAccess when ((MemberExpression)e).Expression == _entity:
                        var name = ((MemberExpression)e).Member.Name;
                        var column = _table.Columns.Find(c => c.Property.Name == name)
                            ?? throw new NotSupportedException($"FreeSql stand-in: {_table.Type.Name}.{name} has no column");
                        return AdoProvider.Quote(column.Name);
                    case ExpressionType.Call when e is MethodCallExpression call && call.Method.DeclaringType == typeof(string)
                        && call.Method.Name == nameof(string.Contains) && call.Arguments.Count == 1 && !ReadsEntity(call.Arguments[0]):
                        var text = Evaluate(call.Arguments[0])?.ToString();
                        var pattern = "%" + text?.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[") + "%";
                        return Sql(call.Object) + " LIKE " + AdoProvider.Param(pattern, _values) + " ESCAPE '\\'";
                }
                // Forms other than ==, !=, &&, ||, casts, an entity property and string.Contains
                // throw in this stub, while FreeSql also translates comparisons such as < and >
                // and calls such as StartsWith.
                throw new NotSupportedException("FreeSql stand-in: cannot translate " + e);
            }

            private bool IsNull(Expression e) => !ReadsEntity(e) && Evaluate(e) == null;

            private bool ReadsEntity(Expression e)
            {
                var finder = new EntityFinder(_entity);
                finder.Visit(e);
                return finder.Found;
            }

            private static object Evaluate(Expression e)
            {
                var value = e is ConstantExpression constant ? constant.Value
                    : Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile(true)();
                return value != null && value.GetType().IsEnum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
            }
        }

        private class EntityFinder : ExpressionVisitor
        {
            private readonly ParameterExpression _entity;
            public bool Found;

            public EntityFinder(ParameterExpression entity) => _entity = entity;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found |= node == _entity;
                return node;
            }
        }
    }
}
