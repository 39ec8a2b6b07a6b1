/*
 * Holds a tile-based world map and its binary form, plus a cache that loads it from a Unity
 * resource. The map keeps a collision grid sized in world cells, which is the tile count times
 * tileSize. It also keeps a tile grid whose stored ids are offset by one, terrain types, tile
 * types whose tileSize by tileSize grids hold terrain ids, and optional 3D tile data read from
 * JSON. Load and Save share one layout: three Int32 header values, then collision booleans row by
 * row, Int32 tile values, terrain names and finally tile types. WorldMapCache starts an
 * asynchronous resource load and polls it on a timer through the message queue. Once the load is
 * done it builds the map and raises WorldMapInit.
 */
using System;
using System.IO;
using System.Threading;
using LitJson;
using UnityEngine;
using BelsaNex.ClientFramework;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Threading;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Utils;

namespace BelsaNex.ClientUnity.Data.WorldMap {

	public class WorldMap {

		/// <summary>
		/// Size in world cells: tileWidth * tileSize, so 10 tiles of size 4 give a width of 40.
		/// </summary>
		public readonly int width;
		public readonly int height;
		public readonly int tileWidth;
		public readonly int tileHeight;
		/// <summary>
		/// The constructor overwrites this initial value.
		/// </summary>
		public readonly int tileSize = 1;

		/// <summary>
		/// Indexed [x, y] in tile cells; each value is a tile id plus one, see GetTileId.
		/// </summary>
		private int[,] tiles;
		/// <summary>
		/// Indexed [x, y] in world cells, width by height.
		/// </summary>
		private bool[,] collisionData;


		private WorldMapTerrain[] terrainTypes;
		private WorldMapTile[] tileTypes;

		//
		// 3D
		//

		private WorldMapTile3D[] tile3DData;

		public bool[,] CollisionData {
			get { return collisionData; }
		}
		public WorldMapTerrain[] TerrainTypes {
			get { return terrainTypes; }
		}
		public WorldMapTile[] TileTypes {
			get { return tileTypes; }
		}
		public WorldMapTile3D[] Tile3DData {
			get { return tile3DData; }
		}

		public WorldMap(int tileWidth, int tileHeight, int tileSize) {
			this.tileWidth = tileWidth;
			this.tileHeight = tileHeight;
			width = tileWidth * tileSize;
			height = tileHeight * tileSize;
			this.tileSize = tileSize;
		}

		#region tiles

		public bool Load3DData(JsonData jsonData) {

			// Returns false and leaves any existing 3D data untouched when "tiles" is missing or
			// is not an array.
			JsonData tiles = jsonData.Get("tiles");
			if (tiles == null || !tiles.IsArray) {
				return false;
			}

			int count = tiles.Count;
			tile3DData = new WorldMapTile3D[count];

			for (int i = 0; i < count; ++i) {
				JsonData tile = tiles[i];
				// A non-object entry keeps a null slot, so the indexes still match the JSON array.
				if (tile == null || !tile.IsObject) {
					FrameworkLogger.Warning("Invalid tile object detected, index: " + i);
					continue;
				}


				int tileId = tile.Get("id").GetInt();
				bool blocked = tile.Get("blocked").GetBoolean();
				double objectOffset = tile.Get("object_offset").GetDouble();
				int[] rotations = tile.Get("rotations").GetIntArray(true);
				tile3DData[i] = new WorldMapTile3D(tileId, blocked, objectOffset, rotations);
			}

			return true;
		}
		#endregion

		#region serialization

