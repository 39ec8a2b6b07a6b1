/*
 * Defines Unit and Weapon molds with a schema and mold JSON. The tests check that MoldReader and
 * MoldReaderJson build the same base molds and subtypes. Load sets the schema and registers both
 * types before parsing, and EventTests reuses it. A subtype starts from its base mold's values and
 * overrides some fields. A field that names a subtype of another mold type resolves to that shared
 * mold instance, even when the other type comes later in the JSON.
 */
using BelsaNex.ClientUnity.Data;
using BelsaNex.ClientUnity.Data.Interfaces;
using BelsaNex.ClientUnity.Data.Parser;
using BelsaNex.Schema.Parser;
using Xunit;

namespace BelsaNex.Tests
{
    public enum UnitKind { Infantry, Cavalry }

    public class Weapon : JsonGameMold
    {
        public int damage;
        public string[] tags;
    }

    public class Unit : JsonGameMold
    {
        public string name;
        public int hp;
        public UnitKind kind;
        public Weapon weapon;
        public double[] speeds;
        public bool ranged;
    }

    public class MoldTests
    {
        public const string Schema = @"{
  ""weapon"": { ""damage"": [""int""], ""tags"": [""array"", [""str"", 0, 10]] },
  ""unit"": { ""name"": [""str"", 1, 20], ""weapon"": [""doc"", ""weapon""], ""kind"": [""str"", 0, 10] }
}";

        /// <summary>
        /// unit comes before the weapon molds it references, and "unknown" matches no Unit field.
        /// kind is given by name in the base and by index 1 in archer, which gives Cavalry.
        /// </summary>
        public const string Molds = @"{
  ""unit"": {
    ""name"": ""Soldier"", ""hp"": 10, ""kind"": ""Infantry"", ""weapon"": ""sword"", ""speeds"": [1.5, 2], ""unknown"": 3,
    ""_subtypes"": {
      ""archer"": { ""name"": ""Archer"", ""kind"": 1, ""weapon"": ""bow"", ""ranged"": true }
    }
  },
  ""weapon"": {
    ""damage"": 1, ""tags"": [""melee"", ""steel""],
    ""_subtypes"": { ""sword"": { ""damage"": 5 }, ""bow"": { ""damage"": 3, ""tags"": [""ranged""] } }
  }
}";

        public static MoldManager Load(IMoldReader reader, string molds)
        {
            var manager = new MoldManager();
            manager.SetSchema(SchemaParser.ParseSchema(SchemaTests.WriteFile(Schema)));
            manager.RegisterMold<Unit>("unit");
            manager.RegisterMold<Weapon>("weapon");
            reader.Parse(manager, molds);
            return manager;
        }

        [Theory]
        [InlineData(typeof(MoldReader))]
        [InlineData(typeof(MoldReaderJson))]
        public void ReadersBuildBaseMoldsSubtypesAndDependenciesFirst(System.Type readerType)
        {
            var molds = Load((IMoldReader) System.Activator.CreateInstance(readerType), Molds);

            var soldier = (Unit) molds.GetMold("unit", null);
            Assert.True(soldier.IsMold());
            Assert.Equal(("Soldier", 10, UnitKind.Infantry, false), (soldier.name, soldier.hp, soldier.kind, soldier.ranged));
            Assert.Equal(new[] { 1.5, 2.0 }, soldier.speeds);
            // The weapon field holds the same sword mold instance that GetMold returns, not a
            // copy.
            Assert.Same(molds.GetMold("weapon", "sword"), soldier.weapon);

            var archer = (Unit) molds.GetMold("unit", "archer");
            // archer keeps the base hp of 10 and overrides the rest. bow replaces the base tags,
            // while sword inherits them.
            Assert.Equal(("archer", "Archer", 10, UnitKind.Cavalry, true), (archer.subtype, archer.name, archer.hp, archer.kind, archer.ranged));
            var bow = (Weapon) molds.GetMold("weapon", "bow");
            Assert.Same(bow, archer.weapon);
            Assert.Equal(3, bow.damage);
            Assert.Equal(new[] { "ranged" }, bow.tags);
            Assert.Equal(new[] { "melee", "steel" }, ((Weapon) molds.GetMold("weapon", "sword")).tags);
        }

        [Theory]
        [InlineData(@"""_subtypes"": { ""spy"": { ""hp"": 4 } }, ""name"": ""Scout"", ""hp"": 2")]
        [InlineData(@"""name"": ""Scout"", ""_subtypes"": { ""spy"": { ""hp"": 4 } }, ""hp"": 2")]
        [InlineData(@"""name"": ""Scout"", ""hp"": 2, ""_subtypes"": { ""spy"": { ""hp"": 4 } }")]
        public void BothReadersKeepTheBaseValuesAroundSubtypes(string unit)
        {
            // _subtypes sits before, between or after the base fields. In every case spy inherits
            // the name Scout and sets hp to 4, while the base keeps hp 2.
            foreach (var reader in new IMoldReader[] { new MoldReader(), new MoldReaderJson() })
            {
                var molds = Load(reader, @"{ ""unit"": { " + unit + " } }");
                var scout = (Unit) molds.GetMold("unit", null);
                var spy = (Unit) molds.GetMold("unit", "spy");
                Assert.Equal(("Scout", 2, "Scout", 4), (scout.name, scout.hp, spy.name, spy.hp));
            }
        }

        [Fact]
        public void EmptyMoldsAndSubtypesAreSkippedAndUnknownTypesGiveNone()
        {
            // weapon is empty and so has no molds, and the empty spy subtype is skipped while
            // rider still inherits Scout. tower is not registered, so it has no molds and
            // CreateMold gives null. CloneMold of a missing subtype also gives null.
            var molds = Load(new MoldReader(), @"{ ""weapon"": {}, ""unit"": { ""name"": ""Scout"", ""_subtypes"": { ""spy"": {}, ""rider"": { ""hp"": 4 } } }, ""tower"": { ""hp"": 1 } }");

            Assert.False(molds.HasMolds("weapon"));
            Assert.Null(molds.GetMold("unit", "spy"));
            Assert.Equal(("Scout", 4), (((Unit) molds.GetMold("unit", "rider")).name, ((Unit) molds.GetMold("unit", "rider")).hp));
            Assert.False(molds.HasMolds("tower"));
            Assert.Null(molds.CreateMold("tower"));
            Assert.Null(molds.CloneMold("weapon", "axe"));
        }
    }
}
