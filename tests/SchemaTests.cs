/*
 * Schema JSON is written to a temporary file and parsed. Each top-level object becomes a document,
 * and the fields inside it become typed constraints with bounds, flags and data types. The tests
 * check which fields become constraints, that a missing file or malformed JSON gives null, and how
 * documents depend on each other. They also check that the derived complexity orders documents
 * from simple to complex and back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaNex.Schema;
using BelsaNex.Schema.Constraints;
using BelsaNex.Schema.Parser;
using Xunit;

namespace BelsaNex.Tests
{
    public class SchemaTests
    {
        /// <summary>
        /// The fields "short", "bare", "loose" and "nested" use forms that the expected key list
        /// leaves out. The "#" and "?" prefixes and the "ALLOW_NULL" flag are checked below against
        /// the Cached data type, the Secret data type and allowNull. The numeric "version" entry is
        /// not a document.
        /// </summary>
        public const string SchemaJson = @"{
  ""army"": { ""units"": [""array"", [""doc"", ""unit""]] },
  ""unit"": {
    ""name"": [""str"", 1, 20],
    ""nick"": [""str"", 0, 5, ""ALLOW_NULL""],
    ""weapon"": [""doc"", ""weapon""],
    ""tags"": [""#array"", [""str"", 0, 10]],
    ""id"": [""counter"", ""unit_id""],
    ""power"": [""+int""],
    ""code"": [""?str""],
    ""short"": [""str"", 1],
    ""rank"": [""str"", 1, 9, { ""label"": ""Private"" }, { ""label"": ""Major"" }],
    ""bare"": ""str"",
    ""loose"": [""array"", ""str""],
    ""nested"": { ""level"": [""int""] }
  },
  ""weapon"": { ""damage"": [""int""], ""ammo"": [""doc"", ""item""] },
  ""item"": { ""cost"": [""int""] },
  ""version"": 3
}";

        /// <summary>
        /// GetTempFileName creates a new empty file with a unique name; the text then replaces its
        /// content, and the file is not deleted afterwards.
        /// </summary>
        public static string WriteFile(string text)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ParseSchemaReadsDocumentsAndConstraints()
        {
            var schema = SchemaParser.ParseSchema(WriteFile(SchemaJson));

            // Documents come back in file order, and the numeric "version" entry is absent from
            // them.
            Assert.Equal(new[] { "army", "unit", "weapon", "item" }, schema.GetDocuments().Select(d => d.name));
            var unit = schema.GetDocument("unit");
            // Of the thirteen fields in "unit", only eight become constraints; "short", "bare",
            // "loose" and "nested" are dropped.
            Assert.Equal(new[] { "name", "nick", "weapon", "tags", "id", "power", "code", "rank" }, unit.constraints.Select(c => c.key));

            var name = (StringConstraint) unit.GetConstraintSet("name").constraint;
            Assert.Equal((1, 20, false), (name.minLength, name.maxLength, name.allowNull));
            Assert.True(unit.GetConstraintSet("nick").constraint.allowNull);
            Assert.Equal("weapon", ((DocumentConstraint) unit.GetConstraintSet("weapon").constraint).documentType);

            var tags = (ArrayConstraint) unit.GetConstraintSet("tags").constraint;
            Assert.Equal(JsonConstraintDataType.Cached, tags.dataType);
            Assert.Equal(10, ((StringConstraint) tags.arrayType).maxLength);
            Assert.Equal("unit_id", ((UidConstraints) unit.GetConstraintSet("id").constraint).uniqueName);

            var power = unit.GetConstraintSet("power");
            // An "int" field is a plain JsonConstraint and not a subclass, and its ToString shows
            // the key, the type and the data type.
            Assert.Equal(typeof(JsonConstraint), power.constraint.GetType());
            Assert.Equal("power = int (Dynamic)", power.ToString());
            Assert.Equal(JsonConstraintDataType.Secret, unit.GetConstraintSet("code").constraint.dataType);
        }

        [Fact]
        public void ParseSchemaGivesNullForMissingFileAndMalformedJson()
        {
            Assert.Null(SchemaParser.ParseSchema(Path.Combine(Path.GetTempPath(), "no-such-schema.json")));
            // The bracket around "name" is never closed, and the parser returns null instead of
            // throwing.
            Assert.Null(SchemaParser.ParseSchema(WriteFile("{ \"unit\": { \"name\": [\"str\", 1 }")));
        }

        [Fact]
        public void DependenciesAndComplexityOrderDocumentsFromSimpleToComplex()
        {
            var schema = SchemaParser.ParseSchema(WriteFile(SchemaJson));

            // Only direct document references count: "unit" depends on "weapon" but not on "item",
            // which is reached only through "weapon".
            Assert.Equal(new[] { "unit" }, schema.GetDependencies("army"));
            Assert.Equal(new[] { "weapon" }, schema.GetDependencies("unit"));
            // A document with no document fields gives null, not an empty list.
            Assert.Null(schema.GetDependencies("item"));
            // Complexity matches the length of the longest reference chain, in document order:
            // item 0, weapon 1 (item), unit 2 (weapon, item), army 3 (unit, weapon, item).
            Assert.Equal(new[] { 3, 2, 1, 0 }, schema.GetComplexity());

            var documents = new List<JsonDocument>(schema.GetDocuments());
            // With false the comparer sorts by rising complexity, and with true by falling
            // complexity.
            documents.Sort(new JsonSchemaComplexityComparer(schema, false));
            Assert.Equal(new[] { "item", "weapon", "unit", "army" }, documents.Select(d => d.name));
            documents.Sort(new JsonSchemaComplexityComparer(schema, true));
            Assert.Equal(new[] { "army", "unit", "weapon", "item" }, documents.Select(d => d.name));
        }
    }
}
