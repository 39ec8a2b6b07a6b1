/*
 * Map bytes are built by hand with BinaryWriter and read back through Load, LoadPrevious and
 * WorldMapCache, and AssertMap checks collision, tile ids and terrain on each result. World cells
 * are addressed in world coordinates, and tiles in tile coordinates, in row-major order. A Save
 * and Load round trip must give back byte-equal output. The tests also check collision bounds,
 * parsing of the 3D tile JSON, and the cache loading its map once from the Resources folder.
 */
using System;
using System.IO;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientUnity.Data.WorldMap;
using Xunit;

namespace BelsaNex.Tests
{
    public class WorldMapTests
    {
        /// <summary>
        /// A 2 x 2 map of tiles of size 2: world cell (x, y) is blocked when x == y, the tiles
        /// are types 0, 1, 1, none (stored one above the type id), and type 1 has water in its
        /// lower right cell.
        /// </summary>
        public static byte[] MapBytes(bool byteTiles = false)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                // All three header ints are 2, so the test does not depend on their order.
                writer.Write(2);
                writer.Write(2);
                writer.Write(2);
                // Collision is written row by row, with y in the outer loop: 16 booleans for the 4
                // x 4 world cells.
                for (var y = 0; y < 4; y++)
                    for (var x = 0; x < 4; x++)
                        writer.Write(x == y);
                // Stored ids are one above the type id, so 0 means no tile; byteTiles writes one
                // byte each for LoadPrevious instead of an int.
                foreach (var tile in new[] { 1, 2, 2, 0 })
                {
                    if (byteTiles)
                        writer.Write((byte) tile);
                    else
                        writer.Write(tile);
                }
                // The terrain count is followed by the terrain names in index order.
                writer.Write(2);
                writer.Write("Grass");
                writer.Write("Water");
                // There are two tile types, each written as five ints.
                writer.Write(2);
                foreach (var terrain in new[] { new[] { 0, 0, 0, 0, 0 }, new[] { 1, 0, 0, 0, 1 } })
                    foreach (var value in terrain)
                        writer.Write(value);
            }
            return stream.ToArray();
        }

        private static void AssertMap(WorldMap map)
        {
            Assert.Equal((4, 4), (map.width, map.height));
            Assert.True(map.IsBlocked(2, 2));
            Assert.False(map.IsBlocked(2, 1));
            // The stored ids 1, 2, 2, 0 read back as 0, 1, 1 and -1 for tiles (0,0), (1,0), (0,1)
            // and (1,1).
            Assert.Equal(new[] { 0, 1, 1, -1 }, new[] { map.GetTileId(0, 0), map.GetTileId(1, 0), map.GetTileId(0, 1), map.GetTileId(1, 1) });
            // World cell (3,1) lies in tile (1,0), of type 1, at local cell (1,1), the lower right
            // one with water. Cell (2,1) is local (0,1) of the same tile, so it is grass. Cell
            // (3,3) lies in the empty tile (1,1), so the terrain is null.
            Assert.Equal("water", map.GetTerrainFromWorldTilePosition(3, 1).name.ToLower());
            Assert.Equal("grass", map.GetTerrainFromWorldTilePosition(2, 1).name.ToLower());
            Assert.Null(map.GetTerrainFromWorldTilePosition(3, 3));
            Assert.Equal(2, map.TileTypes.Length);
        }

        [Fact]
        public void SaveThenLoadGivesBackTheSameMap()
        {
            var map = WorldMap.Load(MapBytes());
            AssertMap(map);
            Assert.Equal("Water", map.GetTerrain(1).name);

            var reloaded = WorldMap.Load(WorldMap.Save(map));
            AssertMap(reloaded);
            // The saved name comes back in lower case, which is why AssertMap compares names after
            // ToLower.
            Assert.Equal("water", reloaded.GetTerrain(1).name);
            // Saving the original map and the reloaded one gives equal bytes, so a second round
            // trip changes nothing.
            Assert.Equal(WorldMap.Save(map), WorldMap.Save(reloaded));
        }

        [Fact]
        public void LoadPreviousReadsByteTiles()
        {
#pragma warning disable CS0618
            AssertMap(WorldMap.LoadPrevious(MapBytes(byteTiles: true)));
#pragma warning restore CS0618
        }

        [Fact]
        public void CollisionIsBoundedByTheWorldCells()
        {
            var map = WorldMap.Load(MapBytes());
            // Cells outside the 4 x 4 world read as blocked instead of throwing.
            Assert.True(map.IsBlocked(-1, 0));
            Assert.True(map.IsBlocked(0, 4));
            map.SetCollision(3, 0, true);
            Assert.True(map.IsBlocked(3, 0));
            // Setting collision outside the world throws, unlike reading it.
            Assert.Throws<ArgumentException>(() => map.SetCollision(4, 0, true));
        }

        [Fact]
        public void Load3DDataReadsTheTilesArray()
        {
            var map = WorldMap.Load(MapBytes());
            // A "tiles" value that is not an array makes Load3DData return false and leaves no
            // tile data.
            Assert.False(map.Load3DData(JsonUtils.ConvertToJsonData("{\"tiles\":5}")));
            Assert.Null(map.GetWorldMapTile3D(1));

            // Tiles are looked up by their "id" and not by position, so entry 0 is tile 1. The
            // non-object entry 7 still takes a slot, as null.
            Assert.True(map.Load3DData(JsonUtils.ConvertToJsonData("{\"tiles\":[{\"id\":1,\"blocked\":true,\"object_offset\":2,\"rotations\":[0,90]},{\"id\":0},7]}")));
            Assert.Equal(3, map.Tile3DData.Length);
            Assert.Null(map.Tile3DData[2]);
            var tile = map.GetWorldMapTile3D(1);
            // The integer object_offset 2 reads back as 2.0, and a tile without rotations gets
            // null rather than an empty array.
            Assert.Equal((true, 2.0), (tile.blocked, tile.objectOffset));
            Assert.Equal(new[] { 0, 90 }, tile.rotations);
            Assert.Null(map.GetWorldMapTile3D(0).rotations);
        }

        [Fact]
        public void WorldMapCacheLoadsTheResourceOnce()
        {
            var resources = Path.Combine(Directory.GetCurrentDirectory(), "Resources");
            Directory.CreateDirectory(resources);
            // The cache reads Worldmap.bytes and tiles.json from a Resources folder under the
            // current directory, and the finally block removes that folder.
            File.WriteAllBytes(Path.Combine(resources, "Worldmap.bytes"), MapBytes());
            File.WriteAllText(Path.Combine(resources, "tiles.json"), "{\"tiles\":[{\"id\":1,\"rotations\":[180]}]}");
            try
            {
                using (var cache = new WorldMapCache())
                {
                    WorldMap loaded = null;
                    cache.WorldMapInit += (s, e) => loaded = (WorldMap) s;
                    // The first call starts loading and returns true, and WorldMapInit later
                    // passes the loaded map as its sender.
                    Assert.True(cache.LoadWorldMap());
                    Assert.True(cache.IsLoading());
                    Loop.Until(() => loaded != null);

                    Assert.Same(cache.WorldMap, loaded);
                    AssertMap(loaded);
                    Assert.Equal(new[] { 180 }, loaded.GetWorldMapTile3D(1).rotations);
                    // Once the map is loaded, another call returns false.
                    Assert.False(cache.LoadWorldMap());
                }
            }
            finally
            {
                Directory.Delete(resources, true);
            }
        }
    }
}
