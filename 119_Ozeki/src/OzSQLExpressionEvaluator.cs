/*
 * Translates a LINQ expression tree over T into an SQL condition string for TableName.
 * BuildWhereClause is the single entry point and the hub of the recursion: it tries a binary node
 * first, then dispatches by node type, and every Parse method calls back into it for child nodes,
 * passing the current node as parent. Member accesses on the lambda parameter become qualified
 * column names found through OzA_SQLColumn attributes and TableInfo. Other member accesses and
 * constants become values through OzSQLExpressionEvaulator, and a few string methods map to LIKE,
 * LOWER and UPPER. A null result means a node could not be translated, and it usually drops the
 * whole enclosing comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Ozeki
{
  /// <summary>
  /// Expression evaluator. Used for database operations.
  /// </summary>
  public class OzSQLExpressionEvaluator<T> where T : OzManagedItem, new() 
  {
    private OzSQLQuery<T> _query;

    private OzSQLTableInfo TableInfo;
    private string TableName;

    private string ParseLambaExpression(Expression expression, Expression parent)
    {
      // Only lambdas typed exactly as Func<T, bool> translate; any other lambda yields null. The
      // body is walked with the lambda as parent.
      var lambda = expression as Expression<Func<T, bool>>;
      if (lambda == null)
        return null;

      return BuildWhereClause(lambda.Body,lambda);
    }

    private string GetMemberValue(StringBuilder builder, MemberExpression operation)
    {
      if (operation == null)
        return null;

      // Reads OzA_SQLColumn, inherited ones included, from the accessed member; a member without
      // it yields null and so is not treated as a column.
      var attrs = operation.Member.GetCustomAttributes(typeof (OzA_SQLColumn), true) as OzA_SQLColumn[];
      if (attrs.Length == 0)
        return null;

      var attr = attrs[0];

      // Emits the column as TableName.name with a trailing space, for example "Users.name ", found
      // in TableInfo by the attribute's Name.
      var column = TableInfo.Columns.SingleOrDefault(x => x.SQL_Attr.Name == attr.Name);
      builder.Append(TableName).Append(".").Append(column.SQL_Attr.Name).Append(" ");
      return builder.ToString();
    }

    private string ParseMemberAccessExpression(Expression predicate, Expression parent)
    {
      var member = predicate as MemberExpression;
      if (member == null)
        return null;

      // The inner expression is tried first: for x.Name it is the parameter x, which yields the
      // column; only when that gives nothing is the member treated as a value to evaluate.
      var expStr = member.Expression != null ? BuildWhereClause(member.Expression, member) : null;
      if (!string.IsNullOrEmpty(expStr))
        return expStr;

      var val = OzSQLExpressionEvaulator.GetValue(member.Expression != null ? parent as MemberExpression : member);
      if (val == null)
        return null;

      Object v = null;
      if (val is OzManagedItem)
      {
        // A managed item in a comparison is replaced by its ID, formatted as a string value.
        v = OzSQLExpressionEvaulator.GetValue(typeof (string), ((OzManagedItem)val).ID);

      }
      else
      {
        v = OzSQLExpressionEvaulator.GetValue(val.GetType(), val);
      }
      return v.ToString();
    }


    private string ParseConstantExpression(Expression predicate, Expression parent)
    {
      var constant = predicate as ConstantExpression;
      if (constant == null)
        return null;

      Type colType = null;
      object v = null;
      // When the constant is the object behind a member access, such as a captured variable, the
      // member is evaluated for its column type and value; if that throws, the constant's own type
      // and value are used.
      if (parent is MemberExpression)
      {
        try
        {
          var parMemEx = parent as MemberExpression;
          colType = OzSQLExpressionEvaulator.GetInfoType(parMemEx, parent);
          v = OzSQLExpressionEvaulator.GetValue(parMemEx);
        }
        catch
        {
          colType = constant.Type;
          v = constant.Value;
        }
      }
      else
      {
        colType = constant.Type;
        v = constant.Value;
      }

      var val = OzSQLExpressionEvaulator.GetValue(colType,v);
      // If GetValue returns the very same object, the result is null, so only converted values
      // make it into the SQL.
      if (val != v)
        return val.ToString();

      return null;
    }

    private string ParseUnaryExpression(Expression predicate, Expression parent)
    {
      var unary = predicate as UnaryExpression;
      if (unary == null)
        return null;
      return BuildWhereClause(unary.Operand, unary);
    }

    private string ParseTypeAsExpression(Expression predicate, Expression parent)
    {
      var unary = predicate as UnaryExpression;
      if (unary == null)
        return null;

      var mem = parent as MemberExpression;
      // Rebuilds the parent's member access on a fresh parameter of the cast's target type, so the
      // member and its column attribute are resolved on that type.
      var p = Expression.Parameter(unary.Type, "type");
      var member = Expression.PropertyOrField(p, mem.Member.Name);
      return BuildWhereClause(member, unary);
    }

    private string ParseInvocationExpression(Expression predicate, Expression parent)
    {
      var unary = predicate as InvocationExpression;
      if (unary == null)
        return null;

      return BuildWhereClause(unary.Expression, unary);
    }

    private string ParseNotExpression(Expression predicate, Expression parent)
    {
      var builder = new StringBuilder();
      // The operand's translation follows " NOT " with no parentheses of its own.
      builder.Append(" NOT ");
      builder.Append(ParseUnaryExpression(predicate, parent));
      return builder.ToString();
    }

    private string ParseNewExpression(Expression predicate, Expression parent)
    {
      var newExpr = predicate as NewExpression;
      if (newExpr == null)
        return null;

      var builder = new StringBuilder();

      var index = 0;
      var count = newExpr.Arguments.Count;
      // Arguments are joined with ", ", the form that BuildContains and BuildToLower later split
      // back into columns.
      for (index = 0; index < count; index++)
      {
        var expression = newExpr.Arguments[index];
        builder.Append(BuildWhereClause(expression,newExpr));
        if (index < count - 1)
        {
          builder.Append(", ");
        }
      }
      return builder.ToString();
    }

    private string ParseListInitExpression(Expression predicate, Expression parent)
    {
      var listExpr = predicate as ListInitExpression;
      if (listExpr == null)
        return null;

      return BuildWhereClause(listExpr.NewExpression, listExpr);
    }

    private string ParseBlockExpression(Expression predicate, Expression parent)
    {
      var block = predicate as BlockExpression;
      if (block == null)
        return null;

      var builder = new StringBuilder();
      foreach (var expression in block.Expressions)
      {
        // Block parts are concatenated with no separator between them.
        builder.Append(BuildWhereClause(expression, block));
      }
      return builder.ToString();
    }

    private string ParseAssignBinaryExpression(Expression predicate, Expression parent)
    {
      var op = predicate as BinaryExpression;
      if (op == null)
        return null;

      var builder = new StringBuilder();
      // Both sides are concatenated with no operator between them.
      builder.Append(BuildWhereClause(op.Left, op));
      builder.Append(BuildWhereClause(op.Right, op));
      return builder.ToString();
    }

    private string ParseMemberInitExpression(Expression predicate, Expression parent)
    {
      var memExpr = predicate as MemberInitExpression;
      if (memExpr == null)
        return null;

      var builder = new StringBuilder();
      var index = 0;
      var count = memExpr.Bindings.Count;
      for (index = 0; index < count; index++)
      {
        var expression = memExpr.Bindings[index] as MemberAssignment;
        // Only the bound expression of each MemberAssignment is translated; member names are
        // dropped.
        builder.Append(BuildWhereClause(expression.Expression, memExpr));
        if (index < count - 1)
        {
          builder.Append(", ");
        }
      }
      return builder.ToString();
    }

    private string ParseParameterExpression(Expression predicate, Expression parent)
    {
      if (!(predicate is ParameterExpression))
        return null;

      if (parent is MemberExpression)
      {
        var member = parent as MemberExpression;
        var builder = new StringBuilder();
        return GetMemberValue(builder, member);
      }
      return null;
    }

    public bool Flag { get; private set; }

    public OzSQLExpressionEvaluator(string tableName, OzSQLTableInfo tableInfo, OzSQLQuery<T> query, bool flag)
    {
      TableName = tableName;
      TableInfo = tableInfo;
      _query = query;
      Flag = flag;
    }

    public string BuildWhereClause(Expression expression, Expression parent)
    {
      // Binary nodes are tried before the switch because comparisons, AndAlso and OrElse are all
      // BinaryExpressions with different node types.
      var result = ParseBinaryExpression(expression, parent);
      if (result != null)
        return result;

      switch (expression.NodeType)
      {
        case ExpressionType.Lambda:
          return ParseLambaExpression(expression, parent);
        case ExpressionType.Call:
          return ParseCallExpression(expression, parent);
        case ExpressionType.MemberAccess:
          return ParseMemberAccessExpression(expression, parent);
        case ExpressionType.Constant:
          return ParseConstantExpression(expression, parent);
        case ExpressionType.Not:
          return ParseNotExpression(expression, parent);
        case ExpressionType.Convert:
          return ParseUnaryExpression(expression, parent);
        case ExpressionType.TypeAs:
          return ParseTypeAsExpression(expression, parent);
        case ExpressionType.Parameter:
          return ParseParameterExpression(expression, parent);
        case ExpressionType.Invoke:
          return ParseInvocationExpression(expression, parent);
        case ExpressionType.New:
          return ParseNewExpression(expression, parent);
        case ExpressionType.Block:
          return ParseBlockExpression(expression, parent);
        case ExpressionType.ListInit:
          // A reducible ListInit is rewritten into its reduced form and translated again;
          // otherwise only its NewExpression is used.
          if (expression.CanReduce)
          {
            var ex = expression.Reduce();
            return BuildWhereClause(ex, parent);
          }
          return ParseListInitExpression(expression, parent);

        case ExpressionType.Assign:
          return ParseAssignBinaryExpression(expression, parent);
        case ExpressionType.MemberInit:
          return ParseMemberInitExpression(expression, parent);
        // Node types not listed give null.
        default:
          return null;
      }
    }

    private string ParseBinaryExpression(Expression predicate, Expression parent)
    {
      if (!(predicate is BinaryExpression))
        return null;

      var builder = new StringBuilder();
      var expression = (predicate as BinaryExpression);
      var left = expression.Left;
      var leftStr = BuildWhereClause(left, expression);
      // An untranslatable left side makes the whole comparison null, and a null or empty side at
      // either end also returns null, so the enclosing node gets nothing rather than a half-built
      // condition.
      if (leftStr == null)
        return null;

      var right = expression.Right;
      var rightStr = BuildWhereClause(right, expression);

      // Example: x.Age > 5 on table Users with column age gives "(Users.age  > V)", where V is the
      // formatted value of 5.
      if (!string.IsNullOrEmpty(leftStr) && !string.IsNullOrEmpty(rightStr))
      {
        builder.Append('(');
        builder.Append(leftStr);
        switch (expression.NodeType)
        {
          case ExpressionType.And:
          case ExpressionType.AndAlso:
            builder.Append(" AND ");
            break;
          case ExpressionType.Or:
          case ExpressionType.OrElse:
            builder.Append(" OR ");
            break;

          case ExpressionType.Equal:
            // A comparison with a null constant becomes IS or IS NOT instead of = or <>, since =
            // NULL never matches in SQL.
            if (IsNullConstant(expression.Right))
            {
              builder.Append(" IS ");
            }
            else
            {
              builder.Append(" = ");
            }
            break;
          case ExpressionType.NotEqual:
            if (IsNullConstant(expression.Right))
            {
              builder.Append(" IS NOT ");
            }
            else
            {
              builder.Append(" <> ");
            }
            break;
          case ExpressionType.LessThan:
            builder.Append(" < ");
            break;
          case ExpressionType.LessThanOrEqual:
            builder.Append(" <= ");
            break;
          case ExpressionType.GreaterThan:
            builder.Append(" > ");
            break;
          case ExpressionType.GreaterThanOrEqual:
            builder.Append(" >= ");
            break;
          default:
            // Any other binary operator, such as arithmetic, throws instead of returning null.
            throw new NotSupportedException(string.Format("The binary operator '{0}' is not supported", expression.NodeType));

        }
        builder.Append(rightStr);
        builder.Append(")");
        return builder.ToString();
      }
      return null;
    }

    private string BuildContains(StringBuilder builder, string buildCall, MethodCallExpression call)
    {
      if (!string.IsNullOrEmpty(buildCall))
      {
        var parts = new List<string>();
        var cols = buildCall.Split(new[] { ", " }, StringSplitOptions.None);
        foreach (var col in cols)
        {
          // The argument is translated once per column, and its surrounding single quotes are
          // stripped so it fits inside the '%...%' pattern; column "Users.name " with argument
          // 'bob' gives "Users.name  LIKE '%bob%'".
          var arg = BuildWhereClause(call.Arguments[0], call);
          if (arg.StartsWith("'"))
            arg = arg.Remove(0, 1);
          if (arg.EndsWith("'"))
            arg = arg.Remove(arg.Length - 1, 1);
          parts.Add(col + " LIKE '%" + arg + "%'");
        }

        return string.Join(", ",parts);
      }
      return buildCall;
    }

    private static string BuildToLower(string buildCall)
    {
      if (!string.IsNullOrEmpty(buildCall))
      {
        var parts = new List<string>();
        var cols = buildCall.Split(new[] { ", " }, StringSplitOptions.None);
        foreach (var col in cols)
        {
          string left = null;
          // Drops an " AS alias" suffix before wrapping, so "Users.name AS n" becomes
          // LOWER(Users.name).
          if (col.Contains(" AS "))
            left = col.Substring(0, col.IndexOf(" AS "));
          else
            left = col;
          parts.Add("LOWER(" + left + ")");
        }

        return string.Join(", ", parts);
      }
      return buildCall;
    }

    private static string BuildToUpper(StringBuilder builder, string buildCall)
    {
      if (!string.IsNullOrEmpty(buildCall))
      {
        // Unlike ToLower, this wraps the whole string in a single UPPER(...) without splitting it
        // into columns.
        builder.Append("UPPER(");
        builder.Append(buildCall);
        builder.Append(")");
        return builder.ToString();
      }
      return buildCall;
    }

    private string ParseCallExpression(Expression predicate, Expression parent)
    {
      var call = predicate as MethodCallExpression;
      if (call == null)
        return null;

      var builder = new StringBuilder();
      // The target of an instance call is translated first; static calls have no target and get
      // null here, which every handled case passes through.
      var buildCall = call.Object != null ? BuildWhereClause(call.Object, call) : null;
      switch (call.Method.Name)
      {
        // ToString adds nothing: the translated target is returned as it is.
        case "ToString":
          return buildCall;

        case "Contains":
          return BuildContains(builder, buildCall, call);

        case "ToLower":
          return BuildToLower(buildCall);

        case "ToUpper":
          return BuildToUpper(builder, buildCall);
      }

      // Any other method name gives null.
      return null;
    }

    private static bool IsNullConstant(Expression exp)
    {
      // Only a literal null constant counts; a captured variable that holds null is a member
      // access and is not detected here.
      return (exp.NodeType == ExpressionType.Constant && ((ConstantExpression)exp).Value == null);
    }

  }
}