		/// <summary>
		/// Differs from Load only in reading each tile value as a single byte rather than an Int32;
		/// the first two header values are tile counts, even though they are named width and height
		/// here.
		/// </summary>
		[Obsolete("Use for loading previous world map data only")]
		public static WorldMap LoadPrevious(byte[] bytes) {
			using (var ms = new MemoryStream(bytes)) {
				using (BinaryReader reader = new BinaryReader(ms)) {
					int width = reader.ReadInt32();
					int height = reader.ReadInt32();
					int tileSize = reader.ReadInt32();
					WorldMap worldMap = new WorldMap(width, height, tileSize);

					//
					// Collision
					//

					bool[,] collision = new bool[worldMap.width, worldMap.height];
					for (int y = 0; y < worldMap.height; ++y) {
						for (int x = 0; x < worldMap.width; ++x) {
							collision[x, y] = reader.ReadBoolean();
						}
					}
					worldMap.SetCollision(collision);

					//
					// Tiles
					//

					int[,] tiles = new int[width, height];
					for (int y = 0; y < height; ++y) {
						for (int x = 0; x < width; ++x) {
							tiles[x, y] = reader.ReadByte();
						}
					}
					worldMap.SetTiles(tiles);

					//
					// Terrain Types
					//

					int terrainLength = reader.ReadInt32();
					WorldMapTerrain[] terrainTypes = new WorldMapTerrain[terrainLength];
					for (int i = 0; i < terrainLength; ++i) {
						string name = reader.ReadString();
						terrainTypes[i] = new WorldMapTerrain(i, name);
					}

					//
					// Tile Types
					//

					int tileLength = reader.ReadInt32();
					WorldMapTile[] tileTypes = new WorldMapTile[tileLength];
					for (int i = 0; i < tileLength; ++i) {
						int id = reader.ReadInt32();
						int[,] terrain = new int[tileSize, tileSize];

						for (int y = 0; y < tileSize; ++y) {
							for (int x = 0; x < tileSize; ++x) {
								terrain[x, y] = reader.ReadInt32();
							}
						}

						tileTypes[i] = new WorldMapTile(id, terrain);
					}


					worldMap.SetTerrainTypes(terrainTypes);
					worldMap.SetTileTypes(tileTypes);
					return worldMap;
				}
			}
		}

		public static WorldMap Load(byte[] bytes) {
			using (var ms = new MemoryStream(bytes)) {
				using (BinaryReader reader = new BinaryReader(ms)) {
					// BinaryReader throws EndOfStreamException if the bytes end before the layout
					// is complete.
					int tileWidth = reader.ReadInt32();
					int tileHeight = reader.ReadInt32();
					int tileSize = reader.ReadInt32();
					WorldMap worldMap = new WorldMap(tileWidth, tileHeight, tileSize);

					//
					// Collision
					//

					bool[,] collision = new bool[worldMap.width, worldMap.height];
					// Row-major, with y outer and x inner, matching the order Save writes.
					for (int y = 0; y < worldMap.height; ++y) {
						for (int x = 0; x < worldMap.width; ++x) {
							collision[x, y] = reader.ReadBoolean();
						}
					}
					worldMap.SetCollision(collision);

					//
					// Tiles
					//

					int[,] tiles = new int[tileWidth, tileHeight];
					for (int y = 0; y < tileHeight; ++y) {
						for (int x = 0; x < tileWidth; ++x) {
							tiles[x, y] = reader.ReadInt32();
						}
					}
					worldMap.SetTiles(tiles);

					//
					// Terrain Types
					//

					int terrainLength = reader.ReadInt32();
					WorldMapTerrain[] terrainTypes = new WorldMapTerrain[terrainLength];
					for (int i = 0; i < terrainLength; ++i) {
						string name = reader.ReadString();
						// A terrain's id is its position in the stored list.
						terrainTypes[i] = new WorldMapTerrain(i, name);
					}

					//
					// Tile Types
					//

					int tileLength = reader.ReadInt32();
					WorldMapTile[] tileTypes = new WorldMapTile[tileLength];
					for (int i = 0; i < tileLength; ++i) {
						int id = reader.ReadInt32();
						// Each tile type carries tileSize by tileSize terrain ids, read in the
						// same row-major order.
						int[,] terrain = new int[tileSize, tileSize];

						for (int y = 0; y < tileSize; ++y) {
							for (int x = 0; x < tileSize; ++x) {
								terrain[x, y] = reader.ReadInt32();
							}
						}

						tileTypes[i] = new WorldMapTile(id, terrain);
					}


					worldMap.SetTerrainTypes(terrainTypes);
					worldMap.SetTileTypes(tileTypes);
					return worldMap;
				}
			}
		}

