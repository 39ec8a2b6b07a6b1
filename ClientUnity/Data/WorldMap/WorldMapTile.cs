namespace BelsaNex.ClientUnity.Data.WorldMap {

	/// <summary>
	/// A tile type: the terrain id of each cell in the tile, indexed [x, y].
	/// </summary>
	public class WorldMapTile {

		public readonly int id;
		public readonly int[,] terrain;

		public WorldMapTile(int id, int[,] terrain) {
			this.id = id;
			this.terrain = terrain;
		}

		/// <summary>
		/// -1 for a cell outside the tile.
		/// </summary>
		public int GetTerrain(int x, int y) {
			if (x < 0 || x >= terrain.GetLength(0) || y < 0 || y >= terrain.GetLength(1)) {
				return -1;
			}
			return terrain[x, y];
		}
	}
}
