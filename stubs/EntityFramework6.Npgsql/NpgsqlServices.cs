// Stand-in for an EF6 provider for PostgreSQL (no such provider is served): a DbProviderServices
// over Npgsql that turns the query, insert and update trees that this service makes into SQL with
// parameters. Trees of any other shape are refused.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Xml;

namespace Npgsql
{
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // This stub always returns the fixed token "postgresql", whereas the Npgsql EF6
            // provider reads the server version from the connection.
            return "postgresql";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlProviderManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter { ParameterName = parameter.Key, DbType = DbTypeOf(parameter.Value) });
            }
            command.CommandText = new SqlGenerator(command).Generate(commandTree);
            return CreateCommandDefinition(command);
        }

        private static DbType DbTypeOf(TypeUsage type)
        {
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                // Only Int32 and DateTime keep their own DbType here and every other kind,
                // booleans and decimals included, is sent as String, while the Npgsql provider
                // maps the other kinds to their own types.
                default: return DbType.String;
            }
        }
    }

    internal class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public NpgsqlProviderManifest()
            : base(XmlReader.Create(typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("NpgsqlProviderManifest.xml")))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edmType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (edmType.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String: return TypeUsage.CreateStringTypeUsage(edmType, true, false);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(edmType, null);
                default: return TypeUsage.CreateDefaultTypeUsage(edmType);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            // This stub refuses every type, while the Npgsql EF6 manifest maps EDM types to
            // PostgreSQL store types.
            throw new NotSupportedException("Store types are read from the SSDL only.");
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new NotSupportedException(informationType);
        }
    }

    /// <summary>
    /// Writes one command tree as PostgreSQL. Each relational node becomes a SELECT that the node
    /// above reads as a subquery named after its binding variable; constants become parameters.
    /// </summary>
    internal class SqlGenerator
    {
        /// <summary>
        /// Only these three comparisons have SQL here, so NotEquals, GreaterThan and LessThan throw
        /// KeyNotFoundException in Scalar; the Npgsql provider translates all of them.
        /// </summary>
        private static readonly Dictionary<DbExpressionKind, string> Comparisons = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, " = " },
            { DbExpressionKind.GreaterThanOrEquals, " >= " },
            { DbExpressionKind.LessThanOrEquals, " <= " }
        };

        private readonly NpgsqlCommand command;
        // In INSERT and UPDATE a property names a column of the target table itself.
        private bool bareColumns;

        public SqlGenerator(NpgsqlCommand command)
        {
            this.command = command;
        }

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Select(query.Query);
                case DbInsertCommandTree insert:
                    bareColumns = true;
                    var setClauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return "INSERT INTO " + Table(insert.Target.Expression)
                        + " (" + string.Join(", ", setClauses.Select(c => Scalar(c.Property))) + ")"
                        + " VALUES (" + string.Join(", ", setClauses.Select(c => Scalar(c.Value))) + ")"
                        + Returning(insert.Returning);
                case DbUpdateCommandTree update:
                    bareColumns = true;
                    return "UPDATE " + Table(update.Target.Expression)
                        + " SET " + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Property) + " = " + Scalar(c.Value)))
                        + " WHERE " + Scalar(update.Predicate)
                        + Returning(update.Returning);
                // This stub refuses delete and function command trees, unlike the Npgsql EF6
                // provider, which writes DELETE statements and function calls.
                default:
                    throw new NotSupportedException(tree.CommandTreeKind.ToString());
            }
        }

        private string Select(DbExpression expression)
        {
            switch (expression)
            {
                case DbScanExpression scan:
                    return "SELECT * FROM " + Table(scan);
                case DbFilterExpression filter:
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Scalar(filter.Predicate);
                case DbProjectExpression project:
                    return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                case DbLimitExpression limit:
                    return Select(limit.Argument) + " LIMIT " + Scalar(limit.Limit);
                default:
                    // Joins, sorts, grouping and other relational nodes are refused here, though
                    // the Npgsql provider translates them.
                    throw new NotSupportedException(expression.ExpressionKind.ToString());
            }
        }

        private string From(DbExpressionBinding binding)
        {
            return "(" + Select(binding.Expression) + ") AS " + Quote(binding.VariableName);
        }

        private static string Table(DbExpression scan)
        {
            var entitySet = ((DbScanExpression)scan).Target;
            return Quote(entitySet.Schema ?? "public") + "." + Quote(entitySet.Table ?? entitySet.Name);
        }

        // Each column is named after its member, which is how EF reads returned rows.
        private string Columns(DbExpression row)
        {
            var arguments = ((DbNewInstanceExpression)row).Arguments;
            var members = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", members.Select((member, i) => Scalar(arguments[i]) + " AS " + Quote(member.Name)));
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + Columns(returning);
        }

        private string Scalar(DbExpression expression)
        {
            switch (expression)
            {
                case DbPropertyExpression property:
                    return (bareColumns ? "" : Scalar(property.Instance) + ".") + Quote(property.Property.Name);
                case DbVariableReferenceExpression variable:
                    return Quote(variable.VariableName);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbConstantExpression constant:
                    var name = "p" + command.Parameters.Count;
                    command.Parameters.Add(new NpgsqlParameter(name, constant.Value));
                    return "@" + name;
                case DbNullExpression _:
                    return "NULL";
                case DbIsNullExpression isNull:
                    return "(" + Scalar(isNull.Argument) + " IS NULL)";
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbComparisonExpression comparison:
                    return "(" + Scalar(comparison.Left) + Comparisons[comparison.ExpressionKind] + Scalar(comparison.Right) + ")";
                case DbFunctionExpression function when function.Function.FullName == "Edm.ToLower":
                    return "lower(" + Scalar(function.Arguments[0]) + ")";
                case DbFunctionExpression function when function.Function.FullName == "Edm.TruncateTime":
                    return "date_trunc('day', " + Scalar(function.Arguments[0]) + ")";
                default:
                    throw new NotSupportedException(expression.ExpressionKind.ToString());
            }
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