		/// <summary>
		/// Needs the collision and tile grids that Load sets; a map that has only been constructed
		/// has neither, and this throws NullReferenceException.
		/// </summary>
		public static byte[] Save(WorldMap worldMap) {
			int width = worldMap.width;
			int height = worldMap.height;

			using (var ms = new MemoryStream()) {
				using (BinaryWriter writer = new BinaryWriter(ms)) {
					writer.Write(worldMap.tileWidth);
					writer.Write(worldMap.tileHeight);
					writer.Write(worldMap.tileSize);

					//
					// Collision Data
					//

					for (int y = 0; y < height; ++y) {
						for (int x = 0; x < width; ++x) {
							writer.Write(worldMap.collisionData[x, y]);
						}
					}

					//
					// Tiles
					//

					for (int y = 0; y < worldMap.tileHeight; ++y) {
						for (int x = 0; x < worldMap.tileWidth; ++x) {
							writer.Write(worldMap.tiles[x, y]);
						}
					}

					//
					// Terrain Types
					//

					if (worldMap.terrainTypes != null) {
						writer.Write(worldMap.terrainTypes.Length);
						foreach (WorldMapTerrain terrain in worldMap.terrainTypes) {
							// Names are written in lowercase, so a Save and Load round trip
							// lowercases them.
							writer.Write(terrain.name.ToLower());
						}
					} else {
						// A null list is written as count 0, which Load reads back as an empty
						// array.
						writer.Write(0);
					}


					//
					// Tile Types
					//

					if (worldMap.tileTypes != null) {
						writer.Write(worldMap.tileTypes.Length);
						foreach (WorldMapTile tile in worldMap.tileTypes) {
							writer.Write(tile.id);
							for (int y = 0; y < worldMap.tileSize; ++y) {
								for (int x = 0; x < worldMap.tileSize; ++x) {
									writer.Write(tile.terrain[x, y]);
								}
							}
						}
					} else {
						writer.Write(0);
					}

				}
				// The writer's using block has already closed the stream; MemoryStream.ToArray
				// still returns its contents after it is closed.
				return ms.ToArray();
			}
		}

		#endregion

		#region getters

		public int GetTile(int x, int y) {
			return tiles[x, y];
		}

		public WorldMapTile GetWorldMapTile(int x, int y) {
			// The stored value is one above the id, so a stored 3 looks up the tile type with id
			// 2.
			int tileId = tiles[x, y] - 1;
			return GetWorldMapTile(tileId);
		}

