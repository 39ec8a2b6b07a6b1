namespace BelsaNex.ClientUnity.Data
{
	/// <summary>
	/// Base of the game's data classes. A mold is the template, read from the molds JSON, that game
	/// objects of its type and subtype are made from.
	/// </summary>
	public class JsonGameMold
	{
		public string type;
		public string subtype;

		private bool mold;

		public void SetMold()
		{
			mold = true;
		}

		public bool IsMold()
		{
			return mold;
		}

		/// <summary>
		/// A field by field copy; arrays and molds it refers to are shared.
		/// </summary>
		internal JsonGameMold Clone()
		{
			return (JsonGameMold)MemberwiseClone();
		}
	}
}
