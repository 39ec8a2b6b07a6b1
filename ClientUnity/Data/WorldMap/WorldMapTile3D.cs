namespace BelsaNex.ClientUnity.Data.WorldMap {

	/// <summary>
	/// The 3D settings of a tile type, from the "tiles" resource.
	/// </summary>
	public class WorldMapTile3D {

		public readonly int id;
		public readonly bool blocked;
		public readonly double objectOffset;
		public readonly int[] rotations;

		public WorldMapTile3D(int id, bool blocked, double objectOffset, int[] rotations) {
			this.id = id;
			this.blocked = blocked;
			this.objectOffset = objectOffset;
			this.rotations = rotations;
		}
	}
}
