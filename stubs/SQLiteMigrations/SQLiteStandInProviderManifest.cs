// Stands in for the SQL Server provider manifest: the types of the System.Data.SQLite EF6 provider
// plus the SQL Server types the program's entities use and that provider lacks: "datetimeoffset"
// (ApplicationLog.Timestamp) and "datetime2" (named in [Column(TypeName = ...)]).
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Jalranor.SQLiteMigrations
{
    internal class SQLiteStandInProviderManifest : DbXmlEnabledProviderManifest
    {
        private const string ManifestResource = "System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml";

        private readonly DbProviderManifest _inner;

        public SQLiteStandInProviderManifest(DbProviderManifest inner)
            : base(ManifestXml())
        {
            _inner = inner;
        }

        /// <summary>
        /// The SQLite provider's own manifest, which builds its command text.
        /// </summary>
        public DbProviderManifest Inner => _inner;

        private static XmlReader ManifestXml()
        {
            var assembly = typeof(System.Data.SQLite.EF6.SQLiteProviderFactory).Assembly;
            XDocument manifest;
            using (var stream = assembly.GetManifestResourceStream(ManifestResource))
            {
                manifest = XDocument.Load(stream);
            }

            var ns = manifest.Root.Name.Namespace;
            // SQL Server's datetime2, which entities name in [Column(TypeName = "datetime2")].
            manifest.Root.Element(ns + "Types").Add(new XElement(
                ns + "Type",
                new XAttribute("Name", "datetime2"),
                new XAttribute("PrimitiveTypeKind", "DateTime"),
                new XElement(ns + "FacetDescriptions", new XElement(ns + "Precision", new XAttribute("DefaultValue", "7"), new XAttribute("Constant", "true")))));
            // Precision is fixed at 7 for both added types in this stub, whereas SQL Server lets
            // datetime2 and datetimeoffset declare a precision from 0 to 7.
            manifest.Root.Element(ns + "Types").Add(new XElement(
                ns + "Type",
                new XAttribute("Name", "datetimeoffset"),
                new XAttribute("PrimitiveTypeKind", "DateTimeOffset"),
                new XElement(ns + "FacetDescriptions", new XElement(ns + "Precision", new XAttribute("DefaultValue", "7"), new XAttribute("Constant", "true")))));
            return XmlReader.Create(new StringReader(manifest.ToString()));
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            return _inner.GetInformation(informationType);
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            return _inner.SupportsEscapingLikeArgument(out escapeCharacter);
        }

        public override string EscapeLikeArgument(string argument)
        {
            return _inner.EscapeLikeArgument(argument);
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var storeName = storeType.EdmType.Name.ToLowerInvariant();
            var edmType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);

            switch (edmType.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                    var unicode = storeName.StartsWith("n", StringComparison.Ordinal);
                    var fixedLength = storeName.EndsWith("char", StringComparison.Ordinal) && !storeName.EndsWith("varchar", StringComparison.Ordinal);
                    var maxLength = FacetInt(storeType, "MaxLength");
                    return maxLength.HasValue
                        ? TypeUsage.CreateStringTypeUsage(edmType, unicode, fixedLength, maxLength.Value)
                        : TypeUsage.CreateStringTypeUsage(edmType, unicode, fixedLength);
                case PrimitiveTypeKind.Binary:
                    // Binary store types come back variable-length with no MaxLength in this stub,
                    // whereas SQL Server's manifest keeps binary fixed-length and carries the
                    // length.
                    return TypeUsage.CreateBinaryTypeUsage(edmType, false);
                case PrimitiveTypeKind.Decimal:
                    var precision = FacetInt(storeType, "Precision");
                    var scale = FacetInt(storeType, "Scale");
                    return precision.HasValue && scale.HasValue
                        ? TypeUsage.CreateDecimalTypeUsage(edmType, (byte)precision.Value, (byte)scale.Value)
                        : TypeUsage.CreateDecimalTypeUsage(edmType);
                case PrimitiveTypeKind.DateTime:
                    // Precision is dropped here, so a datetime2 column's precision does not reach
                    // the EDM type, unlike in SQL Server's manifest.
                    return TypeUsage.CreateDateTimeTypeUsage(edmType, null);
                case PrimitiveTypeKind.DateTimeOffset:
                    return TypeUsage.CreateDateTimeOffsetTypeUsage(edmType, null);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edmType);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            switch (((PrimitiveType)edmType.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean:
                    return Store("bit");
                case PrimitiveTypeKind.Byte:
                    return Store("tinyint");
                case PrimitiveTypeKind.Int16:
                    return Store("smallint");
                case PrimitiveTypeKind.Int32:
                    return Store("int");
                case PrimitiveTypeKind.Int64:
                    // Int64 maps to the store type "integer" in this stub, unlike SQL Server's
                    // provider manifest, which gives "bigint".
                    return Store("integer");
                case PrimitiveTypeKind.Double:
                    return Store("float");
                case PrimitiveTypeKind.Guid:
                    return Store("uniqueidentifier");
                case PrimitiveTypeKind.DateTime:
                    return Store("datetime");
                case PrimitiveTypeKind.DateTimeOffset:
                    return Store("datetimeoffset");
                case PrimitiveTypeKind.Binary:
                    // Binary always becomes a variable-length "blob" here, and any MaxLength or
                    // FixedLength facet is ignored, unlike SQL Server's manifest, which gives
                    // varbinary or binary and keeps those facets.
                    return TypeUsage.CreateBinaryTypeUsage(StoreTypeNameToStorePrimitiveType["blob"], false);
                case PrimitiveTypeKind.Decimal:
                    var precision = FacetInt(edmType, "Precision") ?? 18;
                    var scale = FacetInt(edmType, "Scale") ?? 0;
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["decimal"], (byte)precision, (byte)scale);
                case PrimitiveTypeKind.String:
                    var unicode = FacetBool(edmType, "Unicode") ?? true;
                    var fixedLength = FacetBool(edmType, "FixedLength") ?? false;
                    var storeType = StoreTypeNameToStorePrimitiveType[(unicode ? "n" : string.Empty) + (fixedLength ? "char" : "varchar")];
                    var maxLength = FacetInt(edmType, "MaxLength");
                    return maxLength.HasValue
                        ? TypeUsage.CreateStringTypeUsage(storeType, unicode, fixedLength, maxLength.Value)
                        : TypeUsage.CreateStringTypeUsage(storeType, unicode, fixedLength);
                default:
                    return _inner.GetStoreType(edmType);
            }
        }

        private TypeUsage Store(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[name]);
        }

        private static int? FacetInt(TypeUsage usage, string name)
        {
            return usage.Facets.TryGetValue(name, false, out var facet) && !facet.IsUnbounded && facet.Value != null ? Convert.ToInt32(facet.Value) : (int?)null;
        }

        private static bool? FacetBool(TypeUsage usage, string name)
        {
            return usage.Facets.TryGetValue(name, false, out var facet) && facet.Value != null ? (bool)facet.Value : (bool?)null;
        }
    }
}