		public WorldMapTile GetWorldMapTile(int tileId) {
			foreach (WorldMapTile tile in tileTypes) {
				if (tile.id == tileId) {
					return tile;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the terrain data of the world map tile given world map coordinates
		/// </summary>
		public WorldMapTerrain GetTerrainFromWorldTilePosition(int worldX, int worldY) {
			// With tileSize 4 and worldX 9, tileX is 2 and offsetX is 1; the coordinates are not
			// bounds-checked.
			int tileX = worldX / tileSize;
			int tileY = worldY / tileSize;
			int offsetX = worldX % tileSize;
			int offsetY = worldY % tileSize;
			WorldMapTile tile = GetWorldMapTile(tileX, tileY);
			if (tile == null) {
				return null;
			}
			int terrainId = tile.GetTerrain(offsetX, offsetY);
			// A negative terrain id from the tile means there is no terrain.
			if (terrainId < 0) {
				return null;
			}
			return GetTerrain(terrainId);

		}

		public WorldMapTerrain GetTerrain(int terrainId) {

			// Linear search; after Load, each id equals the terrain's array index.
			foreach (WorldMapTerrain terrain in terrainTypes) {
				if (terrain.id == terrainId) {
					return terrain;
				}
			}
			return null;
		}

		public WorldMapTile3D GetWorldMapTile3D(int tileId) {
			if (tile3DData == null) {
				return null;
			}
			// Load3DData leaves a null slot for each entry that is not an object.
			foreach (WorldMapTile3D tile3D in tile3DData) {
				if (tile3D != null && tile3D.id == tileId) {
					return tile3D;
				}
			}
			return null;
		}

		#endregion

		#region function

		public bool IsBlocked(int x, int y) {
			// Out-of-range cells count as blocked, so neighbour probes at the map edge need no
			// bounds checks of their own.
			if (x < 0 || x >= width || y < 0 || y >= height) {
				return true;
			}
			return collisionData[x, y];
		}

		public int GetTileId(int x, int y) {
			return tiles[x, y] - 1;
		}

		public int[,] GetTiles() {
			// Returns the map's own array, so writes through it change the map.
			return tiles;
		}
		#endregion

		#region setters


		private void SetTiles(int[,] tiles) {
			this.tiles = tiles;
		}

		private void SetTileTypes(WorldMapTile[] tileTypes) {
			this.tileTypes = tileTypes;
		}

		private void SetTerrainTypes(WorldMapTerrain[] terrainTypes) {
			this.terrainTypes = terrainTypes;
		}

		/// <summary>
		/// Sets the collision value of the world tile x,y
		/// </summary>
		public void SetCollision(int x, int y, bool blocked) {
			// Unlike IsBlocked, out-of-range coordinates throw here.
			if (x < 0 || x >= width || y < 0 || y >= height) {
				throw new ArgumentException("Invalid x or y");
			}
			collisionData[x, y] = blocked;
		}

		private void SetCollision(bool[,] collisionData) {
			this.collisionData = collisionData;
		}
		#endregion



	}

	public class WorldMapCache : IDisposable {

		private WorldMap worldMap;
		private Timer worldMapLoadingTimer;
		private bool disposed;
		private bool loading;

		public WorldMap WorldMap {
			get { return worldMap; }
			// Setting a non-null map passes WorldMapInit and the map to MessageQueue.Invoke;
			// setting null raises nothing.
			set {
				this.worldMap = value;
				if (worldMap != null) {
					MessageQueue.Invoke(WorldMapInit, worldMap);
				}
			}
		}

		public event EventHandler WorldMapInit;

		public bool IsLoading() {
			// A failed load disposes the timer while the map stays null, so this turns false and
			// LoadWorldMap can start a new load.
			return worldMap == null && worldMapLoadingTimer != null;
		}

		public bool LoadWorldMap() {
			// Returns false when a map already exists, and true when a load is running or has just
			// been started.
			if (worldMap != null) {
				return false;
			}
			if (worldMapLoadingTimer != null || loading) {
				return true;
			}
			ResourceRequest request = Resources.LoadAsync("Worldmap");
			// Polls the request every 250 ms, starting after a first 250 ms delay.
			worldMapLoadingTimer = new Timer(new TimerCallback(WorldMapTick), request, 250, 250);
			return true;
		}

		private void WorldMapTick(object state) {
			// Timer callbacks run on thread-pool threads, so the check is handed to
			// MessageQueue.Invoke instead of reading the request here.
			MessageQueue.Invoke(new EventHandler(WorldMapLoadCheck), state);
		}

		private void WorldMapLoadCheck(object sender, EventArgs e) {
			ResourceRequest request = (ResourceRequest)sender;
			if (request.isDone) {

				// This method can still be invoked after a load has begun or finished, for example
				// by ticks handed over before the timer was disposed; this guard ignores those
				// calls.
				if (loading || worldMap != null) {
					return;
				}

				loading = true;
				try {

					// The timer is disposed before any work so it stops firing; on every failure
					// path below, the timer is gone and the map stays null.
					if (worldMapLoadingTimer != null) {
						worldMapLoadingTimer.Dispose();
						worldMapLoadingTimer = null;
					}
					TextAsset textAsset = request.asset as TextAsset;
					if (textAsset == null) {
						FrameworkLogger.Error("Failed to load World Map");
						return;
					}

				

					byte[] bytes = textAsset.bytes;
					if(bytes==null) {
						FrameworkLogger.Error("Bytes are null");
						return;
					}

					// An exception from a malformed blob propagates after the finally block has
					// cleared loading.
					WorldMap loadedWorldMap = WorldMap.Load(bytes);

					// The 3D tile data is optional; if it is missing or Load3DData returns false,
					// the map is still set.
					TextAsset assetTilesText = (TextAsset)Resources.Load("tiles");
					if (assetTilesText != null && assetTilesText.text!=null) {
						
						loadedWorldMap.Load3DData(JsonUtils.ConvertToJsonData(assetTilesText.text));
					}

					// Assigning through the property raises WorldMapInit.
					WorldMap = loadedWorldMap;


					//
					// Clear memory
					//

					Resources.UnloadAsset(textAsset);
					Resources.UnloadAsset(assetTilesText);
				} finally {
					loading = false;
				}
			}
		}

		public void ClearInitEvent() {
			// Removes every subscriber at once.
			WorldMapInit = null;
		}

		~WorldMapCache() {
			Dispose(disposing: false);
		}

		public void Dispose() {
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		public virtual void Dispose(bool disposing) {
			// Once disposed is set, further calls do nothing.
			if (disposed)
				return;

			//
			// Dispose managed objects
			//

			if (worldMapLoadingTimer != null) {
				worldMapLoadingTimer.Dispose();
			}
			
			disposed = true;
		}
	}
}
