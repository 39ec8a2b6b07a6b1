namespace BelsaNex.ClientUnity.Data.WorldMap {

	/// <summary>
	/// A terrain type; its id is its position in the map's terrain list.
	/// </summary>
	public class WorldMapTerrain {

		public readonly int id;
		public readonly string name;

		public WorldMapTerrain(int id, string name) {
			this.id = id;
			this.name = name;
		}
	}
}
